/*
 * Drives the game from text commands. Main builds the scene and runs one frame. It then reads
 * lines from a file or standard input and passes each to Run, which turns it into simulated mouse,
 * key, scroll or typing input followed by Engine frames, or prints the UI or scene tree. Clicks go
 * through Pixel and Under, so a control is pressed only if the UI raycast at its collider's centre
 * would reach that control first. Text and Clean reduce controls and labels to the one-line names
 * that click matching and the ui listing both use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

// The player's side: typed commands (README "Start") turned into frames, input and clicks, and what the screen shows.
public static class Player
{
	public static void Main(string[] args)
	{
		// Invariant culture, so that float.Parse in commands and number formats in output use '.'
		// whatever the machine's locale.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		GameScene.Build();
		Frames(1);
		TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
		// Commands are echoed when they don't come from a person typing, so a transcript shows
		// each command before its output.
		bool echo = args.Length > 0 || Console.IsInputRedirected;
		// Stops at the end of input, at a line reading quit, or once the game asked to quit.
		for (string line; !Engine.QuitRequested && (line = input.ReadLine()) != null && line.Trim() != "quit";)
		{
			if (line.Trim() == "")
				continue;
			if (echo)
				Console.WriteLine("> " + line.Trim());
			Console.Write(Run(line));
		}
		Application.Quit();	// the player's end, whatever ended the input: the Unity player writes PlayerPrefs as it quits
	}

	// Runs one command and returns what it printed.
	public static string Run(string command)
	{
		StringWriter o = new StringWriter();
		// Splits off the command word: "click Build House" gives w[0] "click" and arg "Build
		// House".
		string[] w = command.Trim().Split(new[] { ' ' }, 2);
		string arg = w.Length > 1 ? w[1].Trim() : "";
		try
		{
			switch (w[0])
			{
				case "frames":
					Frames(arg == "" ? 1 : int.Parse(arg));
					break;
				case "click":
					// Candidates are active objects under the scene roots that carry a button,
					// toggle, input or collider, and whose shown text or object name equals arg.
					List<GameObject> found = Engine.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<Transform>()).Select(t => t.gameObject)
						.Where(g => (g.GetComponent<UIButton>() || g.GetComponent<UIToggle>() || g.GetComponent<UIInput>() || g.GetComponent<Collider>())
							&& (Text(g) == arg || g.name == arg)).ToList();
					// Only a candidate that the raycast at its own pixel hits can be clicked; the
					// first such one wins.
					GameObject target = found.FirstOrDefault(g => Under(g) == g);
					if (found.Count == 0)
						o.WriteLine("no such button: " + arg);
					else if (!target)
					{
						// Matches exist but none is reachable, so this reports where the first
						// sits and what covers it, showing why the click was refused.
						Vector3 at = Pixel(found[0]);
						GameObject under = Under(found[0]);
						o.WriteLine(string.Format("{0} @{1:0},{2:0} is {3}", arg, at.x, at.y, under ? "under " + under.name : "off-screen"));
					}
					else
					{
						// Presses for one frame, then gives the release two frames for its effects
						// to show before output.
						Engine.SetMousePosition(Pixel(target));
						Engine.SetMouseButton(0, true);
						Frames(1);
						Engine.SetMouseButton(0, false);
						Frames(2);
					}
					break;
				case "key":
					// Key names match KeyCode case-insensitively, so "key space" works; an unknown
					// name throws and ends as an error line.
					KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), arg, true);
					Engine.SetKey(key, true);
					Frames(1);
					Engine.SetKey(key, false);
					Frames(1);
					break;
				case "mouse":
					// Takes screen pixels as "x y"; a missing coordinate throws and ends as an
					// error line.
					string[] xy = arg.Split(' ');
					Engine.SetMousePosition(new Vector3(float.Parse(xy[0]), float.Parse(xy[1]), 0));
					Frames(1);
					break;
				case "press":
				case "release":
					Engine.SetMouseButton(int.Parse(arg), w[0] == "press");
					Frames(1);
					break;
				case "scroll":
					Engine.SetScroll(float.Parse(arg));
					Frames(1);
					break;
				case "type":
					// Sets the focused field's text and submits it, as typing and pressing return
					// would; without focus nothing is sent.
					if (!UIInput.selection)
						o.WriteLine("no input has focus");
					else
					{
						UIInput.selection.value = arg;
						UIInput.selection.Submit();
						Frames(1);
					}
					break;
				case "ui":
					// The listing starts at the UI camera, so only the NGUI hierarchy is shown;
					// the set collects labels already printed as a control's text.
					PrintUI(UICamera.mainCamera.transform, "", new HashSet<UILabel>(), o);
					if (UITooltip.text != null)
						o.WriteLine("tooltip: " + Clean(UITooltip.text));
					break;
				case "scene":
					PrintScene(Engine.GetRootGameObjects().ConvertAll(g => g.transform), "", o);
					break;
				default:
					o.WriteLine("unknown command: " + command.Trim());
					break;
			}
		}
		catch (Exception e)
		{
			// Any failure, such as a bad number or key name, becomes one error line and the loop
			// in Main keeps running.
			o.WriteLine("error: " + e.Message);
		}
		return o.ToString();
	}

	static void Frames(int n)
	{
		// Stops early once the game asked to quit, so later commands run no frames.
		for (int i = 0; i < n && !Engine.QuitRequested; i++)
			Engine.Frame();
	}

	// The screen pixel where the player points at g: its collider's centre, seen by the UI camera or the world's.
	static Vector3 Pixel(GameObject g)
	{
		Collider c = g.GetComponent<Collider>();
		// Only box and sphere colliders have their centre used; any other collider, or none,
		// points at the object's origin.
		Vector3 centre = c is BoxCollider ? ((BoxCollider)c).center : c is SphereCollider ? ((SphereCollider)c).center : Vector3.zero;
		// GetComponentInParent includes g itself, so this is the camera of the nearest UICamera at
		// or above g, else Camera.main.
		UICamera ui = g.GetComponentInParent<UICamera>();
		return (ui ? ui.GetComponent<Camera>() : Camera.main).WorldToScreenPoint(g.transform.TransformPoint(centre));
	}

	// The object the mouse would meet at g's pixel, or null when that pixel is off-screen.
	static GameObject Under(GameObject g)
	{
		Vector3 at = Pixel(g);
		// A negative z means the point is behind the camera.
		if (at.x < 0 || at.y < 0 || at.x >= Screen.width || at.y >= Screen.height || at.z < 0)
			return null;
		// When NGUI's raycast hits nothing, the answer is its fallThrough object, which may be
		// null.
		return UICamera.Raycast(at) ? UICamera.lastHit.collider.gameObject : UICamera.fallThrough;
	}

	// What a control shows: its label's text, else its icon.
	static string Text(GameObject g)
	{
		UILabel label = g.GetComponentInChildren<UILabel>();
		// The last sprite with a name is taken, so an icon listed after a background sprite wins.
		UISprite icon = g.GetComponentsInChildren<UISprite>().LastOrDefault(s => !string.IsNullOrEmpty(s.spriteName));
		return label ? Clean(label.text) : icon ? icon.spriteName : "";
	}

	// Without NGUI's colour codes, on one line.
	static string Clean(string text)
	{
		// "[ff0000]Low[-] food\nstore" becomes "Low food / store".
		return Regex.Replace(text ?? "", @"\[([0-9a-fA-F]{6}|-)\]", "").Replace("\n", " / ");
	}

	static void PrintUI(Transform t, string indent, HashSet<UILabel> shown, TextWriter o)
	{
		GameObject g = t.gameObject;
		// An inactive object hides its whole subtree.
		if (!g.activeSelf)
			return;
		UIButton button = g.GetComponent<UIButton>();
		UIToggle toggle = g.GetComponent<UIToggle>();
		UIInput input = g.GetComponent<UIInput>();
		UIProgressBar bar = g.GetComponent<UIProgressBar>();
		UILabel label = g.GetComponent<UILabel>();
		// The first component found decides the kind, in the order button, toggle, input, progress
		// bar, then any widget with a collider.
		string kind = button ? button.isEnabled ? "button" : "button off" : toggle ? toggle.value ? "toggle on" : "toggle off"
			: input ? input == UIInput.selection ? "input focused" : "input" : bar ? string.Format("bar {0:0.00}", bar.value)
			: g.GetComponent<Collider>() && g.GetComponent<UIWidget>() ? "clickable" : null;
		string line = null;
		if (kind != null)
		{
			Vector3 s = Pixel(g);
			line = string.Format("{0} @{1:0},{2:0}", ("[" + kind + "] " + (bar ? "" : Text(g))).TrimEnd(), s.x, s.y);
			// Marks the control's label as printed, so it isn't listed again as plain text beneath
			// the control.
			shown.Add(g.GetComponentInChildren<UILabel>());
		}
		else if (label && !shown.Contains(label) && label.text != "")
			line = Clean(label.text);
		if (line != null)
		{
			o.WriteLine(indent + line);
			// Only printed lines deepen the indent, so unlisted containers add no level.
			indent += "  ";
		}
		for (int i = 0; i < t.childCount; i++)
			PrintUI(t.GetChild(i), indent, shown, o);
	}

	// Siblings alike (same name and components, no children) are printed once with their count.
	static void PrintScene(List<Transform> children, string indent, TextWriter o)
	{
		// Inactive siblings and their subtrees are left out.
		List<Transform> active = children.FindAll(c => c.gameObject.activeSelf);
		for (int i = 0, n; i < active.Count; i += n)
		{
			Transform t = active[i];
			// Counts the run of following siblings equal to t; only childless ones group, so no
			// subtree is hidden in a count. Two childless "Tree [MeshRenderer]" in a row print
			// once with " x2".
			for (n = 1; i + n < active.Count && t.childCount == 0 && active[i + n].childCount == 0 && Line(active[i + n]) == Line(t); n++) { }
			// A single object prints its local position, a group prints its count.
			o.WriteLine(indent + Line(t) + (n > 1 ? " x" + n : string.Format(" ({0:0.##}, {1:0.##}, {2:0.##})", t.localPosition.x, t.localPosition.y, t.localPosition.z)));
			List<Transform> sub = new List<Transform>();
			for (int c = 0; c < t.childCount; c++)
				sub.Add(t.GetChild(c));
			PrintScene(sub, indent + "  ", o);
		}
	}

	static string Line(Transform t)
	{
		// Only components on t's own object, inactive ones included, without the Transform every
		// object has.
		return t.name + " [" + string.Join(", ", t.GetComponentsInChildren<Component>(true).Where(c => c.gameObject == t.gameObject && !(c is Transform)).Select(c => c.GetType().Name)) + "]";
	}
}
