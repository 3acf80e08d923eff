/*
 * Plays a quick squash-and-stretch on this object's scale and a rustle sound when entered. Repeat
 * enters are ignored until an exit resets the flag.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(EdgeCollider2D))]
public class TreeShakeTrigger : GameTrigger
{
    private EdgeCollider2D edgeCollider;

    private Transform rendererTransform;
    private Vector3 cachedScale;

    private string sfx_rustle;

    private bool entered;

    protected override void Awake()
    {
        gameObject.layer = LayerMask.NameToLayer("GameTrigger");

        edgeCollider = GetComponent<EdgeCollider2D>();
        edgeCollider.isTrigger = true;

        rendererTransform = transform;
        // The rest scale is captured once. Every shake returns to it, and it is restored when a
        // shake is killed.
        cachedScale = rendererTransform.localScale;

        sfx_rustle = "sfx_rustle";
    }

    public override void OnEnter()
    {
        if (entered) return;
        entered = true;

        // Kills any running shake first. Its OnKill restores the rest scale, so each new shake
        // starts from it.
        rendererTransform.DOKill();

        // Example: a rest scale of (1,1,1) goes to (1.05,0.95,1), then to (0.95,1.05,1), then
        // back, each step taking 0.1 seconds.
        var scaleForward = new Vector3(cachedScale.x * 1.05f, cachedScale.y * .95f, cachedScale.z);
        var scaleBack = new Vector3(cachedScale.x * .95f, cachedScale.y * 1.05f, cachedScale.z);
        var s = DOTween.Sequence();
        s.Append(rendererTransform.DOScale(scaleForward, .1f));
        s.Append(rendererTransform.DOScale(scaleBack, .1f));
        s.Append(rendererTransform.DOScale(cachedScale, .1f));
        s.OnKill(() => rendererTransform.localScale = cachedScale);
        // Targeting the transform lets DOKill on it find and stop this sequence.
        s.SetTarget(rendererTransform);

        Game.instance.audioManager.PlayEffect(sfx_rustle);
    }

    public override void OnExit()
    {
        entered = false;
    }
}
