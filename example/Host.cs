using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// What the device and the player do to the running game: frames, pointer clicks, keys, engine
/// messages, and the events of the parts of the game that are not written (published on the game
/// stream). Paths name objects from a scene root ("Title/Menu/Content/Normal/NewGame"), inactive
/// ones too.
/// </summary>
public static class Host
{
	public const float Frame = 1f / 60;

	static GameObject hovered;
	static Game hoveredIn;

	public static void Step(float seconds)
	{
		for (int i = Math.Max(1, (int)Math.Round(seconds / Frame)); i > 0; i--) Engine.Step(Frame);
	}

	/// <summary>
	/// The roots of the loaded scenes, then the objects kept between scenes (Game).
	/// </summary>
	public static IEnumerable<GameObject> Roots()
	{
		for (int i = 0; i < SceneManager.sceneCount; i++)
			foreach (var go in SceneManager.GetSceneAt(i).GetRootGameObjects()) yield return go;
		if (Game.instance != null && Game.instance.gameObject.scene.handle < 0) yield return Game.instance.gameObject;
	}

	public static GameObject Find(string path)
	{
		var parts = path.Split(new[] { '/' }, 2);
		foreach (var root in Roots())
		{
			if (root.name != parts[0]) continue;
			// A segment "#n" is the n-th child (the entries of a list built at run time).
			var t = root.transform;
			foreach (var name in parts.Length == 1 ? new string[0] : parts[1].Split('/'))
				t = t == null ? null : name.StartsWith("#") ? t.Cast<Transform>().ElementAtOrDefault(int.Parse(name.Substring(1))) : t.Find(name);
			if (t != null) return t.gameObject;
		}
		return null;
	}

	static GameObject Require(string path)
	{
		var go = Find(path);
		if (go == null) throw new ArgumentException("no object at " + path);
		return go;
	}

	/// <summary>
	/// A left click as a mouse gives it: the pointer enters the object (leaving the one it was
	/// over), goes down for a frame, comes up and clicks. False if the object is inactive.
	/// </summary>
	public static bool Click(string path)
	{
		var go = Require(path);
		if (!go.activeInHierarchy) return false;
		var e = new PointerEventData(null) { button = PointerEventData.InputButton.Left };
		if (hoveredIn != Game.instance) hovered = null;
		if (hovered != go)
		{
			if (hovered != null) ExecuteEvents.Execute(hovered, e, ExecuteEvents.pointerExitHandler);
			ExecuteEvents.Execute(go, e, ExecuteEvents.pointerEnterHandler);
			hovered = go;
			hoveredIn = Game.instance;
		}
		Engine.SetMouseButton(0, true);
		ExecuteEvents.Execute(go, e, ExecuteEvents.pointerDownHandler);
		Engine.Step(Frame);
		Engine.SetMouseButton(0, false);
		ExecuteEvents.Execute(go, e, ExecuteEvents.pointerUpHandler);
		ExecuteEvents.Execute(go, e, ExecuteEvents.pointerClickHandler);
		Engine.Step(Frame);
		return true;
	}

	/// <summary>
	/// Presses the key for a frame and releases it.
	/// </summary>
	public static void Key(KeyCode key)
	{
		Engine.SetKey(key, true);
		Engine.Step(Frame);
		Engine.SetKey(key, false);
		Engine.Step(Frame);
	}

	/// <summary>
	/// Sends an engine message (an animation event, OnTriggerEnter2D...) to the object's scripts.
	/// </summary>
	public static void Send(string path, string message, object arg = null) => Require(path).SendMessage(message, arg);

	/// <summary>
	/// The player's body enters (or leaves) the trigger collider at path; as in the engine, both
	/// objects get the message, no receiver needed (the player's, with the other collider: a pickup).
	/// </summary>
	public static void Trigger(string path, bool exit = false)
	{
		string message = exit ? "OnTriggerExit2D" : "OnTriggerEnter2D";
		var other = Require(path);
		other.SendMessage(message, Game.instance.player.GetComponent<Collider2D>(), SendMessageOptions.DontRequireReceiver);
		Game.instance.player.SendMessage(message, other.GetComponent<Collider2D>(), SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Publishes an event of the game's own types: "QuestEvent QUEST_COMPLETE_ANIM_END",
	/// "TownAction START_QUEST questId=lost_kitten". A field of a component type takes the path of
	/// its object.
	/// </summary>
	public static object Publish(string line)
	{
		var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		var type = typeof(Game).Assembly.GetType(words[0]) ?? throw new ArgumentException("no event type " + words[0]);
		object e = Activator.CreateInstance(type);
		for (int i = 1; i < words.Length; i++)
		{
			var pair = words[i].Split('=', 2);
			var field = type.GetField(pair.Length == 1 ? "type" : pair[0]) ?? throw new ArgumentException("no field " + words[i]);
			field.SetValue(e, Parse(field.FieldType, pair[pair.Length - 1]));
		}
		typeof(GameStream).GetMethod("Publish").MakeGenericMethod(type).Invoke(Game.gameStream, new[] { e });
		return e;
	}

	static object Parse(Type type, string value)
	{
		if (type.IsEnum) return Enum.Parse(type, value, true);
		if (type.IsInterface || typeof(Component).IsAssignableFrom(type)) return Require(value).GetComponent(type);
		if (type == typeof(GameObject)) return Require(value);
		if (type == typeof(Vector3)) return new Vector3(float.Parse(value.Split(',')[0], CultureInfo.InvariantCulture), float.Parse(value.Split(',')[1], CultureInfo.InvariantCulture));
		if (type == typeof(Skill)) return Game.instance.skillManager.GetSkill(value);
		if (type == typeof(Equipment)) return Game.instance.equipmentManager.GetEquipment(int.Parse(value));
		return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Calls a method as a part of the game that is not written would (the panel system's SetData,
	/// Show...): "ItemRewardPanel.SetData 5", "GameObject.SetActive true"; a field or property
	/// reads its value: "RectTransform.sizeDelta". Arguments as Publish's fields (a skill by id,
	/// owned gear by id); left-out optional ones take their defaults.
	/// </summary>
	public static object Call(string path, string method, string[] args)
	{
		var names = method.Split('.', 2);
		var go = Require(path);
		object target = names[0] == "GameObject" ? go
			: go.GetComponent(typeof(Game).Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes())
				.FirstOrDefault(t => t.Name == names[0]) ?? throw new ArgumentException("no type " + names[0]));
		if (args.Length == 0 && target?.GetType().GetField(names[1]) is FieldInfo field) return field.GetValue(target);
		if (args.Length == 0 && target?.GetType().GetProperty(names[1]) is PropertyInfo property) return property.GetValue(target);
		var m = target?.GetType().GetMethods().FirstOrDefault(x => x.Name == names[1]
			&& x.GetParameters().Count(p => !p.IsOptional) <= args.Length && args.Length <= x.GetParameters().Length)
			?? throw new ArgumentException("no " + method + " at " + path);
		return m.Invoke(target, m.GetParameters().Select((p, i) => i < args.Length ? Parse(p.ParameterType, args[i]) : p.DefaultValue).ToArray());
	}

	/// <summary>
	/// An event as one line: its type and its set fields.
	/// </summary>
	public static string Describe(object e)
	{
		var sb = new StringBuilder(e.GetType().Name);
		foreach (var f in e.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			object v = f.GetValue(e);
			if (v == null || v.Equals(f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null) && f.Name != "type") continue;
			string text = v is UnityEngine.Object o ? o.name : v is IEnumerable list && !(v is string) ? string.Join(" | ", list.Cast<object>()) : v.ToString();
			sb.Append(f.Name == "type" ? " " + text : " " + f.Name + "=" + text);
		}
		return sb.ToString();
	}

	/// <summary>
	/// The object and its children, one a line; with states, the texts, colours and alphas of
	/// their UI parts.
	/// </summary>
	public static void Show(GameObject go, bool states, StringBuilder sb, int depth = 0)
	{
		sb.Append(' ', depth * 2).Append(go.name);
		if (!go.activeSelf) sb.Append(" (off)");
		if (states)
		{
			foreach (var c in go.GetComponents<Component>())
			{
				if (c is Behaviour b && !b.enabled) sb.Append(" [").Append(c.GetType().Name).Append(" disabled]");
				if (c is TMP_Text t) sb.Append(" \"").Append(t.text).Append("\" ").Append(Hex(t.color));
				else if (c is Text ut) sb.Append(" \"").Append(ut.text).Append("\" ").Append(Hex(ut.color));
				else if (c is Graphic g) sb.Append(" ").Append(c.GetType().Name).Append(" alpha=").Append(g.color.a.ToString("0.##", CultureInfo.InvariantCulture));
				if (c is SpriteRenderer sr) sb.Append(sr.enabled ? " SpriteRenderer " : " [SpriteRenderer disabled] ").Append(sr.sprite?.name).Append(" alpha=").Append(sr.color.a.ToString("0.##", CultureInfo.InvariantCulture));
				if (c is Image image && image.sprite != null) sb.Append(" sprite=").Append(image.sprite.name);
				if (c is CanvasGroup cg) sb.Append(" group alpha=").Append(cg.alpha.ToString("0.##", CultureInfo.InvariantCulture));
				if (c is Toggle toggle) sb.Append(toggle.isOn ? " [x]" : " [ ]");
				if (c is Selectable s && !s.interactable) sb.Append(" (not interactable)");
			}
		}
		sb.Append('\n');
		foreach (Transform child in go.transform) Show(child.gameObject, states, sb, depth + 1);
	}

	public static string Show(string path)
	{
		var sb = new StringBuilder();
		Show(Require(path), true, sb);
		return sb.ToString();
	}

	/// <summary>
	/// The texts on screen: active and enabled, in the loaded scenes and on the GUI.
	/// </summary>
	public static string ScreenTexts()
	{
		var texts = Roots().SelectMany(r => r.GetComponentsInChildren<TMP_Text>())
			.Where(t => t.enabled && t.text.Length > 0 && t.color.a > 0 && !Faded(t.transform));
		return string.Join(" | ", texts.Select(t => t.text + " " + Hex(t.color)));
	}

	static bool Faded(Transform t)
	{
		for (; t != null; t = t.parent)
			if (t.GetComponent<CanvasGroup>() is CanvasGroup g && g.alpha <= 0) return true;
		return false;
	}

	static string Hex(Color c)
		=> "#" + string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(x => ((int)Math.Round(Mathf.Clamp01(x) * 255)).ToString("X2")));
}
