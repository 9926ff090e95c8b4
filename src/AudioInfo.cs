/*
 * Holds one imported sound: the clip plus its sample count, channel count, frequency and names.
 * All but the clip are serialized, so after a project is read back GetClip loads the clip from the
 * Audios folder beside the project file.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class AudioInfo
{
    [System.NonSerialized]
    public AudioClip clip;
    public int samples;
    public int channels;
    public int frequency;

    public string audioname;
    public string filename;

    public AudioInfo(AudioClip clip, string audioname, string filename)
    {
        this.clip = clip;
        this.samples = clip.samples;
        this.channels = clip.channels;
        this.frequency = clip.frequency;

        this.filename = filename;
        this.audioname = audioname;
    }

    public AudioClip GetClip()
    {
        if(clip != null)
            return clip;
        using var www = UnityWebRequestMultimedia.GetAudioClip("file:///" + Path.GetDirectoryName(Vars.filename) + "\\Audios\\" + filename, AudioType.WAV);
        // The request is polled until done, so this blocks the calling frame; on failure clip
        // stays null and null is returned.
        www.SendWebRequest();
        while (!www.isDone) ;
        if (www.result == UnityWebRequest.Result.Success)
        {
            clip = DownloadHandlerAudioClip.GetContent(www);
        }
        return clip;
    }
}
