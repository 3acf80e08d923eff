/*
 * Keeps an Animator disabled until PlayAnimation enables it and fires the Play trigger.
 * OnAnimationEnd then runs the stored callback, and Reset returns the animator to the Empty state
 * and disables it again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayOnceAnimation : MonoBehaviour
{
    Animator animator;
    int playHash;
    int emptyStateHash;

    System.Action onAnimationEnd;

    void Awake()
    {
        animator = GetComponent<Animator>();
        // Disabled so nothing animates before the first PlayAnimation call.
        animator.enabled = false;
        playHash = Animator.StringToHash("Play");
        emptyStateHash = Animator.StringToHash("Empty");
    }

    public void PlayAnimation(System.Action onAnimationEnd = null)
    {
        animator.enabled = true;
        animator.SetTrigger(playHash);
        this.onAnimationEnd = onAnimationEnd;
    }

    void OnAnimationEnd()
    {
        if(onAnimationEnd != null)
        {
            onAnimationEnd();
        }
        Reset();
    }

    public void Reset()
    {
        animator.ResetTrigger(playHash);
        animator.Play(emptyStateHash, -1, 0);
        animator.enabled = false;
    }
}
