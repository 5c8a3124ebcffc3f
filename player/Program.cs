// The host's part of Unity: registers a builder for each scene, loads the first scene (or the one named
// on the command line), runs frames and reads the player's commands from standard input.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	public static int Main(string[] args)
	{
		// the build's environment (Unity's comes with the build): COLORSWITCH_ENV=Development, else Production
		if (Enum.TryParse(Environment.GetEnvironmentVariable("COLORSWITCH_ENV"), out AppModel.Environment env)) AppModel.ActiveEnv = env;
		Scenes.RegisterAll();
		// The first argument, if given, names the scene to load instead of the home scene.
		Host.LoadNow(args.Length > 0 ? args[0] : AppModel.HomeScene);
		// One frame runs before the first command is read.
		Host.Frame();
		string line;
		// Reading stops at the end of input or at quit.
		while ((line = Console.ReadLine()) != null)
		{
			// Only FormatException, from a bad number or date, is reported and skipped; any other
			// exception ends the program.
			try { if (!Run(line.Trim())) break; }
			catch (FormatException e) { Console.WriteLine($"bad command: {line.Trim()} ({e.Message})"); }
		}
		return 0;
	}

	/// <summary>One command: tap [x y], wait S, click NAME (or OWNER/NAME, NAME#K), show, scene NAME, notify TEXT, date YYYY-MM-DD, quit. False on quit.</summary>
	public static bool Run(string line)
	{
		// Splits at most once: the command word and the rest of the line; a blank line does
		// nothing.
		var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0) return true;
		string arg = parts.Length > 1 ? parts[1].Trim() : "";
		switch (parts[0])
		{
			case "tap":
				var xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				// Without exactly two numbers the tap lands at the screen centre; on 1080×1920
				// that is (540, 960).
				Tap(xy.Length == 2 ? new Vector2(F(xy[0]), F(xy[1])) : new Vector2(Screen.width / 2f, Screen.height / 2f));
				break;
			case "wait":
				// With no argument it waits 1.
				Host.Run(arg.Length > 0 ? F(arg) : 1);
				break;
			case "click":
				Click(arg);
				break;
			case "show":
				Console.Write(Show());
				break;
			case "scene":
				Host.LoadNow(arg);
				Host.Frame();
				break;
			case "notify":
				OneSignal.OpenNotification(arg);
				Host.Frame();
				break;
			case "date":
				// The date must match yyyy-MM-dd exactly.
				SetDate(DateTime.ParseExact(arg, "yyyy-MM-dd", CultureInfo.InvariantCulture));
				break;
			case "quit":
				return false;
			default:
				Console.WriteLine($"unknown command: {parts[0]} (tap [x y], wait S, click NAME, show, scene NAME, notify TEXT, date YYYY-MM-DD, quit)");
				break;
		}
		return true;
	}

	/// <summary>Plays as on that day: sets ChallengeModel's own test shift of the day (TESTshiftDay) and picks that day's challenges.</summary>
	public static void SetDate(DateTime day)
	{
		// The field must exist as a private instance field, or GetField returns null and SetValue
		// throws.
		typeof(ChallengeModel).GetField("TESTshiftDay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.SetValue(ChallengeModel.Instance, (float)(day.Date - DateTime.UtcNow.Date).TotalDays);
		// Run after the shift is set, so the challenges are picked for the shifted day.
		ChallengeModel.Instance.updateChallenge();
	}

	/// <summary>
	/// Invariant culture, so "0.5" parses in any locale.
	/// </summary>
	static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	/// <summary>A touch at a screen point: down for a frame, then lifted.</summary>
	public static void Tap(Vector2 at)
	{
		Input.SetTouch(at);
		Host.Frame();
		Host.Frame();
		Input.SetTouch(null);
		// The release needs a frame of its own to be read.
		Host.Frame();
	}

	/// <summary>Presses the button on the active GameObject of that name (or OWNER/NAME: the one inside an object named OWNER; NAME#K: the K-th of them); then runs a frame.</summary>
	public static bool Click(string name)
	{
		// Everything before the last '/' is the owner: "A/B/C" gives owner "A/B" and name "C".
		string owner = name.Contains('/') ? name.Substring(0, name.LastIndexOf('/')) : null;
		string last = owner == null ? name : name.Substring(owner.Length + 1);
		int nth = 1, hash = last.LastIndexOf('#');
		// "#K" counts only after a non-empty name with a number, so "Play#2" gives Play and 2;
		// otherwise K is 1, and K of 0 or less picks the first.
		if (hash > 0 && int.TryParse(last.Substring(hash + 1), out nth)) last = last.Substring(0, hash); else nth = 1;
		// The owner may be any ancestor, matched by name; with no owner every button qualifies.
		bool Inside(Transform t) => owner == null || t != null && (t.name == owner || Inside(t.parent));
		var button = Host.Roots().SelectMany(r => r.GetComponentsInChildren<Button>())
			.Where(b => b.gameObject.name == last && Inside(b.transform.parent) && b.isActiveAndEnabled).Skip(nth - 1).FirstOrDefault();
		if (button == null)
		{
			Console.WriteLine($"no active button '{name}'");
			return false;
		}
		button.Press();
		Host.Frame();
		return true;
	}

	/// <summary>The active objects of the scene, indented by depth, with the text of each Text, the buttons marked, each sprite's colour and the sounds playing.</summary>
	public static string Show()
	{
		var sb = new System.Text.StringBuilder($"[scene {Host.ActiveScene}]\n");
		void Walk(Transform t, int depth)
		{
			// An inactive object hides its whole subtree.
			if (!t.gameObject.activeSelf) return;
			sb.Append(new string(' ', depth * 2)).Append(t.name);
			if (t.GetComponent<Button>() is Button b) sb.Append(b.interactable ? " [button]" : " [button, off]");
			if (t.GetComponent<Text>() is Text txt) sb.Append($" \"{txt.text}\"");
			if (t.GetComponent<Slider>() is Slider sl) sb.Append($" [{sl.value:0.##} of {sl.maxValue:0.##}]");
			if (t.GetComponent<AudioSource>() is AudioSource a && a.isPlaying) sb.Append($" [playing {a.clip.name}]");
			// Channels are rounded to two places: 0.5 shows as "0.5" and 1 as "1".
			if (t.GetComponent<SpriteRenderer>() is SpriteRenderer sr) sb.Append($" [colour {sr.color.r:0.##} {sr.color.g:0.##} {sr.color.b:0.##}]");
			sb.Append('\n');
			foreach (Transform c in t) Walk(c, depth + 1);
		}
		foreach (var r in Host.Roots()) Walk(r.transform, 0);
		return sb.ToString();
	}
}
