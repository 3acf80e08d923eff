/*
 * Lays out a main text and a smaller xp label side by side as one pair centred on the origin.
 */
using TMPro;
using UnityEngine;

public class ExpText : MonoBehaviour
{
    [SerializeField]
    TextMeshPro text;
    [SerializeField]
    TextMeshPro xp;

    public void SetText( string text )
    {
        this.text.SetText( text );
    }

    public void SetFontSize( float fontSize )
    {
        text.fontSize = fontSize;
        // The xp label is always kept at 65% of the main text's size.
        xp.fontSize = fontSize * .65f;
    }

    public void SetAlpha( float alpha )
    {
        text.alpha = xp.alpha = alpha;
    }

    /// <summary>
    /// The pair is centred with a 0.06 gap. For example, widths 1 and 0.5 give a total of 1.56, so
    /// the text sits at -0.28 and the xp label at 0.53, spanning -0.78 to 0.78.
    /// </summary>
    public void Center()
    {
        var tVal = text.GetPreferredValues();
        text.rectTransform.sizeDelta = tVal;
        var xVal = xp.GetPreferredValues();
        var space = .06f;
        var total = tVal.x + xVal.x + space;
        text.rectTransform.anchoredPosition = new Vector2( tVal.x / 2f - total / 2f, 0 );
        xp.rectTransform.anchoredPosition = new Vector2( total / 2f - xVal.x / 2f, 0 );
    }
}
