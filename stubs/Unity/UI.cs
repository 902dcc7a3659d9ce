namespace UnityEngine.UI;

public class Button { }
