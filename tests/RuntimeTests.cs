/*
 * Checks KAudio's runtime against .sounds files that the editor's own generate writes. Each test
 * starts with a, b (stereo) and c (11025 Hz) packed into one raw and one gzip file. The sounds
 * command registers a file under a number. Play, load and stream then pick a sound by that number
 * and an index, and the tests check the shared AudioSource.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RuntimeTests : EditorScene
{
    private float[] a, b, c;
    private string raw, gzip;

    /// <summary>
    /// Packs three sounds with the editor's generate, raw and gzip.
    /// </summary>
    public RuntimeTests()
    {
        a = Wav("a", 8000, 1, 1000);
        b = Wav("b", 8000, 2, 700);
        c = Wav("c", 11025, 1, 500);
        Import("a", "b", "c");
        raw = Path.Combine(dir, "raw.sounds");
        gzip = Path.Combine(dir, "gzip.sounds");
        // Both files pack a, b and c in that order, so index 0 is a, 1 is b and 2 is c.
        Run("generate", raw, "compression 1", "generate", gzip);
    }

    [Fact]
    public void PlayPlaysASoundOfARawOrGzipFile()
    {
        Run("sounds 1 " + raw, "kplay 1 2 0");

        Assert.True(Source.isPlaying);
        Assert.Equal(c, Data(Source.clip));
        Assert.Equal((1, 11025), (Source.clip.channels, Source.clip.frequency));

        // Numbers need not be consecutive, and the gzip flag makes b come from the compressed
        // file.
        Run("sounds 7 " + gzip + " gzip", "kplay 7 1 0");
        Assert.Equal(b, Data(Source.clip));
    }

    [Fact]
    public void LoadCachesRawAndGzipSoundsForPlay()
    {
        Run("sounds 2 " + raw, "sounds 3 " + gzip + " gzip", "kload 2 0", "kload 3 1");
        // The files are deleted before play, so play must use what load kept.
        File.Delete(raw);
        File.Delete(gzip);

        Run("kplay 2 0 0");
        Assert.Equal(a, Data(Source.clip));
        Run("kplay 3 1 0");
        Assert.Equal(b, Data(Source.clip));
        Assert.Equal((2, 8000), (Source.clip.channels, Source.clip.frequency));
    }

    [Fact]
    public void StreamPlaysTheSoundOfARawOrGzipFileInChunksThenFreesTheSource()
    {
        // b is 700 stereo frames, so 1400 floats, which stream as chunks of 600, 600 and 200.
        Streamer.preloadLength = 600;
        foreach (var sounds in new[] { raw, gzip + " gzip" })
        {
            Run("sounds 4 " + sounds, "kstream 4 1 0");

            var chunks = new List<float[]> { Data(Source.clip) };
            for (int frame = 0; frame < 100 && Streamer.isStream; frame++)
            {
                var playing = Source.clip;
                Engine.Frame();
                // A null clip means the stream has ended and freed the source, so it is not
                // counted as a chunk.
                if (Source.clip != playing && Source.clip != null)
                    chunks.Add(Data(Source.clip));
            }

            Assert.Equal(new[] { 600, 600, 200 }, chunks.Select(chunk => chunk.Length));
            Assert.Equal(b, chunks.SelectMany(chunk => chunk));
            Assert.False(Streamer.isStream);
            Assert.Null(Source.clip);
            Assert.False(Source.isPlaying);
        }
    }

    [Fact]
    public void PauseStopOrANewStreamEndsAStreamAndPauseKeepsAClip()
    {
        Streamer.preloadLength = 600;
        Run("sounds 5 " + raw);
        foreach (var end in new[] { "pause", "kstop 0" })
        {
            Run("kstream 5 0 0");
            Engine.Frame();
            Engine.Frame();
            Run(end);
            Assert.False(Streamer.isStream || Streamer.isPlaying || Source.isPlaying);
            Assert.Null(Source.clip);

            // A new stream after the end must start cleanly. c's 500 floats fit in one 600-float
            // chunk.
            Run("kstream 5 2 0");
            Assert.Equal(c, Data(Source.clip));
            Run("kstop 0");
        }

        // Starting a second stream while the first runs replaces it.
        Run("kstream 5 0 0", "kstream 5 2 0");
        Assert.Equal(c, Data(Source.clip));
        Run("kstop 0");

        // Pause after a plain play keeps the clip, whereas pause during a stream frees it.
        Run("kplay 5 0 0", "pause");
        Assert.False(Source.isPlaying);
        Assert.Equal(a, Data(Source.clip));
    }

    [Fact]
    public void UnknownFileOrIndexLogsAndPlaysNothing()
    {
        // Number 40 has no file, and index 3 is past the three packed sounds. Play, load and
        // stream each log once for each case, and nothing reaches the source.
        Run("kplay 40 0 0", "kload 40 0", "kstream 40 0 0", "sounds 6 " + raw, "kplay 6 3 0", "kload 6 3", "kstream 6 3 0", "wait 0.1");

        Assert.Equal(3, Count("Error Getting Sound : Sound File Id out of range"));
        Assert.Equal(3, Count("Error Getting Sound : index out of range"));
        Assert.Null(Source.clip);
    }
}
