/*
 * Drives the editor through its console commands on a fresh scene for each test, then reads back
 * the list labels, the saved project, the waveform texture, the delete button, the audio source
 * and the generated .sounds files. Run feeds a command and the dialog answer on the line after it,
 * and runs one frame after every line. Count reads the captured console output for dialog titles
 * and exception type names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EditorTests : EditorScene
{
    private static RawImage Wave => GameObject.Find("Wave").GetComponent<RawImage>();

    private static bool DeleteEnabled => Vars.deleteBtn.GetComponent<Button>().enabled;

    [Fact]
    public void SaveAsksForAPathOnceThenOverwrites()
    {
        Wav("a", 8000, 1, 400);
        Run("save", project);
        Assert.Empty(((AudioList)Vars.BinaryFormatter.Deserialize(File.OpenRead(project))).audioInfos);

        // No path follows this save. The single "Save Project:" title checked below shows that it
        // reused the stored project path.
        Run("import", Path.Combine(dir, "a.wav"), "save");

        Assert.Equal(1, Count("Save Project:"));
        Assert.Equal("a", ((AudioList)Vars.BinaryFormatter.Deserialize(File.OpenRead(project))).audioInfos.Single().audioname);
    }

    [Fact]
    public void ImportAsksToSaveFirstThenCopiesAndListsWavsOnly()
    {
        var a = Wav("a", 8000, 2, 300);
        File.WriteAllText(Path.Combine(dir, "text.wav"), "not a wave");

        // Import before any save first asks for a save: the path answers that save dialog, so the
        // project file is written and nothing is imported.
        Run("import", project);
        Assert.True(File.Exists(project));
        Assert.Empty(Editor.Labels());

        // text.wav fails to decode and must add no entry, so a.wav gets ID 0.
        Run("import", Path.Combine(dir, "text.wav"), "import", Path.Combine(dir, "a.wav"));

        Assert.Equal(new[] { "0 a" }, Editor.Labels());
        var info = Vars.audioInfos.Single();
        Assert.Equal((300, 2, 8000), (info.samples, info.channels, info.frequency));
        // The clip must hold exactly the 600 interleaved floats that were written: 300 frames of 2
        // channels.
        Assert.Equal(a, Data(info.clip));
        Assert.True(File.Exists(Path.GetDirectoryName(project) + "\\Audios\\" + info.filename));
    }

    [Fact]
    public void SelectShowsTheWaveformAndTheId()
    {
        Wav("a", 6000, 1, 1000);
        // The same WAV is imported twice, so selecting 1 checks that the ID label shows the index
        // and not the name.
        Import("a", "a");

        Run("select 1");

        var texture = (Texture2D)Wave.texture;
        var columns = Enumerable.Range(0, 800).Where(x => texture.GetPixel(x, 100).b == 1).ToArray();
        // 1000 frames in steps of 6000 / 60 make 10 bars, 80 pixels apart, centred on row 100.
        Assert.Equal(Enumerable.Range(0, 10).Select(i => i * 80), columns);
        // Row 0 stays black at every bar, so no bar of this half-amplitude sine reaches the top
        // row.
        Assert.All(columns, x => Assert.Equal(Color.black, texture.GetPixel(x, 0)));
        Assert.Equal(Color.white, Wave.color);
        Assert.Equal("Selected Audio ID : 1", GameObject.Find("AudioIDLabel").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.True(DeleteEnabled);
    }

    [Fact]
    public void DeleteRemovesTheEntryAndRenumbersTheLaterLabels()
    {
        Wav("a", 8000, 1, 200);
        Wav("b", 8000, 1, 200);
        Wav("c", 8000, 1, 200);
        Import("a", "b", "c");
        // With nothing selected the delete button is disabled, and Do then skips DeleteAudio, so
        // all three entries remain.
        Run("delete");
        Assert.Equal(3, Editor.Labels().Length);

        // Deleting entry 1 of a, b, c leaves a and c, and c's label is renumbered from 2 to 1.
        Run("select 1", "delete");

        Assert.Equal(new[] { "0 a", "1 c" }, Editor.Labels());
        Assert.Equal(new[] { "a", "c" }, Vars.audioInfos.Select(i => i.audioname));
        // Deleting clears the selection: the wave turns black with no texture, and delete is
        // disabled again.
        Assert.Equal(Color.black, Wave.color);
        Assert.Null(Wave.texture);
        Assert.False(DeleteEnabled);
        Run("select 1");
        Assert.NotNull(Wave.texture);
    }

    [Fact]
    public void PlayPausesResumesAndPlaysTheNextSelection()
    {
        Wav("a", 8000, 1, 8000);
        Wav("b", 8000, 1, 8000);
        Import("a", "b");

        Run("select 0", "play");
        Assert.True(Source.isPlaying);
        Assert.Same(Vars.audioInfos[0].clip, Source.clip);

        Run("pause");
        var paused = Source.position;
        Run("wait 0.1");
        Assert.False(Source.isPlaying);

        // Play after pause resumes. The one frame run since pause moves the position by only 1/60
        // s, well under 0.05.
        Run("play");
        Assert.True(Source.isPlaying);
        Assert.True(Source.position > paused && Source.position < paused + 0.05);

        // Choosing another entry and playing starts its clip from zero instead of resuming.
        Run("select 1", "play");
        Assert.Same(Vars.audioInfos[1].clip, Source.clip);
        Assert.True(Source.position < 0.05);
    }

    [Fact]
    public void OpenRebuildsTheListAndLoadsTheCopiesAgainAndDropsTheSelection()
    {
        Wav("a", 8000, 1, 300);
        var b = Wav("b", 11025, 2, 200);
        Import("a", "b");
        Run("save");
        // This file holds a List<int> rather than an AudioList, so opening it must leave the
        // loaded project and Vars.filename unchanged.
        var other = Path.Combine(dir, "other.kaproj");
        using (var file = File.Create(other))
            Vars.BinaryFormatter.Serialize(file, new List<int> { 1 });
        NewScene();

        Run("open", project);
        Run("open", other);

        Assert.Equal(new[] { "0 a", "1 b" }, Editor.Labels());
        Assert.Equal(project, Vars.filename);
        Run("select 1", "play");
        Assert.Equal(b, Data(Source.clip));
        Assert.Equal((11025, 2), (Source.clip.frequency, Source.clip.channels));

        // A project with only entry 0 is opened while entry 1 is selected. The selection must be
        // dropped, so the play and delete after it raise no exception.
        var smaller = Path.Combine(dir, "p", "smaller.kaproj");
        using (var file = File.Create(smaller))
            Vars.BinaryFormatter.Serialize(file, new AudioList(new List<AudioInfo> { Vars.audioInfos[0] }));
        Run("open", smaller, "play", "delete");
        Assert.Equal(new[] { "0 a" }, Editor.Labels());
        Assert.Equal(0, Count("Exception"));
    }

    [Fact]
    public void GenerateWritesRawOrGzipFloatsWithTheirIndex()
    {
        var a = Wav("a", 8000, 1, 300);
        var b = Wav("b", 11025, 2, 200);
        Import("a", "b");
        var raw = Path.Combine(dir, "raw.sounds");
        var gzip = Path.Combine(dir, "gzip.sounds");

        Run("generate", raw, "compression 1", "generate", gzip);

        // The raw file is the clips' floats back to back: 300 + 400 floats, which is 2800 bytes.
        var bytes = new byte[(a.Length + b.Length) * 4];
        Buffer.BlockCopy(a.Concat(b).ToArray(), 0, bytes, 0, bytes.Length);
        Assert.Equal(bytes, File.ReadAllBytes(raw));
        var unzipped = new MemoryStream();
        new GZipStream(File.OpenRead(gzip), CompressionMode.Decompress).CopyTo(unzipped);
        Assert.Equal(bytes, unzipped.ToArray());
        var signs = JArray.Parse(File.ReadAllText(raw + ".signs"));
        // Both files get the same index, so the gzip file's offsets count uncompressed bytes.
        Assert.Equal(File.ReadAllText(raw + ".signs"), File.ReadAllText(gzip + ".signs"));
        // The index values come in this order: byte offset, byte length, frames, channels, rate.
        // a's 300 floats take 1200 bytes at 0, and b's 400 floats take 1600 bytes after them.
        Assert.Equal(new[] { 0, 1200, 300, 1, 8000 }, signs[0].Children<JProperty>().Select(p => (int)p.Value));
        Assert.Equal(new[] { 1200, 1600, 200, 2, 11025 }, signs[1].Children<JProperty>().Select(p => (int)p.Value));
    }

    [Fact]
    public void VisualizerBarsRiseWhilePlayingAndSinkAfter()
    {
        Wav("a", 8000, 1, 8000);
        Import("a");
        Run("select 0", "play", "wait 0.5");

        var bars = Editor.visualizer.cubes.Select(c => c.sizeDelta.y).ToArray();
        // The sine's period of 31.4 frames falls in the spectrum's fifth bin of 128 frames.
        Assert.Equal(4, Array.IndexOf(bars, bars.Max()));
        Assert.True(bars.Max() > 200);

        // Two seconds in, the one-second clip has ended and the bars settle between 5 and 6.
        Run("wait 1.5");
        Assert.All(Editor.visualizer.cubes, c => Assert.InRange(c.sizeDelta.y, 5, 6));
    }

    [Fact]
    public void ImportAfterADeleteCopiesToAFreeName()
    {
        Wav("a", 8000, 1, 300);
        var b = Wav("b", 8000, 2, 200);
        var c = Wav("c", 11025, 1, 100);
        Import("a", "b");

        // Deleting a and then importing c must copy c to a name that b's copy does not use. The
        // later plays of b and c check this.
        Run("select 0", "delete", "import", Path.Combine(dir, "c.wav"));

        Assert.Equal(new[] { "0 b", "1 c" }, Editor.Labels());
        Run("save");
        // The first pass checks the live scene and the second the project reopened in a fresh
        // scene.
        for (int open = 0; open < 2; open++)
        {
            Run("select 0", "play");
            Assert.Equal(b, Data(Source.clip));
            Run("select 1", "play");
            Assert.Equal(c, Data(Source.clip));
            NewScene();
            Run("open", project);
        }
    }
}
