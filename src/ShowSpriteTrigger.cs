/*
 * Keeps child sprites invisible until something enters the circle trigger. It fades them in over
 * half a second on enter and out on exit.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(CircleCollider2D))]
public class ShowSpriteTrigger : MonoBehaviour
{
    private SpriteRenderer[] renderers;
    private CircleCollider2D collider;

    private void Awake()
    {
        gameObject.layer = LayerMask.NameToLayer("GameTrigger");

        renderers = GetComponentsInChildren<SpriteRenderer>();
        collider = GetComponent<CircleCollider2D>();
        // Made a trigger, so contacts raise enter and exit events instead of blocking.
        collider.isTrigger = true;

        // Alpha starts at zero, so the first enter fades in from hidden.
        for (var i = 0; i < renderers.Length; i++)
        {
            renderers[i].SetAlpha(0f);
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        for (var i = 0; i < renderers.Length; i++)
        {
            renderers[i].DOFade(1f, .5f);
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        for (var i = 0; i < renderers.Length; i++)
        {
            renderers[i].DOFade(0f, .5f);
        }
    }
}
