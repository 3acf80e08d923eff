/*
 * Moves itself to the ObjectiveTrigger layer and publishes quest events carrying its triggerId
 * when entered and exited.
 */
using UnityEngine;

public class ObjectiveTrigger : GameTrigger
{
    protected override void Awake()
    {
        base.Awake();

        // Set after base.Awake, so it replaces any layer assigned there.
        gameObject.layer = LayerMask.NameToLayer("ObjectiveTrigger");
    }

    public override void OnEnter()
    {
        Game.gameStream.Publish(new QuestEvent
            {type = QuestEvent.EventType.OBJECTIVE_TRIGGER_ENTER, triggerId = triggerId});
    }

    public override void OnExit()
    {
        Game.gameStream.Publish(new QuestEvent
            {type = QuestEvent.EventType.OBJECTIVE_TRIGGER_EXIT, triggerId = triggerId});
    }
}
