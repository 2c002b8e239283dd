// Stand-in for TextMesh Pro's UI text component (TMPro): keeps the text it is given.
namespace TMPro
{
    /// <summary>
    /// A UI text component; it keeps the string set on it and draws nothing.
    /// </summary>
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text;
    }
}
