namespace TMPro;

public class TextMeshProUGUI { }
