// The host: does what Unity does for a built player, and no more (see DESIGN.md).
// It sets the paths, builds the root object, runs frames and applies the commands read from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
	// scene name -> the root component types the code looks up in that scene after loading it
	public static readonly Dictionary<string, string[]> SceneTable = new Dictionary<string, string[]>
	{
		{ "AppLoadScene", new[] { "AppLoadScreen" } },
		{ "IntroLoadScene", new[] { "IntroSceneHandler" } },
		{ "InterstitialLoadScene", new[] { "InterstitialLoadScreen" } },
		{ "Match3", new[] { "Match3Player" } },
		{ "Zone_1", new[] { "World_Anchor" } },
		{ "Zone_2", new[] { "World_Anchor" } },
		{ "BlankScene", new string[0] },
	};

	public static string RepoRoot()
	{
		foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			for (string dir = start; dir != null; dir = Path.GetDirectoryName(dir))
				if (File.Exists(Path.Combine(dir, "Program.sln")))
					return dir;
		return Directory.GetCurrentDirectory();
	}

	public static Type FindType(string name)
	{
		return typeof(Quavinix.HugoApp).Assembly.GetTypes().FirstOrDefault(t => t.Name == name);
	}

	// A root: from the stand-in prefab Assets/<Type>.prefab where there is one, else a new object carrying the type.
	public static GameObject BuildRoot(string typeName)
	{
		string prefab = Path.Combine(Application.dataPath, typeName + ".prefab");
		if (File.Exists(prefab))
			return EngineHost.CreateSceneObjectFromPrefab(prefab);
		Type type = FindType(typeName);
		return type != null ? EngineHost.CreateSceneObject(typeName, type) : EngineHost.CreateSceneObject(typeName);
	}

	public static void Start(string persistentDataPath)
	{
		string repo = RepoRoot();
		EngineHost.Reset(Path.Combine(repo, "Assets"), persistentDataPath);
		foreach (KeyValuePair<string, string[]> scene in SceneTable)
		{
			string[] roots = scene.Value;
			SceneManager.SceneBuilders[scene.Key] = () => { foreach (string root in roots) BuildRoot(root); };
		}
		BuildRoot(Environment.GetEnvironmentVariable("HOST_APP") ?? "HugoApp");
		EngineHost.RunFrame();
	}

	static GameObject FindActive(string name)
	{
		return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
			.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
	}

	// A press, as the EventSystem would: it goes to the nearest pointer-click handler from the object up (a Button, a
	// Toggle or the game's own handler); of several active objects of that name, the first whose control takes presses.
	public static void Click(string name)
	{
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
			.Where(g => g.name == name && g.activeInHierarchy))
		{
			UnityEngine.EventSystems.IPointerClickHandler handler = null;
			for (Transform t = go.transform; t != null && handler == null; t = t.parent)
				handler = t.GetComponents<Component>().OfType<UnityEngine.EventSystems.IPointerClickHandler>().FirstOrDefault();
			UnityEngine.UI.Selectable control = handler as UnityEngine.UI.Selectable;
			if (handler == null || (control != null && !(control.enabled && control.IsInteractable())))
				continue;
			handler.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
			return;
		}
		Console.WriteLine("no active object " + name + " that takes a press");
	}

	// the player types into the input field on the active object of that name (its whole text)
	public static void Type(string name, string text)
	{
		GameObject go = FindActive(name);
		if (go == null) { Console.WriteLine("no active object " + name); return; }
		TMPro.TMP_InputField tmp = go.GetComponent<TMPro.TMP_InputField>();
		UnityEngine.UI.InputField field = go.GetComponent<UnityEngine.UI.InputField>();
		if (tmp != null) tmp.text = text;
		else if (field != null) field.text = text;
		else Console.WriteLine(name + " has no input field");
	}

	public static void Drag(string from, string to)
	{
		GameObject a = FindActive(from), b = FindActive(to);
		if (a == null || b == null) { Console.WriteLine("no active object " + (a == null ? from : to)); return; }
		Camera cam = Camera.main;
		Vector3 p0 = cam != null ? cam.WorldToScreenPoint(a.transform.position) : a.transform.position;
		Vector3 p1 = cam != null ? cam.WorldToScreenPoint(b.transform.position) : b.transform.position;
		Input.SetMouse(p0, true);
		EngineHost.RunFrames(2);
		for (int i = 1; i <= 4; i++)
		{
			Input.SetMouse(Vector3.Lerp(p0, p1, i / 4f), true);
			EngineHost.RunFrame();
		}
		Input.SetMouse(p1, false);
		EngineHost.RunFrame();
	}

	public static string Screen()
	{
		List<string> lines = new List<string>();
		foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>())
		{
			string text = null;
			if (c is TMPro.TMP_Text tmp) text = tmp.text;
			else if (c is UnityEngine.UI.Text t) text = t.text;
			if (text != null && c.gameObject.activeInHierarchy)
				lines.Add(c.gameObject.name + ": " + text);
			else if (c is SpriteRenderer && c.gameObject.activeInHierarchy)
				lines.Add(c.transform.parent?.name + ": " + c.gameObject.name);
		}
		return string.Join(Environment.NewLine, lines);
	}

	public static void Main(string[] args)
	{
		string persistent = Environment.GetEnvironmentVariable("HOST_PERSISTENT_PATH")
			?? Path.Combine(RepoRoot(), ".player");
		Directory.CreateDirectory(persistent);
		Start(persistent);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			// words split on spaces; a name with spaces goes in double quotes ("GemSpot [2,3]")
			string[] words = System.Text.RegularExpressions.Regex.Matches(line, "\"([^\"]*)\"|(\\S+)")
				.Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
			if (words.Length == 0) continue;
			try
			{
				switch (words[0])
				{
					case "wait": EngineHost.RunFrames(words.Length > 1 ? int.Parse(words[1]) : 1); break;
					case "click": Click(words[1]); EngineHost.RunFrame(); break;
					case "drag": Drag(words[1], words[2]); break;
					case "type": Type(words[1], string.Join(" ", words.Skip(2))); EngineHost.RunFrame(); break;
					case "screen": Console.WriteLine(Screen()); break;
					case "quit": EngineHost.Quit(); return;
					default: Console.WriteLine("unknown command: " + words[0]); break;
				}
			}
			catch (Exception e) { Debug.LogException(e); }     // as Unity would: logged, and the player goes on
		}
		EngineHost.Quit();
	}
}
