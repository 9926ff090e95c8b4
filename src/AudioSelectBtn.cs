/*
 * A row button in the audio list. Select shows the waveform for entry id, records it as the
 * selection and enables the delete button. UpdateLabel renumbers the row after an earlier entry is
 * removed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AudioSelectBtn : MonoBehaviour
{
    public int id;
    public string audioname;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Select()
    {
        GameObject.Find("Wave").GetComponent<RawImage>().color = Color.white;
        GameObject.Find("Wave").GetComponent<RawImage>().texture = Vars.BakeAudioWaveform(Vars.audioInfos[id].GetClip());
        GameObject.Find("AudioIDLabel").GetComponent<TextMeshProUGUI>().text = "Selected Audio ID : " + id.ToString();
        Vars.selectedAudioId = id;

        // Clearing isPause makes UIScript.Play start this clip rather than unpause the previous
        // one.
        UIScript.isPause = false;

        Vars.deleteBtn.GetComponent<Button>().enabled = true;
    }

    public void UpdateLabel(int id)
    {
        this.id = id;
        this.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = id.ToString() + " " + audioname;
    }
}
