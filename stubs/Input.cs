// Stand-in for the input, screen, GUI and platform members of the Unity engine (UnityEngine), which
// does not run here: only the members that the game calls. The start sets the input from its
// script; the screen is printed by Engine.PrintScreen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
  public enum KeyCode {
    A, B, D, E, F, G, H, K, L, N, O, R, S, V, W, Z,
    Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7,
    Space, Escape, Period, Comma, LeftShift, RightShift,
    UpArrow, DownArrow, LeftArrow, RightArrow
  }

  public static class Input {
    static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
    static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
    static readonly bool[] mouseheld = new bool[3];
    static readonly bool[] mousedown = new bool[3];
    static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

    /// <summary>The named buttons of the project's input settings.</summary>
    public static readonly Dictionary<string, KeyCode> buttons = new Dictionary<string, KeyCode>();
    public static Vector3 mousePosition;
    /// <summary>Characters typed this frame; '\b' is a backspace.</summary>
    public static string inputString = "";

    public static bool GetKey(KeyCode key) { return held.Contains(key); }
    public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
    public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
    public static bool GetButton(string name) { return held.Contains(buttons[name]); }
    public static bool GetMouseButton(int button) { return mouseheld[button]; }
    public static bool GetMouseButtonDown(int button) { return mousedown[button]; }

    public static float GetAxis(string name) {
      float value;
      axes.TryGetValue(name, out value);
      return value;
    }

    /// <summary>Digits name the number keys, button names their key, else a KeyCode name.</summary>
    public static KeyCode KeyFromName(string name) {
      if (name.Length == 1 && char.IsDigit(name[0])) return (KeyCode)Enum.Parse(typeof(KeyCode), "Alpha" + name);
      if (buttons.ContainsKey(name)) return buttons[name];
      return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    public static void SetKey(KeyCode key, bool pressed) {
      if (!pressed) held.Remove(key);
      else if (held.Add(key)) down.Add(key);
    }

    public static void SetMouseButton(int button, bool pressed) {
      mousedown[button] = pressed && !mouseheld[button];
      mouseheld[button] = pressed;
    }

    /// <summary>An axis keeps its value for one frame.</summary>
    public static void SetAxis(string name, float value) { axes[name] = value; }

    internal static void EndFrame() {
      down.Clear();
      Array.Clear(mousedown, 0, mousedown.Length);
      axes.Clear();
      inputString = "";
    }

    internal static void Reset() {
      EndFrame();
      held.Clear();
      Array.Clear(mouseheld, 0, mouseheld.Length);
      mousePosition = Vector3.zero;
    }
  }

  public static class Screen {
    public static int width = 800;
    public static int height = 600;
    public static bool fullScreen;
    public static bool showCursor = true;
  }

  public static class Time {
    public static float time { get; internal set; }
    public static float deltaTime { get { return Engine.step; } }
    public static float fixedDeltaTime { get { return Engine.step; } }
  }

  public static class Application {
    public static bool isEditor { get; set; }

    /// <summary>The project holds no other scene: the name is printed and the loop stops.</summary>
    public static void LoadLevelAsync(string name) {
      Console.WriteLine("load scene: " + name);
      Engine.quit = true;
    }

    /// <summary>A call to the page that hosts the game.</summary>
    public static void ExternalCall(string functionName, params object[] args) {
      Console.WriteLine("page: {0}({1})", functionName, string.Join(", ", args));
    }
  }

  /// <summary>Kept in a small file: PLAYERPREFS_FILE, else PlayerPrefs.txt in the working folder.</summary>
  public static class PlayerPrefs {
    public static string path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "PlayerPrefs.txt";

    static Dictionary<string, string> Read() {
      if (!File.Exists(path)) return new Dictionary<string, string>();
      return File.ReadAllLines(path).Select(l => l.Split('\t')).ToDictionary(kv => kv[0], kv => kv[1]);
    }

    static void Write(Dictionary<string, string> prefs) {
      File.WriteAllLines(path, prefs.Select(kv => kv.Key + "\t" + kv.Value));
    }

    public static string GetString(string key, string defaultValue) {
      string value;
      return Read().TryGetValue(key, out value) ? value : defaultValue;
    }

    public static void SetString(string key, string value) {
      var prefs = Read();
      prefs[key] = value;
      Write(prefs);
    }

    public static void DeleteKey(string key) {
      var prefs = Read();
      if (prefs.Remove(key)) Write(prefs);
    }
  }

  public static class Resources {
    /// <summary>Finds Assets/Resources/path.bytes under the working folder; null when there is none.</summary>
    public static object Load(string path) {
      string file = "Assets/Resources/" + path + ".bytes";
      if (!File.Exists(file)) return null;
      return new TextAsset { bytes = File.ReadAllBytes(file) };
    }
  }

  public static class Debug {
    public static void Log(object message) { Console.WriteLine(message); }
    public static void LogError(object message) { Console.WriteLine("error: " + message); }
  }

  public class GUIStyleState {
    public Color textColor;
  }

  public class GUIStyle {
    public GUIStyleState normal = new GUIStyleState();
  }

  /// <summary>Immediate-mode controls: each call handles this frame's click or typing and is listed
  /// on the printed screen.</summary>
  public static class GUI {
    internal static readonly List<string> shown = new List<string>();
    internal static Rect? focused;

    /// <summary>GUI rectangles count y from the top of the screen.</summary>
    static bool Clicked(Rect r) {
      return Input.GetMouseButtonDown(0) && r.Contains(Pointer());
    }

    static Vector3 Pointer() {
      return new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0);
    }

    public static void Label(Rect position, string text, GUIStyle style) {
      shown.Add("label \"" + text + "\"");
    }

    /// <summary>A click inside gives it the focus, a click elsewhere takes it away.</summary>
    public static string TextField(Rect position, string text, int maxLength) {
      if (Input.GetMouseButtonDown(0)) {
        if (Clicked(position)) focused = position;
        else if (focused.Equals(position)) focused = null;
      }
      if (focused.Equals(position)) {
        foreach (char c in Input.inputString) {
          if (c != '\b') text += c;
          else if (text.Length > 0) text = text.Substring(0, text.Length - 1);
        }
        if (text.Length > maxLength) text = text.Substring(0, maxLength);
      }
      shown.Add("field \"" + text + "\"" + (focused.Equals(position) ? " (focused)" : ""));
      return text;
    }

    public static int SelectionGrid(Rect position, int selected, Texture[] images, int xCount) {
      int rows = (images.Length + xCount - 1) / xCount;
      if (Clicked(position)) {
        Vector3 p = Pointer();
        int i = (int)((p.y - position.y) / (position.height / rows)) * xCount + (int)((p.x - position.x) / (position.width / xCount));
        if (i < images.Length) selected = i;
      }
      shown.Add("grid of " + images.Length + ", selected " + selected);
      return selected;
    }
  }
}
