/*
 * Streams one long sound from a packed file in fixed pieces. KAudio.StreamingPlay fills the
 * location fields and sets isStream and isPlaying. Each Update then reads ahead into a queue of
 * clips and plays the next one whenever the AudioSource falls silent. When the queue runs dry
 * after the last piece the fields are reset. For a stream, Pause and Stop do that reset at once;
 * otherwise they act on the AudioSource. Start registers the object with KAudio under ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class KAudioSource : MonoBehaviour
{
    /// <summary>
    /// Read-ahead clips, played in order; it holds at most two full pieces plus the final
    /// remainder.
    /// </summary>
    private Queue<AudioClip> clips = new Queue<AudioClip>();

    /// <summary>
    /// Floats per piece, counting all channels. A piece is preloadLength * 4 bytes, so 441000
    /// floats are 1764000 bytes, or 5 seconds of stereo at 44100 Hz.
    /// </summary>
    [Range(441000, 882000)]
    public int preloadLength = 441000;

    public int ID;

    [HideInInspector]
    public int offset;
    [HideInInspector]
    public int length;
    [HideInInspector]
    public int channels;
    [HideInInspector]
    public int frequency;
    [HideInInspector]
    public string filename;
    [HideInInspector]
    public CompressMode compressionMode;
    [HideInInspector]
    public bool isStream;
    [HideInInspector]
    public bool isPlaying;

    private Stream stream;

    void Start()
    {
        KAudio.SetAudioSource(ID, this.gameObject);
    }

    void Update()
    {
        if (isPlaying && isStream)
        {
            if (stream == null)
            {
                stream = File.OpenRead(filename);
                // With gzip, offset counts in the uncompressed stream, so the whole file is inflated
                // before seeking to it.
                if (compressionMode == CompressMode.GZip)
                {
                    MemoryStream decompressdata = new MemoryStream();
                    KAudio.Decompress(stream, decompressdata);
                    stream = decompressdata;
                }
                stream.Position = offset;
                // From here on offset counts the bytes of this sound already read, as length does.
                offset = 0;
            }
            // Full pieces are read only while more than one piece lies beyond offset. For length
            // 4000000 and 1764000-byte pieces, pieces start at 0 and 1764000, then 472000 bytes
            // remain as the final clip.
            if (offset < length - preloadLength * 4)
            {
                if (clips.Count < 2)
                {
                    Debug.Log("load");
                    // Samples per channel come from integer division of the piece's floats by
                    // channels.
                    AudioClip clip = AudioClip.Create("", preloadLength / channels, channels, frequency, false);

                    var bytes = new byte[preloadLength * 4];

                    stream.Read(bytes, 0, bytes.Length);

                    float[] samples = new float[preloadLength];
                    Buffer.BlockCopy(bytes, 0, samples, 0, bytes.Length);

                    clip.SetData(samples, 0);
                    clips.Enqueue(clip);

                    offset += preloadLength * 4;
                }
            }
            else if (offset < length)
            {
                // The last piece takes whatever bytes remain, and the stream is closed after it.
                AudioClip clip = AudioClip.Create("", (length - offset) / 4 / channels, channels, frequency, false);

                var bytes = new byte[length - offset];

                stream.Read(bytes, 0, bytes.Length);

                float[] samples = new float[(length - offset) / 4];
                Buffer.BlockCopy(bytes, 0, samples, 0, bytes.Length);

                clip.SetData(samples, 0);
                clips.Enqueue(clip);

                stream.Close();

                // Setting offset to length stops any further reads on later frames.
                offset = length;
            }

            // An idle AudioSource means the current piece ended or none has started, so the next
            // queued piece begins.
            if (!this.gameObject.GetComponent<AudioSource>().isPlaying)
            {
                if (clips.Count > 0)
                {
                    this.gameObject.GetComponent<AudioSource>().clip = clips.Dequeue();
                    this.gameObject.GetComponent<AudioSource>().Play();
                }
                else
                {
                    // Nothing is queued and the source is idle, so playback is over and the fields
                    // are cleared for the next StreamingPlay.
                    isPlaying = false;
                    stream = null;
                    this.gameObject.GetComponent<AudioSource>().clip = null;

                    length = 0;
                    offset = 0;

                    channels = 0;
                    frequency = 0;
                    filename = null;

                    isStream = false;
                }
            }
        }
    }

    /// <summary>
    /// Plays a whole clip directly on the AudioSource, outside the stream queue.
    /// </summary>
    public void Play(AudioClip clip)
    {
        this.gameObject.GetComponent<AudioSource>().clip = clip;
        this.gameObject.GetComponent<AudioSource>().Play();
    }

    /// <summary>
    /// A stream cannot resume: pausing it discards the stream, queue and location just as Stop
    /// does. Only a plain clip is really paused.
    /// </summary>
    public void Pause()
    {
        if(isStream)
        {
            isPlaying = false;
            stream?.Close();
            stream = null;
            clips.Clear();

            this.gameObject.GetComponent<AudioSource>().Stop();
            this.gameObject.GetComponent<AudioSource>().clip = null;

            length = 0;
            offset = 0;

            channels = 0;
            frequency = 0;
            filename = null;

            isStream = false;
        }
        else
        {
            this.gameObject.GetComponent<AudioSource>().Pause();
        }
    }

    public void Stop()
    {
        if (isStream)
        {
            isPlaying = false;
            stream?.Close();
            stream = null;
            clips.Clear();

            this.gameObject.GetComponent<AudioSource>().Stop();
            this.gameObject.GetComponent<AudioSource>().clip = null;

            length = 0;
            offset = 0;

            channels = 0;
            frequency = 0;
            filename = null;

            isStream = false;
        }
        else
        {
            this.gameObject.GetComponent<AudioSource>().Stop();
        }
    }
}
