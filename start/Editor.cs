// The editor's host, in place of the engine's player: it builds the editor scene in code (engine
// scenes are not written), runs its frames about 60 times a second and takes each line of input as
// the click of one button, or as one call of KAudio's runtime.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Editor
{
    public static UIScript ui;
    public static Visualizer visualizer;

    /// <summary>
    /// Builds what src/ looks up by name or is handed; Vars and KAudioSource start on the first frame.
    /// </summary>
    public static void Build()
    {
        new GameObject("Wave").AddComponent<RawImage>().color = Color.black;
        new GameObject("AudioIDLabel").AddComponent<TextMeshProUGUI>();
        new GameObject("DeleteAudioBtn").AddComponent<Button>().enabled = false;
        new GameObject("CompressionType").AddComponent<TMP_Dropdown>();
        new GameObject("Vars").AddComponent<Vars>();

        var label = new GameObject("AudioLabel");
        label.AddComponent<AudioSelectBtn>();
        new GameObject("Text").AddComponent<TextMeshProUGUI>().transform.SetParent(label.transform);

        var source = new GameObject("AudioSource");
        source.AddComponent<KAudioSource>().ID = 0;
        visualizer = source.AddComponent<Visualizer>();
        visualizer.audioSource = source.AddComponent<AudioSource>();
        visualizer.cubes = Enumerable.Range(0, 8).Select(i => (RectTransform)new GameObject("Bar" + i).transform).ToArray();

        ui = new GameObject("UIScript").AddComponent<UIScript>();
        ui.audioLabel = label;
        ui.audioList = new GameObject("AudioList");
        ui.audioSource = visualizer.audioSource;
    }

    public static void Main()
    {
        Build();
        var line = Task.Run(Console.ReadLine);
        while (true)
        {
            // The next line is read only after this one ran, so a file dialog reads its answer itself.
            if (line.IsCompleted)
            {
                if (!Do(line.Result ?? "quit"))
                    return;
                line = Task.Run(Console.ReadLine);
            }
            Frame();
        }
    }

    private static void Frame()
    {
        Engine.Frame();
        Thread.Sleep(16);
    }

    /// <summary>
    /// Runs one command between two frames; false ends the editor.
    /// </summary>
    public static bool Do(string command)
    {
        var a = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (a.FirstOrDefault())
            {
                case "save": ui.SaveProject(); break;
                case "open": ui.OpenProject(); break;
                case "import": ui.ImportAudio(); break;
                case "select": ui.audioList.transform.GetChild(Number(a[1])).GetComponent<AudioSelectBtn>().Select(); break;
                case "delete": if (Vars.deleteBtn.GetComponent<Button>().enabled) ui.DeleteAudio(); break;
                case "play": ui.Play(); break;
                case "pause": ui.Pause(); break;
                case "compression": GameObject.Find("CompressionType").GetComponent<TMP_Dropdown>().value = Number(a[1]); break;
                case "generate": ui.Generate(); break;
                case "show": Show(); break;
                case "wait": for (int i = 0; i < double.Parse(a[1], CultureInfo.InvariantCulture) * 60; i++) Frame(); break;
                case "sounds": KAudio.soundsInfos[Number(a[1])] = new SoundsInfo(a[2], a.Length > 3 && a[3] == "gzip" ? CompressMode.GZip : CompressMode.None); break;
                case "kload": KAudio.Load(Number(a[1]), Number(a[2])); break;
                case "kplay": KAudio.Play(Number(a[1]), Number(a[2]), Number(a[3])); break;
                case "kstream": KAudio.StreamingPlay(Number(a[1]), Number(a[2]), Number(a[3])); break;
                case "kstop": Engine.objects.Select(o => o.GetComponent<KAudioSource>()).First(k => k != null && k.ID == Number(a[1])).Stop(); break;
                case "quit": return false;
                case null: break;
                default: Console.WriteLine("unknown command: " + command); break;
            }
        }
        catch (Exception e)
        {
            // As the engine does with an exception in a click, it is logged and the editor goes on.
            Console.WriteLine(e.GetType().Name + ": " + e.Message);
        }
        return true;
    }

    private static int Number(string s)
    {
        return int.Parse(s, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The text of each label of the audio list, in list order.
    /// </summary>
    public static string[] Labels()
    {
        var list = ui.audioList.transform;
        return Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetChild(0).GetComponent<TextMeshProUGUI>().text).ToArray();
    }

    private static void Show()
    {
        var wave = (Texture2D)GameObject.Find("Wave").GetComponent<RawImage>().texture;
        var clip = ui.audioSource.clip;
        Console.WriteLine("labels: " + string.Join(" | ", Labels()));
        Console.WriteLine("id label: " + GameObject.Find("AudioIDLabel").GetComponent<TextMeshProUGUI>().text);
        Console.WriteLine(wave == null ? "wave: black, no texture" : $"wave: {wave.width}x{wave.height}, {Enumerable.Range(0, wave.width * wave.height).Count(i => wave.GetPixel(i % wave.width, i / wave.width).b == 1)} blue pixels");
        Console.WriteLine("delete: " + (Vars.deleteBtn.GetComponent<Button>().enabled ? "enabled" : "disabled"));
        Console.WriteLine("source: " + (ui.audioSource.isPlaying ? "playing" : "not playing") + (clip == null ? ", no clip" : $", clip of {clip.samples} samples, {clip.channels} channels, {clip.frequency} Hz"));
        Console.WriteLine("bars: " + string.Join(" ", visualizer.cubes.Select(c => c.sizeDelta.y.ToString("0.0", CultureInfo.InvariantCulture))));
    }
}
