/*
 * Shows a one-shot level-up effect that follows the player's world-map position. A level-up event
 * activates the effect object and plays the attached PlayOnceAnimation, whose completion callback
 * hides the object again. A reset event stops the animation and hides the object. Every
 * subscription is tied to this component's lifetime with AddTo.
 */
using UnityEngine;
using UniRx;

[RequireComponent(typeof(PlayOnceAnimation))]
public class LevelUpVFX : MonoBehaviour
{

    [SerializeField] GameObject levelUpVfx;

    PlayOnceAnimation animation;
    SpriteRenderer[] renderers;

    void Awake() {
        animation = GetComponent<PlayOnceAnimation>();
        levelUpVfx.SetActive(false);
        // The renderers are collected after the effect object is deactivated, so includeInactive
        // must be true to find them.
        renderers = levelUpVfx.GetComponentsInChildren<SpriteRenderer>(true);
    }

    void Start() {

        GameStream events = Game.gameStream;

        events.EventsOfType<PlayerEvent>()
        .Where(e => e.type == PlayerEvent.EventType.LEVELED_UP)
        .ThrottleFrame(1)
        .Subscribe(e => {
            levelUpVfx.SetActive(true);
            animation.PlayAnimation(() => {
                levelUpVfx.SetActive(false);
            });
        }).AddTo(this);

        Game.instance.gameData.player.worldmap.position.Subscribe(v => {
            transform.position = v;
            Formula.SortRenderers(renderers, v, 0);
        }).AddTo(this);

        Game.gameStream.EventsOfType<SystemEvent>()
            .Where(e => e.type == SystemEvent.EventType.RESET)
            .Subscribe(e => {
                Reset();
            }).AddTo(this);

    }

    void Reset() {
        animation.Reset();
        levelUpVfx.SetActive(false);
    }
}
