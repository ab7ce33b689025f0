// Stand-in for TextMesh Pro (TMPro): the text components and the input field the game calls.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    // Setting text fires no event.
    public class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 36f;

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        // Bounds are computed from the text on each read, so there is no mesh to rebuild.
        public void ForceMeshUpdate()
        {
        }

        // No font: each character is half the font size wide and the line the font size tall, at ten points to a unit.
        public Bounds textBounds
        {
            get
            {
                int length = text == null ? 0 : text.Length;
                return new Bounds(Vector3.zero, new Vector3(length * fontSize * 0.05f, fontSize * 0.1f, 0f));
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public string text = "";
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
    }
}
