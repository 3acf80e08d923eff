/*
 * Fades child sprites out while anything is inside the circle trigger and fades them back in once
 * it empties. It counts overlaps so that several colliders can be inside at once.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(CircleCollider2D))]
public class HideSpriteTrigger : MonoBehaviour
{
    private SpriteRenderer[] renderers;
    private CircleCollider2D collider;
    /// <summary>
    /// Number of colliders currently inside; an enter adds one and an exit removes one.
    /// </summary>
    private int inside;

    private void Awake()
    {
        gameObject.layer = LayerMask.NameToLayer("GameTrigger");

        renderers = GetComponentsInChildren<SpriteRenderer>();
        collider = GetComponent<CircleCollider2D>();
        collider.isTrigger = true;
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        inside++;
        for (var i = 0; i < renderers.Length; i++)
        {
            // Each fade lasts half a second.
            renderers[i].DOFade(0f, .5f);
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        // Fades back in only when the last one inside leaves.
        if (--inside > 0) return;

        for (var i = 0; i < renderers.Length; i++)
        {
            renderers[i].DOFade(1f, .5f);
        }
    }
}
