/*
 * Plays a two-step skill animation. ShowUpgradeAnimation fires the Appear trigger and shows the
 * icon. OnAppeared raises onAppearedEvent and fires Open, and OnOpened raises onOpenedEvent and
 * then runs the stored completion callback. Each left mouse press while the panel updates
 * publishes UI_NEXT, and Reset jumps back to the Empty state with the icon hidden.
 */
using UnityEngine;
using UI2DSprite = UnityEngine.UI.Image;

public class SkillAnimPanel : MonoBehaviour
{

    [SerializeField] private UI2DSprite panel;
    [SerializeField] private Animator animator;
    [SerializeField] private UI2DSprite icon;

    int appearTriggerHash;
    int openTriggerHash;
    string emptyState = "Empty";
    public event System.Action onAppearedEvent;
    public event System.Action onOpenedEvent;
    System.Action onComplete;

    void Awake()
    {
        appearTriggerHash = Animator.StringToHash("Appear");
        openTriggerHash = Animator.StringToHash("Open");
        // The icon stays hidden until ShowUpgradeAnimation, and Reset hides it again.
        icon.gameObject.SetActive(false);
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Game.gameStream.Publish(new PlayerAction()
            {
                type = PlayerAction.ActionType.UI_NEXT
            });
        }
    }

    public void SetData(Skill skill)
    {
        icon.sprite = Game.instance.skillManager.GetSkillIcon(skill.data.iconId);
        ((RectTransform)icon.transform).sizeDelta = icon.sprite.rect.size;
    }

    public void ShowUpgradeAnimation(System.Action onComplete = null)
    {
        animator.SetTrigger(appearTriggerHash);
        icon.gameObject.SetActive(true);
        this.onComplete = onComplete;
    }

    public void Reset()
    {
        // Layer -1 with normalized time 0 restarts Empty from its beginning.
        animator.Play(emptyState, -1, 0);
        icon.gameObject.SetActive(false);
    }

    public void OnAppeared()
    {
        if (onAppearedEvent != null)
        {
            onAppearedEvent();
        }
        animator.SetTrigger(openTriggerHash);
    }

    public void OnOpened()
    {
        if (onOpenedEvent != null)
        {
            onOpenedEvent();
        }
        if (onComplete != null)
        {
            onComplete();
        }
    }
}
