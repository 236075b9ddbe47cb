// The start: the host's part of what the Unity player does. It builds the scene named on the
// command line, steps frames, and reads a player's commands from standard input, one a line.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Scenes.Start(args.Length > 0 ? args[0] : "hangar");
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] w = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
				if (w.Length == 0 || w[0].StartsWith("#")) continue;
				Console.WriteLine("> " + line.Trim());
				try { if (!Command(w)) Console.WriteLine("unknown command: " + line); }
				catch (ArgumentException e) { Console.WriteLine(e.Message); }
			}
			return 0;
		}

		public static bool Command(string[] w)
		{
			switch (w[0])
			{
				case "wait": Wait(float.Parse(w[1], CultureInfo.InvariantCulture)); return true;
				case "click": Find(w[1]).GetComponent<Button>().onClick.Invoke(); break;
				case "key": Input.Press(w[1]); break;
				case "axis": Input.SetAxis(w[1], float.Parse(w[2], CultureInfo.InvariantCulture)); break;
				case "type": Find(w[1]).GetComponent<InputField>().text = w.Length > 2 ? w[2] : ""; break;
				case "pause": EngineHost.Broadcast("OnApplicationPause", true); paused = true; return true;
				case "resume": paused = false; EngineHost.Broadcast("OnApplicationPause", false); break;
				case "screen": Console.Write(ScreenText()); return true;
				default: return false;
			}
			EngineHost.Step();
			return true;
		}

		// A paused application runs no frames; only the clock goes on.
		static bool paused;

		static void Wait(float seconds)
		{
			if (paused) EngineHost.Sleep(seconds); else EngineHost.Run(seconds);
		}

		static GameObject Find(string name)
		{
			GameObject go = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
			if (go == null) throw new ArgumentException("no active object named " + name);
			return go;
		}

		// The renderer's part: the texts of the active UI, in hierarchy order.
		public static string ScreenText()
		{
			var s = new System.Text.StringBuilder();
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
				foreach (Text text in t.GetComponentsInChildren<Text>())
					if (!string.IsNullOrEmpty(text.text)) s.AppendLine(text.name + ": " + text.text);
			return s.ToString();
		}
	}
}
