using System.Xml.Serialization;

/// <summary>
/// A message shown when a MessageTrigger is inspected, read from Resources/Database/Messages by
/// id (MessageTrigger.messageTriggerId).
/// </summary>
public class StaticMessageData
{
	[XmlAttribute] public string id;
	[XmlElement("line")] public string[] lines;
}
