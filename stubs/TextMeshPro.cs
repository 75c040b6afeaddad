// Stand-in for TextMeshPro (TMPro): a UI text is the string it shows.
#nullable enable
namespace TMPro;

public class TextMeshProUGUI { public string text = ""; }
