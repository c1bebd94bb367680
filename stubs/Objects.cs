// Stand-in for the scene objects of the Unity engine (UnityEngine), which does not run here: only
// the members that the game calls. Engine.cs runs them frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public class GameObject {
    public string name;
    public bool active = true;
    public readonly Transform transform = new Transform();
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name) {
      this.name = name;
      Engine.scene.Add(this);
    }

    /// <summary>
    /// Awake waits for the next Engine.Frame, unlike Unity, which calls it inside AddComponent on
    /// an active object.
    /// </summary>
    public T AddComponent<T>() where T : Component, new() {
      T c = new T();
      c.gameObject = this;
      components.Add(c);
      return c;
    }

    public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }

    public Renderer renderer { get { return GetComponent<Renderer>(); } }
  }

  public class Component {
    public GameObject gameObject { get; internal set; }
    public Transform transform { get { return gameObject.transform; } }
    public Renderer renderer { get { return gameObject.renderer; } }

    public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

    /// <summary>
    /// Removes the object from the scene at once, so its scripts get no more calls; Unity destroys
    /// it only after the current frame's update.
    /// </summary>
    public static void Destroy(GameObject obj) { Engine.scene.Remove(obj); }
    public static void Destroy(Component c) { c.gameObject.components.Remove(c); }
  }

  public class MonoBehaviour : Component {
    internal bool awoken, started;
    internal readonly List<Coroutine> coroutines = new List<Coroutine>();

    /// <summary>Runs the routine at once up to its first yield.</summary>
    public void StartCoroutine(IEnumerator routine) {
      Coroutine c = new Coroutine { routine = routine };
      coroutines.Add(c);
      Engine.Resume(this, c);
    }

    public void StartCoroutine(string methodName) {
      MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      StartCoroutine((IEnumerator)m.Invoke(this, null));
    }

    /// <summary>A coroutine that calls this on its own component ends at its next yield.</summary>
    public void StopAllCoroutines() {
      coroutines.ForEach(c => c.stopped = true);
      coroutines.Clear();
    }
  }

  public class Coroutine {
    internal IEnumerator routine;
    internal bool stopped;
    internal int frame;
    internal float until;
  }

  public sealed class WaitForSeconds {
    internal readonly float seconds;

    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  public sealed class HideInInspector : Attribute {}

  public class Transform {
    public Vector3 position;
    /// <summary>Degrees, applied about z, then x, then y.</summary>
    public Vector3 eulerAngles;
    public Vector3 localScale = Vector3.one;

    public Vector3 right { get { return Rotate(new Vector3(1, 0, 0)); } }
    public Vector3 up { get { return Rotate(new Vector3(0, 1, 0)); } }
    public Vector3 forward { get { return Rotate(new Vector3(0, 0, 1)); } }

    Vector3 Rotate(Vector3 v) {
      double rx = eulerAngles.x * Math.PI / 180, ry = eulerAngles.y * Math.PI / 180, rz = eulerAngles.z * Math.PI / 180;
      v = new Vector3((float)(v.x * Math.Cos(rz) - v.y * Math.Sin(rz)), (float)(v.x * Math.Sin(rz) + v.y * Math.Cos(rz)), v.z);
      v = new Vector3(v.x, (float)(v.y * Math.Cos(rx) - v.z * Math.Sin(rx)), (float)(v.y * Math.Sin(rx) + v.z * Math.Cos(rx)));
      return new Vector3((float)(v.x * Math.Cos(ry) + v.z * Math.Sin(ry)), v.y, (float)(-v.x * Math.Sin(ry) + v.z * Math.Cos(ry)));
    }
  }

  /// <summary>Orthographic only.</summary>
  public class Camera : Component {
    public bool orthographic;
    public float orthographicSize = 5;

    /// <summary>The first camera in the scene.</summary>
    public static Camera main {
      // Unity picks the first enabled camera tagged MainCamera; the stub ignores tags and takes
      // any camera.
      get { return Engine.scene.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
    }
    public static Camera mainCamera { get { return main; } }

    public float aspect { get { return (float)Screen.width / Screen.height; } }

    public Ray ScreenPointToRay(Vector3 p) {
      Vector3 origin = transform.position
        + transform.right * ((p.x / Screen.width * 2 - 1) * orthographicSize * aspect)
        + transform.up * ((p.y / Screen.height * 2 - 1) * orthographicSize);
      return new Ray(origin, transform.forward);
    }

    public Vector3 WorldToScreenPoint(Vector3 p) {
      Vector3 d = p - transform.position;
      return new Vector3((Vector3.Dot(d, transform.right) / (orthographicSize * aspect) + 1) * Screen.width / 2,
                         (Vector3.Dot(d, transform.up) / orthographicSize + 1) * Screen.height / 2,
                         Vector3.Dot(d, transform.forward));
    }
  }

  public class Material {
    public Color color = Color.white;
  }

  public class Renderer : Component {
    public Material material = new Material();
  }

  public class TextMesh : Component {
    public string text = "";
  }

  public class Texture {}

  public class Texture2D : Texture {
    /// <summary>
    /// Width and height are ignored here; Unity allocates a texture of that size.
    /// </summary>
    public Texture2D(int width, int height) {}
  }

  public class TextAsset {
    public byte[] bytes;
  }

  public class AudioClip {
    public string name;

    public AudioClip(string name) { this.name = name; }
  }

  /// <summary>The audio device: a played clip is printed.</summary>
  public class AudioSource {
    public static void PlayClipAtPoint(AudioClip clip, Vector3 position) {
      Console.WriteLine("sound: {0} at {1:0.00}s", clip == null ? "(no clip)" : clip.name, Time.time);
    }
  }
}
