using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The host's part: builds what the game's scene would hold, then runs the engine stand-in's frame
/// loop on input read line by line (see README.md).
/// </summary>
public static class Program {
  public static int Main(string[] args) {
    Application.isEditor = args.Contains("--editor");
    BuildScene();
    Run(Console.In);
    return 0;
  }

  /// <summary>
  /// The scene: main camera, number text, alpha plane and the level object, with their inspector
  /// values.
  /// </summary>
  public static GameObject BuildScene() {
    Engine.Reset();
    Input.buttons["Up"] = KeyCode.UpArrow;
    Input.buttons["Down"] = KeyCode.DownArrow;
    Input.buttons["Left"] = KeyCode.LeftArrow;
    Input.buttons["Right"] = KeyCode.RightArrow;

    // Looks up the y axis; the board's x runs right to left and its y top to bottom.
    GameObject cam = new GameObject("Main Camera");
    cam.AddComponent<Camera>().orthographic = true;
    cam.transform.eulerAngles = new Vector3(-90, 90, 0);
    cam.AddComponent<SoundPlayer>().clips = new[] { new AudioClip("block"), new AudioClip("player"), new AudioClip("whale") };
    cam.AddComponent<CameraFollow>();

    GameObject number = new GameObject("number");
    TextMesh numbertext = number.AddComponent<TextMesh>();
    number.AddComponent<Renderer>();
    GameObject alphaplane = new GameObject("alpha plane");
    alphaplane.AddComponent<Renderer>();

    GameObject levelobj = new GameObject("Level");
    Level level = levelobj.AddComponent<Level>();
    level.numbertext = numbertext;
    level.alphaplane = alphaplane;
    levelobj.AddComponent<LoaderSaver>().levels = new[] {
      "level1", "level2", "level3", "level4", "level5", "level6", "level7", "level8", "level13" };
    levelobj.AddComponent<RenderLevel>();
    Editor editor = levelobj.AddComponent<Editor>();
    editor.imgs = Enumerable.Range(0, 7).Select(i => new Texture2D(32, 32)).ToArray();
    editor.sensitivity = 50;
    return levelobj;
  }

  /// <summary>
  /// One command a line; each runs one frame unless it says otherwise. The screen is printed again
  /// when the input ends.
  /// </summary>
  public static void Run(TextReader input) {
    Engine.Frame();
    for (string line; (line = input.ReadLine()) != null && !Engine.quit;) {
      string[] w = line.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
      if (w.Length == 0 || w[0].StartsWith("#")) continue;
      string arg = w.Length > 1 ? w[1] : "";
      string[] args = arg.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
      try {
        switch (w[0]) {
          case "press":
            KeyCode key = Input.KeyFromName(args[0]);
            Input.SetKey(key, true);
            for (int i = args.Length > 1 ? int.Parse(args[1]) : 1; i > 0 && !Engine.quit; i--) Engine.Frame();
            Input.SetKey(key, false);
            continue;
          case "hold": Input.SetKey(Input.KeyFromName(arg), true); break;
          case "release": Input.SetKey(Input.KeyFromName(arg), false); break;
          case "mouse": Input.mousePosition = new Vector3(float.Parse(args[0]), float.Parse(args[1]), 0); break;
          case "mousedown": Input.SetMouseButton(args.Length > 0 ? int.Parse(args[0]) : 0, true); break;
          case "mouseup": Input.SetMouseButton(args.Length > 0 ? int.Parse(args[0]) : 0, false); break;
          case "click":
            Input.SetMouseButton(0, true);
            Engine.Frame();
            Input.SetMouseButton(0, false);
            continue;
          case "scroll": Input.SetAxis("Mouse ScrollWheel", float.Parse(arg)); break;
          case "type": Input.inputString = arg.Replace("\\b", "\b"); break;
          case "wait": Engine.Run(float.Parse(arg)); continue;
          case "browser": Engine.scene.First(g => g.name == "Level").GetComponent<LoaderSaver>().LoadFromBrowser(arg); break;
          case "screen": Engine.PrintScreen(); continue;
          default: Console.WriteLine("unknown command: " + line); continue;
        }
      } catch (Exception e) {
        Console.WriteLine("bad command: {0} ({1})", line, e.Message);
        continue;
      }
      Engine.Frame();
    }
    if (!Engine.quit) Engine.PrintScreen();
  }
}
