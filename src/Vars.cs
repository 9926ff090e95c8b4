using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class Vars : MonoBehaviour
{
    public static List<AudioInfo> audioInfos = new List<AudioInfo>();
    public static List<GameObject> audiolabels = new List<GameObject>();
    public static int selectedAudioId = -1;
    public static GameObject deleteBtn;
    public static string filename;

    /// <summary>
    /// The binder restricts which types the formatter may create when reading a project.
    /// </summary>
    public static BinaryFormatter BinaryFormatter = new BinaryFormatter { Binder = new ProjectTypeBinder() };
    // Start is called before the first frame update

    void Start()
    {
        deleteBtn = GameObject.Find("DeleteAudioBtn");
        // Keeps the UI and the blocking clip loads running while the window is out of focus.
        Application.runInBackground = true;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public static Texture2D BakeAudioWaveform(AudioClip _clip)
    {
        int stepAccuracy = 60; // The smaller the integer, the more times it goes over the sample (more lag). The larger the integer the more gaps in the resulting waveform. Must be bigger than one.

        int width = 800; // WaveForm Width
        int height = 200; // WaveForm Height

        // Each bar sums frequency/60 values, about a sixtieth of a second for mono; for example,
        // 44100 Hz gives 735 values per bar.
        stepAccuracy = _clip.frequency / stepAccuracy;

        float[] waveData = new float[_clip.samples * _clip.channels];

        _clip.GetData(waveData, 0);

        // Any remaining values fewer than one step are ignored; a clip below 60 Hz would make the
        // step zero and divide by it.
        float[] values = new float[waveData.Length / stepAccuracy];
        float hmin = 0;
        float hmax = 0;

        bool isFirst = false;

        for (int i = 0; i < values.Length; i++)
        {
            values[i] = 0;

            // Loop through every sample spaced out accordingly to get the total volume
            for (int j = 0; j < stepAccuracy; j++)
            {
                values[i] += Mathf.Abs(waveData[(i * stepAccuracy) + j]);
            }

            // Used for scaling the waveform to the max height later on
            if (!isFirst)
            {
                hmin = values[i];
                hmax = values[i];

                isFirst = true;
            }
            else
            {
                if (values[i] < hmin)
                    hmin = values[i];

                if (values[i] > hmax)
                    hmax = values[i];
            }
        }

        Color sky = Color.black;
        Color sea = new Color(0.0f, 0.0f, 1.0f);

        Color[] colors = new Color[width * height];
        Texture2D texture = new Texture2D(width, height);

        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = sky;
        }
        texture.SetPixels(colors, 0);

        // Several bars can fall on the same column when there are more bars than the 800 pixel
        // width.
        float xscale = (float)width / values.Length;
        int median = (int)(height / 2.0f); // Want to split the WaveForm in half

        // Reduce size to fit into height
        float reducer = 1.0f;

        // Scales down only, so that the tallest bar fits within half the height.
        if (hmax > median)
            reducer = median / hmax;

        for (int i = 0; i < values.Length; i++)
        {
            int x = (int)(i * xscale);
            int h = (int)(values[i] * reducer);
            int yStart = median - h; // Centering at Y
            int yStop = median + h; // Centering at Y

            for (int j = yStart; j <= yStop; j++)
            {
                texture.SetPixel(x, j, sea);
            }
        }
        texture.Apply();

        return texture;
    }
}

/// <summary>
/// Only lets the project file types through when reading a project.
/// </summary>
public class ProjectTypeBinder : SerializationBinder
{
    public override Type BindToType(string assemblyName, string typeName)
    {
        if (typeName == typeof(AudioList).FullName)
            return typeof(AudioList);
        if (typeName == typeof(AudioInfo).FullName)
            return typeof(AudioInfo);
        if (typeName == typeof(AudioInfo[]).FullName)
            return typeof(AudioInfo[]);
        // A generic List is named with its element type's assembly, so only the prefix up to that
        // name is compared.
        if (typeName.StartsWith("System.Collections.Generic.List`1[[" + typeof(AudioInfo).FullName + ","))
            return typeof(List<AudioInfo>);

        // Any other type in the file stops deserialization.
        throw new SerializationException("Unexpected type in project file: " + typeName);
    }
}
