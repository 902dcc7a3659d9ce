// Stand-in for TextMesh Pro (TMPro): text components that hold their values.
using UnityEngine.UI;

namespace TMPro;

public enum TextAlignmentOptions { TopLeft = 257, Top = 258, Left = 513, Center = 514, Right = 516, BottomLeft = 1025 }

public class TMP_Text : Graphic
{
    public string text = "";
    public float fontSize = 36f;
    public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
}

public class TextMeshProUGUI : TMP_Text { }
