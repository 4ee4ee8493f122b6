// Stand-in for the TextMeshPro text component (TMPro): its text and colour are kept, nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : Component
    {
        public string text = "";
        public Color color = Color.white;
    }
}
