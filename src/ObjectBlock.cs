using System.Xml.Serialization;

/// <summary>
/// Shows or hides quest objects by id. QuestManager completes the block once every object has
/// finished showing or hiding, or at once when nowait is set.
/// </summary>
public class ObjectBlock : QuestBlock {
	public enum ActionType {
		Show,
		Hide
	}

	[XmlAttribute("type")]
	public ActionType type;
	[XmlAttribute("nowait")]
	public bool nowait;
	[XmlElement("id")]
	public string[] gameObjectIds;
}
