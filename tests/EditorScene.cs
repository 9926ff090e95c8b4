using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Wave;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh editor scene from the start's Build, driven by the start's commands; the dialog
/// answers come from the same input lines, as in the start.
/// </summary>
public abstract class EditorScene : IDisposable
{
    protected string dir = Directory.CreateTempSubdirectory().FullName;
    protected string project;
    protected StringWriter output = new StringWriter();

    protected EditorScene()
    {
        Directory.CreateDirectory(Path.Combine(dir, "p"));
        project = Path.Combine(dir, "p", "p.kaproj");
        NewScene();
        Console.SetOut(output);
    }

    protected static void NewScene()
    {
        Engine.objects.Clear();
        Vars.audioInfos = new List<AudioInfo>();
        Vars.audiolabels = new List<GameObject>();
        Vars.selectedAudioId = -1;
        Vars.filename = null;
        UIScript.isPause = false;
        Editor.Build();
        Engine.Frame();
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    protected void Run(params string[] lines)
    {
        var input = new StringReader(string.Join("\n", lines));
        Console.SetIn(input);
        string line;
        while ((line = input.ReadLine()) != null)
        {
            Editor.Do(line);
            Engine.Frame();
        }
    }

    /// <summary>
    /// Writes a 32-bit float WAV of a sine whose pitch follows the name, and returns its samples.
    /// </summary>
    protected float[] Wav(string name, int frequency, int channels, int frames)
    {
        var samples = Enumerable.Range(0, frames * channels).Select(i => (float)(0.5 * Math.Sin(i * 0.2 * name[0] / 97))).ToArray();
        using (var writer = new WaveFileWriter(Path.Combine(dir, name + ".wav"), WaveFormat.CreateIeeeFloatWaveFormat(frequency, channels)))
            writer.WriteSamples(samples, 0, samples.Length);
        return samples;
    }

    /// <summary>
    /// Saves a new project and imports the named WAVs.
    /// </summary>
    protected void Import(params string[] names)
    {
        Run("save", project);
        foreach (var name in names)
            Run("import", Path.Combine(dir, name + ".wav"));
    }

    protected int Count(string line)
    {
        return output.ToString().Split(line).Length - 1;
    }

    protected static float[] Data(AudioClip clip)
    {
        var data = new float[clip.samples * clip.channels];
        clip.GetData(data, 0);
        return data;
    }

    protected static AudioSource Source => Editor.ui.audioSource;
    protected static KAudioSource Streamer => Source.GetComponent<KAudioSource>();
}
