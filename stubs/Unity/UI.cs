// Stand-in for the game engine (UnityEngine.UI): UI components that hold their values.
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Graphic : MonoBehaviour
{
    public Color color = Color.white;
}

public class Text : Graphic
{
    public string text = "";
    public int fontSize = 14;
    public TextAnchor alignment = TextAnchor.UpperLeft;
}

public class Image : Graphic
{
    public Sprite sprite;
}

public class Button : MonoBehaviour
{
    public class ButtonClickedEvent : UnityEvent { }
    public ButtonClickedEvent onClick = new();
}
