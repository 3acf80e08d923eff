/*
 * Draws an enemy telegraph in which a duration circle grows inside a range circle as progress goes
 * from 0 to 1. Every child sprite is hidden while the minimap is open and shown again when it
 * closes.
 */
using System;
using UniRx;
using UnityEngine;

public class EnemyTell : MonoBehaviour
{
    [SerializeField] GameObject rangeCircle;
    [SerializeField] GameObject durationCircle;

    SpriteRenderer[] renderers;

    [RangeReactiveProperty( 0f, 1f )]
    public FloatReactiveProperty progress;

    private void Awake()
    {
        // Inactive children are included so that every sprite gets the world sorting layer and the
        // telegraph order.
        renderers = GetComponentsInChildren<SpriteRenderer>( true );
        for( int i = 0; i < renderers.Length; i++ )
        {
            renderers[i].sortingLayerName = SortingLayerNames.WorldAssets;
            renderers[i].sortingOrder = SortingLayerOrder.EnemyTell;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Progress is clamped to 0–1 and then scales the duration circle relative to the range
        // circle. For example, progress 0.5 with a range scale of (2, 2, 1) gives (1, 1, 0.5).
        progress.Select( f => Mathf.Clamp01( f ) )
            .SubscribeWithState2( 
                rangeCircle.transform,
                durationCircle.transform,
                (v, rangeTransform, durationTransform) =>
                {
                    durationTransform.localScale = v * rangeTransform.localScale;
                } );
        // These subscriptions are added to this object, so they end when it is destroyed.
        Game.gameStream.EventsOfType<PlayerAction>().Where( a => a.type == PlayerAction.ActionType.OPEN_MINIMAP ).Subscribe( a =>
        {
            for( int i = 0; i < renderers.Length; i++ )
            {
                renderers[i].enabled = false;
            }
        } ).AddTo( this );
        Game.gameStream.EventsOfType<PlayerAction>().Where( a => a.type == PlayerAction.ActionType.CLOSE_MINIMAP ).Subscribe( a =>
        {
            for( int i = 0; i < renderers.Length; i++ )
            {
                renderers[i].enabled = true;
            }
        } ).AddTo( this );
    }
}
