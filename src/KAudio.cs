/*
 * Plays sounds stored back to back in one packed file, each located by an entry of a JSON array in
 * the file of the same name plus ".signs". Each entry gives a byte start, byte length, sample
 * count, channel count and frequency. Play uses a clip cached by Load or else reads the bytes on
 * each call, while StreamingPlay passes the location to the KAudioSource registered under the
 * source id, which reads it in pieces from its own Update. Sources must be registered with
 * SetAudioSource, and files entered in soundsInfos, before use. The bytes are raw 32-bit floats,
 * so 8 bytes give 2 floats.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Sound Manager Of KAudio
/// </summary>
public class KAudio : MonoBehaviour
{
    /// <summary>
    /// Sound files by id; nothing in this class adds to it, so callers must fill it before playing.
    /// </summary>
    public static Dictionary<int, SoundsInfo> soundsInfos = new Dictionary<int, SoundsInfo>();
    /// <summary>
    /// Registered source objects by id; Play and StreamingPlay index it directly, so an
    /// unregistered id throws KeyNotFoundException.
    /// </summary>
    private static Dictionary<int, GameObject> audioSources = new Dictionary<int, GameObject>();
    /// <summary>
    /// Clips made by Load, keyed first by file id and then by sound index; Play checks here before
    /// touching the disk.
    /// </summary>
    private static Dictionary<int, Dictionary<int, AudioClip>> clips = new Dictionary<int, Dictionary<int, AudioClip>>();

    void Start()
    {
     
     }

    /// <summary>
    /// Registers an audio source under the given id
    /// </summary>
    public static void SetAudioSource(int id, GameObject o)
    {
        // Registering again under the same id replaces the earlier object.
        if (audioSources.ContainsKey(id))
        {
            audioSources[id] = o;
        }
        else
        {
            audioSources.Add(id, o);
        }
    }

    /// <summary>
    /// Play the sound from the given index.
    /// </summary>
    /// <param name="index">Index of sound</param>
    public static void Play(int soundFileId, int index, int audioSourceId)
    {
        // A cached clip plays with no file access and without consulting soundsInfos.
        if (clips.ContainsKey(soundFileId) && clips[soundFileId].ContainsKey(index))
        {
            audioSources[audioSourceId].GetComponent<AudioSource>().clip = clips[soundFileId][index];
            audioSources[audioSourceId].GetComponent<AudioSource>().Play();
            return;
        }
        if (!soundsInfos.ContainsKey(soundFileId)) { Debug.Log("Error Getting Sound : Sound File Id out of range"); return; }

        // On every uncached call the index file is read and parsed again.
        var signs = JArray.Parse(File.ReadAllText(soundsInfos[soundFileId].filename + ".signs"));

        // An index at or past the array count is logged and nothing plays.
        if (signs.Count <= index) { Debug.Log("Error Getting Sound : index out of range"); return; }

        Stream fs = File.OpenRead(soundsInfos[soundFileId].filename);

        var sign = (JObject)signs[index];

        // For example, start 800, length 400, samples 50 and channels 2 copy 400 bytes from offset
        // 800 into 100 floats.
        int s = (int)sign.GetValue("start");
        int len = (int)sign.GetValue("length");
        int sam = (int)sign.GetValue("samples");
        int chl = (int)sign.GetValue("channels");
        int fr = (int)sign.GetValue("frequency");

        var bytes = new byte[len];
        var floats = new float[sam * chl];

        // With gzip, the offsets in the index refer to the uncompressed stream, so the whole file
        // is inflated before seeking to start, as Load does.
        if (soundsInfos[soundFileId].compressionMode == CompressMode.GZip)
        {
            MemoryStream decompressdata = new MemoryStream();
            Decompress(fs, decompressdata);
            fs = decompressdata;
        }
        fs.Position = s;
        fs.Read(bytes, 0, len);
        fs.Close();
        // BlockCopy reinterprets the bytes as floats in machine byte order; it throws if len is
        // more than sam * chl * 4.
        Buffer.BlockCopy(bytes, 0, floats, 0, len);

        // The clip is named after its index and is not cached, so the next Play of this sound
        // reads the file again.
        AudioClip clip = AudioClip.Create(index.ToString(), sam, chl, fr, false);
        clip.SetData(floats, 0);

        audioSources[audioSourceId].GetComponent<AudioSource>().clip = clip;
        audioSources[audioSourceId].GetComponent<AudioSource>().Play();
    }

    /// <summary>
    /// streaming play the sound from the given index.
    /// </summary>
    /// <param name="index">Index of sound</param>
    public static void StreamingPlay(int soundFileId, int index, int audioSourceId)
    {
        if (!soundsInfos.ContainsKey(soundFileId)) { Debug.Log("Error Getting Sound : Sound File Id out of range"); return; }

        var signs = JArray.Parse(File.ReadAllText(soundsInfos[soundFileId].filename + ".signs"));

        if (signs.Count <= index) { Debug.Log("Error Getting Sound : index out of range"); return; }

        var sign = (JObject)signs[index];

        int s = (int)sign.GetValue("start");
        int len = (int)sign.GetValue("length");
        int chl = (int)sign.GetValue("channels");
        int fr = (int)sign.GetValue("frequency");

        // A stream still running on that source is stopped first, so the new sound opens the file
        // afresh.
        if (audioSources[audioSourceId].GetComponent<KAudioSource>().isStream)
            audioSources[audioSourceId].GetComponent<KAudioSource>().Stop();

        // Here offset is the byte start; KAudioSource turns it into a read counter once it has
        // seeked.
        audioSources[audioSourceId].GetComponent<KAudioSource>().offset = s;
        audioSources[audioSourceId].GetComponent<KAudioSource>().length = len;
        audioSources[audioSourceId].GetComponent<KAudioSource>().frequency = fr;
        audioSources[audioSourceId].GetComponent<KAudioSource>().channels = chl;
        audioSources[audioSourceId].GetComponent<KAudioSource>().filename = soundsInfos[soundFileId].filename;
        audioSources[audioSourceId].GetComponent<KAudioSource>().compressionMode = soundsInfos[soundFileId].compressionMode;
        // The flags are set last; the source starts reading on its next Update.
        audioSources[audioSourceId].GetComponent<KAudioSource>().isStream = true;
        audioSources[audioSourceId].GetComponent<KAudioSource>().isPlaying = true;
    }

    /// <summary>
    /// Reads the same bytes Play would and stores the clip in clips, replacing any earlier clip for
    /// that file and index.
    /// </summary>
    public static void Load(int soundFileId, int index)
    {
        if (!soundsInfos.ContainsKey(soundFileId)) { Debug.Log("Error Getting Sound : Sound File Id out of range"); return; }

        var signs = JArray.Parse(File.ReadAllText(soundsInfos[soundFileId].filename + ".signs"));

        if (signs.Count <= index) { Debug.Log("Error Getting Sound : index out of range"); return; }

        FileStream fs = File.OpenRead(soundsInfos[soundFileId].filename);

        var sign = (JObject)signs[index];

        int s = (int)sign.GetValue("start");
        int len = (int)sign.GetValue("length");
        int sam = (int)sign.GetValue("samples");
        int chl = (int)sign.GetValue("channels");
        int fr = (int)sign.GetValue("frequency");

        var bytes = new byte[len];
        var floats = new float[sam * chl];
        AudioClip clip;

        if (soundsInfos[soundFileId].compressionMode == CompressMode.GZip)
        {
            MemoryStream decompressdata = new MemoryStream();

            Decompress(fs, decompressdata);

            // As in Play, start counts bytes of the inflated data.
            decompressdata.Position = s;

            decompressdata.Read(bytes, 0, len);

            decompressdata.Close();
            fs.Close();

            Buffer.BlockCopy(bytes, 0, floats, 0, len);
        }
        else
        {
            fs.Position = s;
            fs.Read(bytes, 0, len);
            fs.Close();
            Buffer.BlockCopy(bytes, 0, floats, 0, len);
        }

        clip = AudioClip.Create(index.ToString(), sam, chl, fr, false);
        clip.SetData(floats, 0);
        if (clips.ContainsKey(soundFileId))
        {
            if (clips[soundFileId].ContainsKey(index))
            {
                clips[soundFileId][index] = clip;
                return;
            }
            clips[soundFileId].Add(index, clip);
            return;
        }
        // The inner dictionary for a file is created with its first loaded clip.
        clips.Add(soundFileId, new Dictionary<int, AudioClip>());
        clips[soundFileId].Add(index, clip);
    }

    /// <summary>
    /// Inflates all of inStream into outStream in 1 KB pieces. Disposing the GZipStream also closes
    /// inStream, and outStream ends positioned at its end, so callers set Position before reading.
    /// </summary>
    public static void Decompress(Stream inStream, MemoryStream outStream)
    {
        using (var gzip = new System.IO.Compression.GZipStream(inStream, System.IO.Compression.CompressionMode.Decompress))
        {
            byte[] buffer = new byte[1024];
            int len;
            while ((len = gzip.Read(buffer, 0, buffer.Length)) > 0)
            {
                outStream.Write(buffer, 0, len);
            }
        }
    }
}

/// <summary>
/// Names a packed sound file and says whether it was written gzip-compressed; its index is found by
/// appending ".signs" to filename.
/// </summary>
public struct SoundsInfo
{
    public string filename;
    public CompressMode compressionMode;

    public SoundsInfo(string filename, CompressMode compressionMode)
    {
        this.filename = filename;
        this.compressionMode = compressionMode;
    }
}
