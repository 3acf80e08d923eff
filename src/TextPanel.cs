/*
 * Sets a main line and a subtitle line of text, and holds no other state.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TextPanel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private TextMeshProUGUI subtext;

    public void SetData(string text, string subtext)
    {
        this.text.text = text;
        this.subtext.text = subtext;
    }
}
