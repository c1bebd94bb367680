// Stand-in for the Unity engine's player loop, which does not run here. Not an engine API: the start
// builds the scene into Engine.scene and runs frames; tests do the same.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public static class Engine {
    /// <summary>Every object of the scene, in the order the scene lists them.</summary>
    public static readonly List<GameObject> scene = new List<GameObject>();
    public static int frameCount;
    /// <summary>Fixed game time of one frame, in seconds.</summary>
    public static float step = 0.02f;
    /// <summary>Set once the game asks for a scene that the project does not hold.</summary>
    public static bool quit;

    /// <summary>Empties the scene and starts time, input and the GUI afresh.</summary>
    public static void Reset() {
      scene.Clear();
      frameCount = 0;
      Time.time = 0;
      quit = false;
      Input.Reset();
      GUI.focused = null;
      GUI.shown.Clear();
    }

    static List<MonoBehaviour> Behaviours(bool activeonly) {
      return scene.Where(g => g.active || !activeonly).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
    }

    /// <summary>Awake for every new component, then Start before its first Update; then Update,
    /// FixedUpdate, OnGUI and the waiting coroutines.</summary>
    public static void Frame() {
      foreach (MonoBehaviour b in Behaviours(false).Where(b => !b.awoken)) {
        b.awoken = true;
        Call(b, "Awake");
      }
      foreach (MonoBehaviour b in Behaviours(true).Where(b => b.awoken && !b.started)) {
        b.started = true;
        Call(b, "Start");
      }
      foreach (string message in new[] { "Update", "FixedUpdate" })
        foreach (MonoBehaviour b in Behaviours(true).Where(b => b.started))
          Call(b, message);
      GUI.shown.Clear();
      foreach (MonoBehaviour b in Behaviours(true).Where(b => b.started))
        Call(b, "OnGUI");
      foreach (MonoBehaviour b in Behaviours(false))
        foreach (Coroutine c in b.coroutines.ToList())
          if (!c.stopped && frameCount > c.frame && Time.time >= c.until)
            Resume(b, c);

      Input.EndFrame();
      frameCount++;
      Time.time = (float)((double)frameCount * step);
    }

    /// <summary>Runs frames until seconds of game time have passed or the game quits.</summary>
    public static void Run(float seconds) {
      float end = Time.time + seconds - step / 2;
      while (Time.time < end && !quit) Frame();
    }

    /// <summary>Steps a coroutine to its next yield; 0 waits a frame, WaitForSeconds game time.</summary>
    internal static void Resume(MonoBehaviour owner, Coroutine c) {
      bool more = Guard(() => c.routine.MoveNext());
      if (!more || c.stopped) {
        owner.coroutines.Remove(c);
        return;
      }
      WaitForSeconds wait = c.routine.Current as WaitForSeconds;
      c.frame = frameCount;
      c.until = wait == null ? 0 : Time.time + wait.seconds;
    }

    static void Call(MonoBehaviour b, string message) {
      MethodInfo m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
      if (m != null) Guard(() => { m.Invoke(b, null); return true; });
    }

    /// <summary>A script's exception is printed and the loop goes on.</summary>
    static bool Guard(Func<bool> script) {
      try {
        return script();
      } catch (Exception e) {
        if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
        Console.WriteLine("exception: {0}: {1}", e.GetType().Name, e.Message);
        return false;
      }
    }

    /// <summary>Prints what the window shows: window state, the GUI, and every visible object with
    /// its place on the screen (pixels, y from the bottom) through the main camera.</summary>
    public static void PrintScreen() {
      Console.WriteLine("--- screen at {0:0.00}s: {1}, cursor {2} ---", Time.time,
                        Screen.fullScreen ? "full screen" : "window", Screen.showCursor ? "shown" : "hidden");
      GUI.shown.ForEach(s => Console.WriteLine("gui " + s));
      Camera cam = Camera.main;
      var visible = scene.Where(g => g.active && g.renderer != null && g.renderer.material.color.a > 0)
        .Select(g => new { g, at = cam.WorldToScreenPoint(g.transform.position) })
        .OrderByDescending(o => Math.Round(o.at.y)).ThenBy(o => o.at.x);
      foreach (var o in visible) {
        TextMesh text = o.g.GetComponent<TextMesh>();
        Console.WriteLine("{0}{1} at ({2:0},{3:0}) {4}", o.g.name, text == null ? "" : " \"" + text.text + "\"",
                          o.at.x, o.at.y, o.g.renderer.material.color);
      }
    }
  }
}
