using System.Xml.Serialization;

/// <summary>
/// A goal in the world: reach a trigger (GOTO, EVENT), clear a spawner (SPAWNER) or complete the
/// cave behind a cave trigger (CAVE).
/// </summary>
public class ObjectiveBlock : QuestBlock {
	[XmlAttribute("type")]
	public ObjectiveType type;
	[XmlAttribute("spawnerId")]
	public string spawnerId;
	[XmlAttribute("triggerId")]
	public string triggerId;
}
