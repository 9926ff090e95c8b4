// Stand-in for the UI components that src/ looks up (UnityEngine.UI and TextMesh Pro): plain
// fields, nothing drawn.
namespace UnityEngine.UI
{
    public class RawImage : Behaviour
    {
        public Color color = Color.white;
        public Texture texture;
    }

    public class Button : Behaviour
    {
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : UnityEngine.Behaviour
    {
        public int value;
    }
}
