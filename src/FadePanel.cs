using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel that fades the screen and can carry game-over text. Alphas are zeroed here and tweened up
/// elsewhere.
/// </summary>
public class FadePanel : MonoBehaviour
{
    //panels
    public CanvasGroup panel;
    public Image background;
    
    public CanvasGroup gameOverTextGroup;
    //game over screen
    private TextMeshProUGUI fadeText;
    public CanvasGroup nineLivesGroup;
    public TextMeshProUGUI lifeCounter;

    private void Awake()
    {
        // Requires a TextMeshProUGUI under gameOverTextGroup, or SetData will throw on fadeText.
        fadeText = gameOverTextGroup.GetComponentInChildren<TextMeshProUGUI>();
    }

    /// <summary>
    /// Every group starts hidden, so a fade after this call begins from zero.
    /// </summary>
    public void SetData(string text)
    {
        //~Desperate~ if we are unfaded we reset the alphas so it doesnt show up on FadeIn
        panel.alpha = 0.0f;
        gameOverTextGroup.alpha = 0.0f;
        nineLivesGroup.alpha = 0.0f;

        fadeText.text = text;
    }

    /// <summary>
    /// This is responsible for resetting the Alpha of the fadePanels
    /// </summary>
    public void Reset()
    {
        panel.alpha = 0.0f;
        gameOverTextGroup.alpha = 0.0f;
        nineLivesGroup.alpha = 0.0f;
    }
}
