/*
 * Starts the ambience sound named by soundId when a collider on either player-mover layer enters
 * this area, and stops ambience when such a collider leaves.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class AmbienceTrigger : MonoBehaviour
{
    [SerializeField] private string soundId;

    private Collider2D trigger;

    private int playerMoverLayer;
    private int playerMoverFlyingLayer;

    private void Awake()
    {
        // The collider is made a trigger on the GameTrigger layer, so contacts raise enter and
        // exit events instead of blocking movement.
        gameObject.layer = LayerMask.NameToLayer("GameTrigger");

        trigger = GetComponent<Collider2D>();
        trigger.isTrigger = true;

        // Layer indices are looked up once here, so the enter and exit checks compare plain
        // integers.
        playerMoverLayer = LayerMask.NameToLayer("PlayerMover");
        playerMoverFlyingLayer = LayerMask.NameToLayer("PlayerMoverFlying");
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer == playerMoverLayer || other.gameObject.layer == playerMoverFlyingLayer)
        {
            Game.instance.audioManager.PlayAmbience(soundId);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.layer == playerMoverLayer || other.gameObject.layer == playerMoverFlyingLayer)
        {
            Game.instance.audioManager.StopAmbience();
        }
    }
}
