// Stand-in for the Unity engine's audio: clips hold interleaved float samples, and a source is a
// device with no sound out whose play position runs with Engine.time.
using System;
using System.Linq;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace UnityEngine
{
    public enum AudioType { WAV }

    public enum FFTWindow { Rectangular }

    public class AudioClip : Object
    {
        public int samples;
        public int channels;
        public int frequency;
        internal float[] data;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(this.data, offsetSamples * channels, data, 0, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        private bool playing;
        private double start;
        private double? pausedAt;

        /// <summary>
        /// Seconds of the clip played so far.
        /// </summary>
        public double position => (pausedAt ?? Engine.time) - start;

        public bool isPlaying => playing && pausedAt == null && clip != null && position < (double)clip.samples / clip.frequency;

        public void Play()
        {
            playing = true;
            pausedAt = null;
            start = Engine.time;
        }

        public void Pause()
        {
            if (isPlaying)
                pausedAt = Engine.time;
        }

        public void UnPause()
        {
            if (pausedAt != null)
                start += Engine.time - pausedAt.Value;
            pausedAt = null;
        }

        public void Stop()
        {
            playing = false;
            pausedAt = null;
        }

        /// <summary>
        /// Magnitudes of an FFT of the 2 * samples.Length frames of the channel before the play
        /// position, scaled so that a full-scale sine peaks near 0.5; zeros while nothing plays.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples);
            if (!isPlaying)
                return;
            int n = samples.Length * 2;
            int end = (int)(position * clip.frequency);
            var bins = Enumerable.Range(end - n, n).Select(f => new Complex(f < 0 ? 0 : clip.data[f * clip.channels + channel], 0)).ToArray();
            Fourier.Forward(bins, FourierOptions.Matlab);
            for (int i = 0; i < samples.Length; i++)
                samples[i] = (float)(bins[i].Magnitude / n);
        }
    }
}
