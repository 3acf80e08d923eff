// Database files read by LoadDatabase<T>("Database/Name") are Resources/Database/Name.xml in this shape:
//   <Database>
//     <Quest id="MainQuest_001"> ... </Quest>   one element per entry, named after the class T
//     ...                                        (or after its [XmlType] name)
//   </Database>
// Each entry is an XmlSerializer-readable T; entries are keyed by T's public string field `id`
// (an [XmlAttribute] works); a duplicate id throws.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public static class XMLUtils {
	public static Dictionary<string, T> LoadDatabase<T> (string path) {
		var serializer = new XmlSerializer(typeof(List<T>), new XmlRootAttribute("Database"));
		List<T> entries;
		using (var reader = new StringReader(Resources.Load<TextAsset>(path).text)) {
			entries = (List<T>)serializer.Deserialize(reader);
		}

		var database = new Dictionary<string, T>();
		foreach (T entry in entries) {
			database.Add((string)typeof(T).GetField("id").GetValue(entry), entry);
		}
		return database;
	}

	public static T LoadFromText<T> (string xml) {
		var serializer = new XmlSerializer(typeof(T));
		using (var reader = new StringReader(xml)) {
			return (T)serializer.Deserialize(reader);
		}
	}
}
