// Stand-in for TextMeshPro (TMPro): only the members the game's scripts use; text changes are logged.
using UnityEngine;

namespace TMPro
{
    /// <summary>UI text. Setting a new, non-empty text prints it through Debug.Log.</summary>
    public class TextMeshProUGUI : MonoBehaviour
    {
        private string _text = "";

        public string text
        {
            get { return _text; }
            set
            {
                if (!string.IsNullOrEmpty(value) && value != _text)
                {
                    Debug.Log($"[text] {name}: {value}");
                }
                _text = value;
            }
        }

        public float alpha { get; set; } = 1f;

        /// <summary>How many characters are shown (TextMeshPro's default shows them all).</summary>
        public int maxVisibleCharacters { get; set; } = 99999;
    }

    /// <summary>Dropdown; only the selected index.</summary>
    public class TMP_Dropdown : MonoBehaviour
    {
        public int value { get; set; }
    }
}
