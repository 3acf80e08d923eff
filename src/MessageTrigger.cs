/*
 * Loads a message table, shared by all instances, on the first Awake. In Start it looks up this
 * trigger's entry by messageTriggerId and stores it in data.
 */
using System.Collections.Generic;
using UnityEngine;

public class MessageTrigger : GameTrigger
{
    public MetaType metaType;

    public string messageTriggerId;
    public StaticMessageData data;

    public static Dictionary<string, StaticMessageData> database;

    protected override void Awake()
    {
        base.Awake();

        if (database == null)
        {
            database = XMLUtils.LoadDatabase<StaticMessageData>("Database/Messages");
        }
    }

    protected virtual void Start()
    {
        // A missing id logs an error and leaves data at its default.
        if (!database.TryGetValue(messageTriggerId, out data))
        {
            Debug.LogErrorFormat("MessageTrigger - no data found for messageTriggerId {0}", messageTriggerId);
        }
    }
}
