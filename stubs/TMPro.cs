// Stand-in for the text package (TMPro): texts, the input field and the input validator base.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }

    public abstract class TMP_InputValidator : ScriptableObject
    {
        // Returns the character to insert, or (char)0 to refuse it
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
