// The example host: sets the data folders, builds the scene, runs frames in real time and reads
// typed lines: click NAME-OR-PATH, type NAME-OR-PATH TEXT, key KEYCODE, show, quit.
// Usage: Example [persistentDataPath]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	public static void Main(string[] args)
	{
		// With no argument the data folder is GameClient under the user's local application data
		// folder; whichever path is used is made absolute before Scene.Build stores it as the
		// persistent data path.
		string dataPath = args.Length > 0 ? args[0]
			: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameClient");
		Engine.logWriter = Console.Out;
		Scene.Build(Path.Combine(ProjectRoot(), "Assets", "StreamingAssets"), Path.GetFullPath(dataPath));

		ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		// Console input is read on a background thread so the blocking ReadLine never stalls
		// frames; the queue hands each line over, and commands run only on the main loop between
		// frames.
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				lines.Enqueue(line);
			}
			// When input ends, ReadLine gives null and a quit command is queued, so piped input
			// that runs out also ends the frame loop.
			lines.Enqueue("quit");
		}) { IsBackground = true }.Start();

		while (!Engine.quit)
		{
			Engine.Frame();
			string line;
			// Every line queued since the last frame runs before the sleep, so a burst of commands
			// lands between the same two frames.
			while (lines.TryDequeue(out line))
			{
				Command(line.Trim());
			}
			// About 16 ms between frames, roughly 60 a second, plus whatever time the frame and
			// the commands took.
			Thread.Sleep(16);
		}
		Engine.Shutdown();
	}

	static string ProjectRoot()
	{
		// Walks up from the executable's folder to the first ancestor that holds
		// Assets/StreamingAssets; if no ancestor does, the current directory is used instead.
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "StreamingAssets")))
			{
				return dir.FullName;
			}
		}
		return Directory.GetCurrentDirectory();
	}

	static void Command(string line)
	{
		// At most three words: the command, the target, and the rest of the line kept whole, so
		// "type Name hello world" sets the text "hello world"; repeated spaces make no empty
		// words, and an empty line makes none at all.
		string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return;
		}
		// The second word is looked up whenever present, even for key, where it names a key code;
		// a null result is handled by each branch that needs a target.
		GameObject target = words.Length > 1 ? GameObject.Find(words[1]) : null;
		switch (words[0])
		{
			case "click":
				Click(target, line);
				break;
			case "type":
				// A missing target or one without an InputField only prints a message; otherwise
				// the third word replaces the whole text, and a missing third word clears it.
				InputField field = target == null ? null : target.GetComponent<InputField>();
				if (field == null)
				{
					Console.WriteLine("> no active input field: " + line);
					break;
				}
				field.text = words.Length > 2 ? words[2] : string.Empty;
				break;
			case "key":
				KeyCode key;
				// The key name is parsed against KeyCode ignoring case, so how the name is
				// capitalised does not matter.
				if (words.Length > 1 && Enum.TryParse(words[1], true, out key))
				{
					Engine.PressKey(key);
				}
				else
				{
					Console.WriteLine("> unknown key: " + line);
				}
				break;
			case "show":
				Show();
				break;
			case "quit":
				Engine.quit = true;
				break;
			default:
				Console.WriteLine("> commands: click NAME-OR-PATH, type NAME-OR-PATH TEXT, key KEYCODE, show, quit");
				break;
		}
	}

	static void Click(GameObject target, string line)
	{
		// A Button wins over a Toggle on the same object: a click runs the button's onClick
		// listeners, while a toggle only has isOn flipped.
		Button button = target == null ? null : target.GetComponent<Button>();
		Toggle toggle = target == null ? null : target.GetComponent<Toggle>();
		if (button != null)
		{
			button.onClick.Invoke();
		}
		else if (toggle != null)
		{
			toggle.isOn = !toggle.isOn;
		}
		else
		{
			Console.WriteLine("> no active button or toggle: " + line);
		}
	}

	//the active objects on screen that a player reads or presses, with their texts
	static void Show()
	{
		// Only objects active in the hierarchy whose world position lies inside the screen
		// rectangle around the origin are listed; see OnScreen.
		foreach (GameObject obj in Engine.Objects.Where(o => o.activeInHierarchy && OnScreen(o.transform)))
		{
			Text text = obj.GetComponent<Text>();
			InputField field = obj.GetComponent<InputField>();
			Toggle toggle = obj.GetComponent<Toggle>();
			if (text != null || field != null || toggle != null || obj.GetComponent<Button>() != null)
			{
				// The first match decides the value: Text shows its string, an InputField its
				// content in brackets, a Toggle (on) or (off), otherwise (button); an object with
				// both Text and Button prints its text.
				string value = text != null ? text.text : field != null ? "[" + field.text + "]" : toggle != null ? (toggle.isOn ? "(on)" : "(off)") : "(button)";
				Console.WriteLine("> " + Engine.PathOf(obj) + ": " + value);
			}
		}
	}

	static bool OnScreen(Transform transform)
	{
		Vector3 position = transform.position;
		// The screen is treated as centred on (0,0): if Screen.width is 1280, an object at x = 700
		// is off screen because 700 > 640.
		return Math.Abs(position.x) <= Screen.width / 2 && Math.Abs(position.y) <= Screen.height / 2;
	}
}
