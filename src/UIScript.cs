/*
 * Handles the editor's buttons over the shared state in Vars. It imports audio into an Audios
 * folder beside the project file and deletes or plays the selected entry. It opens and saves the
 * project as a binary-serialized AudioList, and generates a packed sound file with its ".signs"
 * index. An entry's list position is its id, shown in its label and used by AudioSelectBtn, so
 * deleting an entry renumbers the labels after it. Generate writes each entry's float samples back
 * to back, the layout KAudio reads.
 */
using Newtonsoft.Json.Linq;
using SFB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class UIScript : MonoBehaviour
{
    public GameObject audioLabel;
    public GameObject audioList;
    public GameObject clipLabel;
    public GameObject clipList;
    public AudioSource audioSource;

    /// <summary>
    /// Set by Pause so that Play resumes instead of restarting; AudioSelectBtn.Select clears it.
    /// </summary>
    public static bool isPause = false;

    // Start is called before the first frame update
    void Start()
    {

    }

    public void ImportAudio()
    {
        // Without a project path the import stops after offering a save; the user must import
        // again.
        if(string.IsNullOrEmpty(Vars.filename))
        {
            SaveProject();
            return;
        }

        // An empty result means the dialog was cancelled; with single selection only path[0] is
        // used.
        var path = StandaloneFileBrowser.OpenFilePanel("Import", "", new ExtensionFilter[] {new ExtensionFilter("Audio Files", "wav", "ogg") }, false);
        if (path.Length == 0)
            return;

        if (!Directory.Exists(Path.GetDirectoryName(Vars.filename) + "\\Audios\\"))
            Directory.CreateDirectory(Path.GetDirectoryName(Vars.filename) + "\\Audios\\");

        // The copy takes the first number from the list count up that no file there holds; this
        // name is also what GetAudio loads and what the new entry records.
        int number = Vars.audioInfos.Count;
        while (File.Exists(Path.GetDirectoryName(Vars.filename) + "\\Audios\\" + number + ".wav"))
            number++;
        File.Copy(path[0], Path.GetDirectoryName(Vars.filename) + "\\Audios\\" + number + ".wav");

        string name = Path.GetFileNameWithoutExtension(path[0]);
        path[0] = path[0].Replace("\\", "/");
        // The entry and its label are added only after the coroutine has loaded the copy.
        StartCoroutine(GetAudio(name, number + ".wav"));
    }

    public void DeleteAudio()
    {
        // The selected id is the entry's index and also its label's index, so both lists drop the
        // same position.
        Vars.audioInfos.RemoveAt(Vars.selectedAudioId);

        Destroy(Vars.audiolabels[Vars.selectedAudioId]);
        Vars.audiolabels.RemoveAt(Vars.selectedAudioId);
        // Labels after the removed one shift down by one; removing 1 from 0, 1, 2, 3 relabels 2
        // and 3 as 1 and 2.
        foreach(GameObject o in Vars.audiolabels)
        {
            if(o.GetComponent<AudioSelectBtn>().id > Vars.selectedAudioId)
            {
                o.GetComponent<AudioSelectBtn>().UpdateLabel(o.GetComponent<AudioSelectBtn>().id - 1);
            }
        }

        Vars.selectedAudioId = -1;
        GameObject.Find("Wave").GetComponent<RawImage>().color = Color.black;
        GameObject.Find("Wave").GetComponent<RawImage>().texture = null;

        Vars.deleteBtn.GetComponent<Button>().enabled = false;
    }

    IEnumerator GetAudio(string audioname, string filename)
    {
        using var request = UnityWebRequestMultimedia.GetAudioClip("file:///" + Path.GetDirectoryName(Vars.filename) + "\\Audios\\" + filename, AudioType.WAV);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            AudioClip clip = DownloadHandlerAudioClip.GetContent(request);

            // Reading the clip's data is tried first, so a clip whose data cannot be read adds no
            // entry or label.
            try
            {
                var floats = new float[clip.channels * clip.samples];
                clip.GetData(floats, 0);
            }
            catch
            {
                yield break;
            }

            var label = Instantiate(audioLabel);
            label.transform.SetParent(audioList.transform);

            // The new id is the list count before the add, which is the index the entry receives.
            label.GetComponent<AudioSelectBtn>().id = Vars.audioInfos.Count;
            label.GetComponent<AudioSelectBtn>().audioname = audioname;
            label.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = Vars.audioInfos.Count + " " + audioname;

            Vars.audioInfos.Add(new AudioInfo(clip, audioname, filename));
            Vars.audiolabels.Add(label);
        }
    }

    public void Play()
    {
        if (Vars.selectedAudioId >= 0)
        {
            if(isPause)
                audioSource.UnPause();
            else
            {
                // GetClip may block while it loads from disk, and it returns null if the load
                // fails.
                audioSource.clip = Vars.audioInfos[Vars.selectedAudioId].GetClip();
                audioSource.Play();
            }
            isPause = false;
        }
    }

    public void Pause()
    {
        if(audioSource.isPlaying)
        {
            // Pausing goes through KAudioSource; for a plain clip it pauses the AudioSource.
            audioSource.GetComponent<KAudioSource>().Pause();
            isPause = true;
        }
    }

    public void OpenProject()
    {
        var path = StandaloneFileBrowser.OpenFilePanel("Open Project", "", "kaproj", false);

        if (path.Length == 0)
            return;

        // The bytes are copied into a MemoryStream and rewound so the formatter reads from the
        // start; its binder admits only the project types.
        byte[] data = File.ReadAllBytes(path[0]);
        var ms = new MemoryStream();

        var bw = new BinaryWriter(ms);
        bw.Write(data);

        ms.Position = 0;
        // A file that fails to deserialize leaves the current project as it was, because the empty
        // catch swallows the error.
        try
        {
            Vars.audioInfos = ((AudioList)Vars.BinaryFormatter.Deserialize(ms)).audioInfos;
            Vars.filename = path[0];
            // The old selection may name no entry of the opened list.
            Vars.selectedAudioId = -1;
            Vars.deleteBtn.GetComponent<Button>().enabled = false;


            // Every existing label is destroyed and the list is rebuilt, with each id equal to the
            // loaded position.
            for (int i = audioList.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(audioList.transform.GetChild(i).gameObject);
            }
            Vars.audiolabels.Clear();

            for (int i = 0; i < Vars.audioInfos.Count; i++)
            {
                var label = Instantiate(audioLabel);
                label.transform.SetParent(audioList.transform);

                label.GetComponent<AudioSelectBtn>().id = i;
                label.GetComponent<AudioSelectBtn>().audioname = Vars.audioInfos[i].audioname;
                label.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = i + " " + Vars.audioInfos[i].audioname;

                Vars.audiolabels.Add(label);
            }
        }
        catch
        {
        }
    }

    public void SaveProject()
    {
        // Only a null path opens the dialog; once a path is set, each save overwrites that file.
        if (Vars.filename == null)
        {
            string name = StandaloneFileBrowser.SaveFilePanel("Save Project", "", "New Project", "kaproj");

            if (string.IsNullOrEmpty(name))
                return;

            Vars.filename = name;
        }
        AudioList s = new AudioList(Vars.audioInfos);

        var ms = new MemoryStream();

        // The clips are not serialized, only each AudioInfo's plain fields; the audio itself stays
        // in the Audios files.
        Vars.BinaryFormatter.Serialize(ms, s);

        File.WriteAllBytes(Vars.filename, ms.ToArray());
    }

    public void Generate()
    {
        StartCoroutine(OutPutFile());
    }

    IEnumerator OutPutFile()
    {
        string name = StandaloneFileBrowser.SaveFilePanel("Save Project", "", "New Project", "sounds");

        if (string.IsNullOrEmpty(name))
            yield break;
        JArray Signs = new JArray();
        List<byte> bytes = new List<byte>();
        for (int i = 0; i < Vars.audioInfos.Count; i++)
        {
            var floats = new float[Vars.audioInfos[i].channels * Vars.audioInfos[i].samples];

            // GetClip may block to load each clip from disk before its samples are copied.
            Vars.audioInfos[i].GetClip().GetData(floats, 0);

            var bf = new byte[floats.Length * 4];

            Buffer.BlockCopy(floats, 0, bf, 0, bf.Length);

            JObject Sign = new JObject();

            // start is the byte count written so far, so entries lie back to back; a first stereo
            // entry of 100 samples gets start 0 and length 800, and the next starts at 800.
            Sign.Add(new JProperty("start", bytes.Count));
            Sign.Add(new JProperty("length", bf.Length));
            Sign.Add(new JProperty("samples", Vars.audioInfos[i].samples));
            Sign.Add(new JProperty("channels", Vars.audioInfos[i].channels));
            Sign.Add(new JProperty("frequency", Vars.audioInfos[i].frequency));

            Signs.Add(Sign);
            Array.ForEach(bf, b => bytes.Add(b));
        }

        // Dropdown value 0 writes raw bytes, and any other value gzips the whole data. The
        // ".signs" offsets stay in uncompressed bytes either way, as KAudio expects.
        if (GameObject.Find("CompressionType").GetComponent<TMP_Dropdown>().value == 0)
        {
            File.WriteAllBytes(name, bytes.ToArray());
            File.WriteAllText(name + ".signs", Signs.ToString());
        }
        else
        {
            File.WriteAllBytes(name, Compress(bytes.ToArray()));
            File.WriteAllText(name + ".signs", Signs.ToString());
        }
        yield return null;
    }

    /// <summary>
    /// The GZipStream is disposed before ToArray, so its final block and footer are in output.
    /// </summary>
    public static byte[] Compress(byte[] data)
    {
        using (MemoryStream output = new MemoryStream())
        {
            using (var gzip = new System.IO.Compression.GZipStream(output, System.IO.Compression.CompressionMode.Compress))
            {
                gzip.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }
    }
}
