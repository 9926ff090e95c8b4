// Stand-in for UnityEngine.Networking's audio download: the request reads the local file that the
// uri names after "file:///" and decodes the WAV with NAudio when it is sent.
using NAudio.Wave;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : System.IDisposable
    {
        public enum Result { InProgress, Success, DataProcessingError }

        public bool isDone;
        public Result result;
        internal string uri;
        internal AudioClip clip;

        public UnityWebRequest SendWebRequest()
        {
            try
            {
                using (var reader = new WaveFileReader(uri.Substring("file:///".Length)))
                {
                    var format = reader.WaveFormat;
                    var floats = new float[reader.SampleCount * format.Channels];
                    reader.ToSampleProvider().Read(floats);
                    clip = AudioClip.Create("", (int)reader.SampleCount, format.Channels, format.SampleRate, false);
                    clip.SetData(floats, 0);
                    result = Result.Success;
                }
            }
            catch
            {
                result = Result.DataProcessingError;
            }
            isDone = true;
            return this;
        }

        // The decoded clip stays usable after the request is disposed; there is nothing else to free.
        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest { uri = uri };
        }
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www)
        {
            return www.clip;
        }
    }
}
