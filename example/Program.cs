/*
 * Runs the game from a console. It boots the scenes and prints every event on the game stream
 * through Host.Describe, then reads one command per line, runs it in Run and calls Report after
 * it. A command that throws is printed with "? " and the loop goes on. Most commands step one
 * frame afterwards, so their effects are in place before Report compares the scene list.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Prime31.TouchKit;
using StandIn;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host: the engine's part. Boots the game, then reads typed commands (see README) and prints
/// what changes: the game stream's events, errors, the loaded scenes and the texts on screen.
/// </summary>
public static class Program
{
	/// <summary>
	/// The last scene line Report printed; null until the first Report, so the first call always
	/// prints.
	/// </summary>
	static string scenes;

	public static void Main()
	{
		// Errors go to standard output, so they appear in order among the echoed commands and the
		// events.
		Console.SetError(Console.Out);
		Engine.Reset();
		Scenes.RegisterAll();
		Scenes.Boot();
		// Subscribing with object receives every event type published on the stream; each is
		// printed indented under the command that caused it.
		Game.gameStream.EventsOfType<object>().Subscribe(e => Console.WriteLine("  " + Host.Describe(e)));
		Console.WriteLine("data folder: " + Engine.DataPath);
		// One second is 60 frames at Frame = 1/60, time for the boot scene to start before the
		// first report.
		Host.Step(1);
		Report();
		// Stops at end of input or when the game asks to quit.
		for (string line; !Engine.QuitRequested && (line = Console.ReadLine()) != null;)
		{
			var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// Blank lines and lines starting with # are comments in a command script.
			if (words.Length == 0 || words[0].StartsWith("#")) continue;
			if (words[0] == "quit") break;
			// Echoes only redirected input, so a transcript shows each command above its output;
			// typed input is already on screen.
			if (Console.IsInputRedirected) Console.WriteLine("> " + line.Trim());
			try
			{
				Run(words);
			}
			catch (Exception e)
			{
				// Reflection wraps an exception from an invoked method in
				// TargetInvocationException, so the inner message is the one that explains the
				// failure.
				Console.WriteLine("? " + (e.InnerException ?? e).Message);
			}
			Report();
		}
	}

	static void Run(string[] w)
	{
		var inv = CultureInfo.InvariantCulture;
		switch (w[0])
		{
			case "click":
				if (!Host.Click(w[1])) Console.WriteLine("? " + w[1] + " is not active");
				break;
			case "key":
				Host.Key(Enum.Parse<KeyCode>(w[1], true));
				break;
			case "mouse":
				Engine.mousePosition = new Vector3(float.Parse(w[1], inv), float.Parse(w[2], inv));
				// Optional fourth word: "down" presses button 0, any other word releases it.
				if (w.Length > 3) Engine.SetMouseButton(0, w[3] == "down");
				Host.Step(Host.Frame);
				break;
			case "wait":
				Host.Step(float.Parse(w[1], inv));
				break;
			case "publish":
				Host.Publish(string.Join(" ", w.Skip(1)));
				Host.Step(Host.Frame);
				break;
			case "send":
				Host.Send(w[1], w[2]);
				Host.Step(Host.Frame);
				break;
			case "trigger":
				Host.Trigger(w[1], w.Length > 2 && w[2] == "exit");
				Host.Step(Host.Frame);
				break;
			case "pause":
				// "pause" alone or followed by any word but "off" pauses; only "pause off"
				// resumes.
				Engine.ApplicationPause(w.Length < 2 || w[1] != "off");
				Host.Step(Host.Frame);
				break;
			case "call":
				var result = Host.Call(w[1], w[2], w.Skip(3).ToArray());
				if (result != null) Console.WriteLine("  = " + result);
				Host.Step(Host.Frame);
				break;
			case "swipe":
				TouchKit.Swipe(Enum.Parse<TKSwipeDirection>(w[1], true),
					w.Length > 3 ? new Vector2(float.Parse(w[2], inv), float.Parse(w[3], inv)) : new Vector2(Screen.width / 2f, 50));
				Host.Step(Host.Frame);
				break;
			case "rage":
				// Combat's part: the skill's rage becomes the value, and combat tells the orbs.
				Game.instance.skillManager.GetSkill(w[1]).rage = int.Parse(w[2], inv);
				Host.Publish("SkillEvent RAGE_GENERATED skill=" + w[1]);
				Host.Step(Host.Frame);
				break;
			case "show":
				// With a path, prints that object's tree with states; without one, the texts now
				// on screen.
				Console.Write(w.Length > 1 ? Host.Show(w[1]) : "screen: " + Host.ScreenTexts() + "\n");
				break;
			case "tree":
				var sb = new StringBuilder();
				// Prints every root and its children, without states.
				foreach (var root in Host.Roots()) Host.Show(root, false, sb);
				Console.Write(sb);
				break;
			default:
				Console.WriteLine("? commands: click key mouse wait publish send trigger pause call swipe rage show tree quit");
				break;
		}
	}

	// Prints the loaded scenes (* active; empty ones left out) and the texts on screen when they change.
	static void Report()
	{
		// Scenes with no roots are left out unless active, so the active scene always appears,
		// marked with *.
		var active = SceneManager.GetActiveScene();
		string now = string.Join(" ", Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt)
			.Where(s => s.rootCount > 0 || s == active).Select(s => s == active ? s.name + "*" : s.name));
		// The screen texts are printed only when the scene line changes.
		if (now == scenes) return;
		scenes = now;
		Console.WriteLine("scenes: " + now);
		Console.WriteLine("screen: " + Host.ScreenTexts());
	}
}
