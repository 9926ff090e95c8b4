/*
 * Each frame it reads the AudioSource spectrum into dataLen bins. Each bar's height moves a tenth
 * of the way toward minHeight plus its bin's share of the range. Its anchored y is set to half its
 * height.
 */
using UnityEngine;

public class Visualizer : MonoBehaviour
{
    public int minHeight = 5;
    public int maxHeight = 540;

    /// <summary>
    /// GetSpectrumData needs a power of two from 64 to 8192, and cubes must not outnumber dataLen.
    /// </summary>
    [Range(64, 8192)] // keep as power of 2
    [Space(20)]
    public int dataLen = 64;

    public RectTransform[] cubes = new RectTransform[0];

    public FFTWindow windowType;
    public AudioSource audioSource;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    private void Update()
    {
        float[] spectrumData = new float[dataLen];

        audioSource.GetSpectrumData(spectrumData, 0, windowType);

        for (int i = 0; i < cubes.Length; i++)
        {
            Vector2 size = cubes[i].GetComponent<RectTransform>().rect.size;
            Vector2 pos = cubes[i].GetComponent<RectTransform>().anchoredPosition;
            // With minHeight 5, maxHeight 540 and a bin of 0.25, the target is 5 + 535 * 0.5 =
            // 272.5, so a 5-high bar grows to 31.75 this frame.
            size.y = Mathf.Lerp(size.y, minHeight + (maxHeight - minHeight) * (spectrumData[i] * 2), 0.1f);
            pos.y = size.y / 2.0f;
            
            cubes[i].GetComponent<RectTransform>().sizeDelta = size;
            cubes[i].GetComponent<RectTransform>().anchoredPosition = pos;
        }
    }
}
