/*
 * Fills the experience and gold reward rows, then restarts the panel's animation from the Empty
 * state and fires the Play trigger. OnAnimationEnd runs the callback stored by the latest
 * PlayAnimation call.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestCompletePanel : MonoBehaviour
{
    [SerializeField] private Image stamp;
    [SerializeField] private IconText exp;
    [SerializeField] private IconText gold;
    Animator animator;
    int playHash;
    System.Action onAnimationEnd;

    void Awake()
    {
        animator = GetComponent<Animator>();
        playHash = Animator.StringToHash("Play");
    }

    public void SetData(int exp, int gold)
    {
        // A row is hidden when its amount is zero or negative, but its text is still updated.
        this.exp.gameObject.SetActive(exp > 0);
        this.exp.SetText(exp.ToString());
        this.gold.gameObject.SetActive(gold > 0);
        this.gold.SetText(gold.ToString());
    }

    public void PlayAnimation(System.Action onAnimationEnd = null)
    {
        animator.Play("Empty", -1, 0);
        animator.SetTrigger(playHash);
        this.onAnimationEnd = onAnimationEnd;
    }

    void OnAnimationEnd()
    {
        if(onAnimationEnd != null)
        {
            onAnimationEnd();
        }
    }
}
