/*
 * Shows a reward banner with a title and up to three amount rows, and publishes a UI_YES player
 * action on the game stream when its button is clicked. SetData fills the rows using icons loaded
 * once in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using TMPro;

public class RewardPanel : MonoBehaviour
{
    [SerializeField] private Image bannerIcon;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private List<IconText> iconTexts;
    [SerializeField] private Button button;
    Sprite[] icons;

    void Awake()
    {
        // Order matters: indexes 0, 1 and 2 pair with gold, exp and gem in SetData, so exp is
        // shown with the attack icon.
        icons = new Sprite[] {
            SpriteLoader.Get("Sprites/ui", "UI_iconGold"),
            SpriteLoader.Get("Sprites/ui", "UI_iconAttack"),
            SpriteLoader.Get("Sprites/ui", "UI_iconGem")
        };
    }

    private void Start()
    {
        this.button.OnClickAsObservable()
            .Subscribe(_ =>
            {
                Game.gameStream.Publish(new PlayerAction()
                {
                    type = PlayerAction.ActionType.UI_YES
                });
        });
    }

    public void SetBannerIcon(Sprite icon)
    {
        bannerIcon.sprite = icon;
    }

    public void SetTitle(string title)
    {
        this.title.text = title;
    }

    public void SetData(int gold, int exp, int gem)
    {
        int[] numbers = new int[] { gold, exp, gem };
        // iconTexts needs at least three entries.
        for (int i = 0; i < 3; i++)
        {
            IconText text = iconTexts[i];
            text.gameObject.SetActive(numbers[i] > 0);
            text.Set(icons[i], numbers[i].ToString());
        }
    }
}
