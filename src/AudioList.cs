/*
 * Serializable wrapper that saves the entry list as one project object.
 */
using System.Collections.Generic;
[System.Serializable]
public class AudioList
{
    public List<AudioInfo> audioInfos;

    public AudioList(List<AudioInfo> audioInfos)
    {
        this.audioInfos = audioInfos;
    }
}
