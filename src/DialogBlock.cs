using System.Xml.Serialization;

/// <summary>
/// A conversation: each speaker's lines are shown as one message, speaker after speaker.
/// </summary>
public class DialogBlock : QuestBlock {
	public class Speaker {
		[XmlAttribute("name")]
		public string name;
		[XmlElement("line")]
		public LocalizedString[] lines;
	}

	[XmlElement("speaker")]
	public Speaker[] speakers;
}
