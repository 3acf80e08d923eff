using System.Xml.Serialization;

/// <summary>
/// A message of one or more lines shown to the player.
/// </summary>
public class MessageBlock : QuestBlock {
	[XmlElement("line")]
	public LocalizedString[] lines;
}
