// The start: the host's part of what the Unity player does. It builds the scene named on the
// command line, steps frames, and reads a player's commands from standard input, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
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
				string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (w.Length == 0 || w[0].StartsWith("#")) continue;
				Console.WriteLine("> " + line.Trim());
				try { if (!Command(w)) Console.WriteLine("unknown command: " + w[0] + "; the commands: " + string.Join(", ", usage.Values)); }
				catch (ArgumentException e) { Console.WriteLine(e.Message); }
			}
			return 0;
		}

		// The commands and their words; a word in brackets may be left out.
		static readonly Dictionary<string, string> usage = new Dictionary<string, string>
		{
			{ "wait", "wait SECONDS" }, { "click", "click OBJECT" }, { "press", "press OBJECT" }, { "drag", "drag DX DY" },
			{ "release", "release" }, { "touch", "touch FINGER X Y" }, { "move", "move FINGER X Y" }, { "lift", "lift FINGER" },
			{ "key", "key KEY_OR_BUTTON" }, { "axis", "axis NAME VALUE" }, { "type", "type OBJECT [TEXT]" },
			{ "pause", "pause" }, { "resume", "resume" }, { "screen", "screen" }
		};

		// Carries out a command, or says why it can't (an ArgumentException); false for no command.
		public static bool Command(string[] w)
		{
			string form;
			if (!usage.TryGetValue(w[0], out form)) return false;
			if (w.Length < form.Split(' ').Count(word => !word.StartsWith("["))) throw new ArgumentException("usage: " + form);
			switch (w[0])
			{
				case "wait": Wait(Number(w[1])); return true;
				case "click": Click(Find(w[1])); break;
				case "press": Press(Find(w[1])); break;
				case "drag": Held().Drag(new Vector2(Number(w[1]), Number(w[2]))); break;
				case "release": Held().Release(); break;
				case "touch": case "move": case "lift": Touch(w); break;
				case "key": Input.Press(w[1]); break;
				// An axis's name may have spaces ("Mouse X"): the value is the last word.
				case "axis": Input.SetAxis(string.Join(" ", w, 1, w.Length - 2), Number(w[w.Length - 1])); break;
				case "type": Field(Find(w[1])).text = string.Join(" ", w.Skip(2)); break;
				case "pause":
					if (paused) throw new ArgumentException("already paused");
					EngineHost.Broadcast("OnApplicationPause", true);
					paused = true;
					return true;
				case "resume":
					if (!paused) throw new ArgumentException("not paused");
					paused = false;
					EngineHost.Broadcast("OnApplicationPause", false);
					break;
				case "screen": Console.Write(ScreenText()); return true;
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

		static float Number(string word)
		{
			float v;
			if (!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) throw new ArgumentException("not a number: " + word);
			return v;
		}

		static GameObject Find(string name)
		{
			GameObject go = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
			if (go == null) throw new ArgumentException("no active object named " + name);
			return go;
		}

		static InputField Field(GameObject go)
		{
			InputField field = go.GetComponent<InputField>();
			if (field == null) throw new ArgumentException(go.name + " is not an input field");
			return field;
		}

		// The UI takes input only through an enabled EventSystem, as in Unity.
		static EventSystem Current()
		{
			if (EventSystem.current == null) throw new ArgumentException("no EventSystem is enabled: the UI takes no input now");
			return EventSystem.current;
		}

		static void Click(GameObject go)
		{
			Button button = go.GetComponent<Button>();
			if (button == null) throw new ArgumentException(go.name + " is not a button");
			if (!button.isActiveAndEnabled || !button.IsInteractable()) throw new ArgumentException(go.name + " is not interactable");
			Current().Click(go);
		}

		// The pointer: pressed on an object, dragged by an offset in pixels, released.
		static void Press(GameObject go)
		{
			if (EventSystem.held) throw new ArgumentException("the pointer is already pressed: release it first");
			if (go.GetComponentInParent<IPointerDownHandler>() == null) throw new ArgumentException(go.name + " takes no press");
			Current().Press(go);
		}

		static EventSystem Held()
		{
			if (!EventSystem.held) throw new ArgumentException("the pointer is not pressed");
			return Current();
		}

		// A finger on the screen, at a point in pixels from the bottom left: put down, moved, lifted.
		static void Touch(string[] w)
		{
			int finger;
			if (!int.TryParse(w[1], out finger) || finger < 0) throw new ArgumentException("not a finger (0, 1, ...): " + w[1]);
			Touch[] down = Input.touches.Where(t => t.fingerId == finger).ToArray();
			if (w[0] == "touch" ? down.Length > 0 : down.Length == 0) throw new ArgumentException("finger " + finger + (down.Length > 0 ? " is already down" : " is not down"));
			if (w[0] == "lift") Input.SetTouch(finger, down[0].position, TouchPhase.Ended);
			else Input.SetTouch(finger, new Vector2(Number(w[2]), Number(w[3])), w[0] == "touch" ? TouchPhase.Began : TouchPhase.Moved);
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
