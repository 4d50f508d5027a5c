// Stand-in for TextMeshPro (TMPro.TextMeshProUGUI): the UI text component; not the real library.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
