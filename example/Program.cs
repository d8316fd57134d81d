/*
 * A console host that drives the game. Start registers the scenes, builds the loader scene and
 * steps three frames. After that, Execute parses each command line and Run dispatches it. Commands
 * act by setting Input fields and stepping frames, by calling button and manager methods directly,
 * or by broadcasting application messages. Find is the name lookup they share, and Show prints an
 * object's subtree. Time advances only inside Frames, in steps of 1/60 s.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The console host: does Unity's part. It loads the first scene (the loader with Test), runs
/// frames, and turns typed commands, one a line, into the taps, swipes and messages a player or
/// a web page would send. Commands come from the arguments, else from standard input.
/// </summary>
public static class Program
{
	/// <summary>
	/// Each step is one sixtieth of a second, so "frames 60" advances Time.time by about one
	/// second.
	/// </summary>
	const float FrameTime = 1f / 60f;

	const string Usage = "commands: frames N | send OBJECT METHOD [ARG] | bringin PANEL | tap OBJECT [X] | swipe left|right|up|down | doubletap | tilt X | pointer X Y | icade STATE | rate yes|no|later | pause | resume | quit | show OBJECT";

	public static int Main(string[] args)
	{
		Start();
		// Each argument is one whole command, so a command of several words must be passed as one
		// quoted argument, such as "frames 10".
		IEnumerable<string> lines = args.Length > 0 ? args : ReadLines();
		// Stops at the first quit; the exit code is 0 either way.
		foreach (string line in lines)
			if (!Execute(line))
				break;
		return 0;
	}

	static IEnumerable<string> ReadLines()
	{
		string line;
		// Lazy: each line is read only when the loop asks for the next one, until end of input.
		while ((line = Console.ReadLine()) != null)
			yield return line;
	}

	/// <summary>Loads the loader scene and runs the frames that bring the gameplay scene in.</summary>
	public static void Start()
	{
		Scenes.Register();
		PlayerLoop.BuildScene(Scenes.BuildLoaderScene);
		Frames(3);
		Console.WriteLine("[host] ready");
	}

	static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			PlayerLoop.Step(FrameTime);
	}

	/// <summary>Runs one command; false after quit.</summary>
	public static bool Execute(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		// Blank lines, and lines starting with #, are skipped as comments.
		if (words.Length == 0 || words[0].StartsWith("#"))
			return true;
		try
		{
			return Run(words);
		}
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
		{
			// Bad numbers, unknown enum names and missing words (words[1] on a one-word command)
			// print the usage, and the host goes on.
			Console.WriteLine("[host] " + Usage);
			return true;
		}
		catch (Exception e)
		{
			// As in Unity, a script's exception is printed and the game goes on.
			Debug.LogException(e);
			return true;
		}
	}

	static bool Run(string[] words)
	{
		switch (words[0])
		{
		case "frames":
			int count = int.Parse(words[1], CultureInfo.InvariantCulture);
			Frames(count);
			Console.WriteLine("[host] frames " + count + ", time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s");
			break;
		case "send":
			GameObject target = Find(words[1]);
			if (target != null)
			{
				// Words from the fourth on are joined back with single spaces into one string
				// argument; without them SendMessage gets null.
				string argument = words.Length > 3 ? string.Join(" ", words, 3, words.Length - 3) : null;
				Console.WriteLine("[host] send " + words[1] + " " + words[2] + (argument != null ? " " + argument : string.Empty));
				target.SendMessage(words[2], argument);
			}
			break;
		case "bringin":
			Console.WriteLine("[host] bring in " + words[1]);
			UIPanelManager.instance.BringIn(words[1]);
			break;
		case "tap":
			// Tap runs no frame; without an X the ray starts at x 0.
			Tap(words[1], words.Length > 2 ? float.Parse(words[2], CultureInfo.InvariantCulture) : 0f);
			break;
		case "swipe":
			Swipe(words[1]);
			break;
		case "doubletap":
			Console.WriteLine("[host] double tap");
			for (int i = 0; i < 2; i++)
			{
				// Each tap is a press frame and a release frame at screen centre, so the double
				// tap takes four frames in all.
				Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
				Input.SetMouseButton(true);
				Frames(1);
				Input.SetMouseButton(false);
				Frames(1);
			}
			break;
		case "tilt":
			// Only x is set, y and z become 0, and no frame runs.
			Input.acceleration = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), 0f, 0f);
			Console.WriteLine("[host] tilt " + words[1]);
			break;
		case "pointer":
			Input.mousePosition = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0f);
			Console.WriteLine("[host] pointer " + words[1] + " " + words[2]);
			break;
		case "icade":
			// Case-insensitive; an unknown name throws ArgumentException, which prints the usage.
			F84iCadeManager.iCadeState state = (F84iCadeManager.iCadeState)Enum.Parse(typeof(F84iCadeManager.iCadeState), words[1], true);
			Console.WriteLine("[host] icade " + state);
			F84iCadeManager.RaiseButtonDown(state);
			break;
		case "rate":
			if (words[1] != "yes" && words[1] != "no" && words[1] != "later")
				throw new FormatException();
			Console.WriteLine("[host] rate " + words[1]);
			F84RateOurApp.Answer(words[1]);
			break;
		case "pause":
			Console.WriteLine("[host] pause");
			// Focus is lost before the pause, and resume undoes the two in reverse order.
			PlayerLoop.Broadcast("OnApplicationFocus", false);
			PlayerLoop.Broadcast("OnApplicationPause", true);
			break;
		case "resume":
			Console.WriteLine("[host] resume");
			PlayerLoop.Broadcast("OnApplicationPause", false);
			PlayerLoop.Broadcast("OnApplicationFocus", true);
			break;
		case "quit":
			Console.WriteLine("[host] quit");
			PlayerLoop.Broadcast("OnApplicationQuit", null);
			// Returns false so that Main stops reading commands.
			return false;
		case "show":
			// Names may have spaces ("Music Player", "Main Camera").
			Show(string.Join(" ", words, 1, words.Length - 1));
			break;
		default:
			Console.WriteLine("[host] " + Usage);
			break;
		}
		return true;
	}

	/// <summary>An object by name: an active one first, else an inactive one; never a prefab.</summary>
	public static GameObject Find(string name)
	{
		GameObject inactive = null;
		foreach (GameObject go in PlayerLoop.Objects)
		{
			if (go.name != name || PlayerLoop.IsPrefab(go))
				continue;
			// An active match returns at once. Otherwise the first inactive match is kept, so
			// among duplicate names the earliest one in PlayerLoop.Objects wins.
			if (go.active)
				return go;
			if (inactive == null)
				inactive = go;
		}
		// Only a total miss prints a message; callers then get null and do nothing.
		if (inactive == null)
			Console.WriteLine("[host] no object named " + name);
		return inactive;
	}

	static void Tap(string name, float x)
	{
		GameObject target = Find(name);
		if (target == null)
			return;
		// The button may be on the object itself or on one of its children.
		UIActionBtn button = target.GetComponent<UIActionBtn>() ?? target.GetComponentInChildren<UIActionBtn>();
		if (button == null)
		{
			Console.WriteLine("[host] " + name + " has no button");
			return;
		}
		Console.WriteLine("[host] tap " + name + " at x " + x.ToString(CultureInfo.InvariantCulture));
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		// The ray starts at (x, 0, 0) and points along +z; the button is set as the target and its
		// OnInput is called directly.
		ptr.ray = new Ray(new Vector3(x, 0f, 0f), Vector3.forward);
		ptr.targetObj = button;
		button.OnInput(ref ptr);
	}

	// A finger drag across a third of the screen over three frames.
	static void Swipe(string direction)
	{
		Vector3 delta;
		switch (direction)
		{
		// On a 640-pixel-wide screen, a left swipe moves the pointer 213.3 pixels left of centre.
		case "left": delta = new Vector3(-Screen.width / 3f, 0f, 0f); break;
		case "right": delta = new Vector3(Screen.width / 3f, 0f, 0f); break;
		case "up": delta = new Vector3(0f, Screen.height / 3f, 0f); break;
		case "down": delta = new Vector3(0f, -Screen.height / 3f, 0f); break;
		default: throw new FormatException();
		}
		Console.WriteLine("[host] swipe " + direction);
		Vector3 start = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
		Input.mousePosition = start;
		// Press at centre, move, release: one frame each, three frames in all.
		Input.SetMouseButton(true);
		Frames(1);
		Input.mousePosition = start + delta;
		Frames(1);
		Input.SetMouseButton(false);
		Frames(1);
	}

	// The screen and the speakers: the object and everything under it, with texts, colours,
	// sprite sizes, sounds and animation states.
	static void Show(string name)
	{
		GameObject target = Find(name);
		if (target == null)
			return;
		// This top line gives world position and rotation; ShowNode's lines give local values.
		Console.WriteLine("[show] " + name + " at " + target.transform.position + " rotation " + target.transform.eulerAngles);
		ShowNode(target.transform, name);
	}

	static void ShowNode(Transform t, string path)
	{
		// Each line shows the slash-joined path from the shown object, so a child appears as
		// Name/Child/Grandchild.
		string line = "[show]   " + path + (t.gameObject.active ? "" : " (inactive)") + " local " + t.localPosition + " scale " + t.localScale;
		SpriteText text = t.GetComponent<SpriteText>();
		if (text != null)
			line += " text \"" + text.Text + "\"";
		Renderer renderer = t.GetComponent<Renderer>();
		if (renderer != null)
			line += " colour " + renderer.material.color;
		Sprite sprite = t.GetComponent<Sprite>();
		if (sprite != null)
			line += " pixels " + sprite.PixelSize;
		// Every AudioSource on the object is listed, and one with no clip prints "-".
		foreach (AudioSource source in t.GetComponents<AudioSource>())
			line += " audio " + (source.clip != null ? source.clip.name : "-") + " volume " + source.volume.ToString("0.00", CultureInfo.InvariantCulture) + (source.isPlaying ? " playing" : "");
		Animation animation = t.GetComponent<Animation>();
		if (animation != null)
			foreach (AnimationState state in animation)
				line += " " + state.name + " speed " + state.speed.ToString("0.00", CultureInfo.InvariantCulture) + " at " + state.normalizedTime.ToString("0.00", CultureInfo.InvariantCulture);
		Console.WriteLine(line);
		foreach (Transform child in t)
			ShowNode(child, path + "/" + child.name);
	}
}
