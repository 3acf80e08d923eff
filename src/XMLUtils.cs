// Database files read by LoadDatabase<T>("Database/Name") are Resources/Database/Name.xml in this shape:
//   <Database>
//     <Quest id="MainQuest_001"> ... </Quest>   one element per entry, named after the class T
//     ...                                        (or after its [XmlType] name)
//   </Database>
// Each entry is an XmlSerializer-readable T; entries are keyed by T's public string field or property `id`
// (an [XmlAttribute("id")] works); a duplicate id throws.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using UnityEngine;

public static class XMLUtils {
	public const string DatabaseRoot = "Database";

	public static Dictionary<string, T> LoadDatabase<T> (string path) {
		TextAsset asset = Resources.Load<TextAsset>(path);
		if (asset == null) {
			throw new FileNotFoundException("No database in Resources at " + path);
		}
		var serializer = new XmlSerializer(typeof(List<T>), new XmlRootAttribute(DatabaseRoot));
		List<T> entries;
		using (var reader = new StringReader(asset.text)) {
			entries = (List<T>)serializer.Deserialize(reader);
		}

		var database = new Dictionary<string, T>();
		foreach (T entry in entries) {
			database.Add(GetId(entry), entry);
		}
		return database;
	}

	public static T LoadFromText<T> (string xml) {
		var serializer = new XmlSerializer(typeof(T));
		using (var reader = new StringReader(xml)) {
			return (T)serializer.Deserialize(reader);
		}
	}

	static string GetId (object entry) {
		Type type = entry.GetType();
		FieldInfo field = type.GetField("id", BindingFlags.Public | BindingFlags.Instance);
		if (field != null) {
			return (string)field.GetValue(entry);
		}
		PropertyInfo property = type.GetProperty("id", BindingFlags.Public | BindingFlags.Instance);
		if (property != null) {
			return (string)property.GetValue(entry);
		}
		throw new InvalidOperationException(type.Name + " has no public string id");
	}
}
