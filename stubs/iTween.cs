// Stand-in for iTween, an outside tweening library that no registry serves: a small working
// replacement of the calls that the game makes. A tween is a component on its target that moves the
// renderer's colour over game time.
using UnityEngine;

public class iTween : MonoBehaviour {
  Color from, to;
  float begin, duration;

  /// <summary>Stops every tween in the scene.</summary>
  public static void Stop() {
    foreach (GameObject g in Engine.scene.ToArray())
      for (iTween t = g.GetComponent<iTween>(); t != null; t = g.GetComponent<iTween>())
        Destroy(t);
  }

  public static void FadeTo(GameObject target, float alpha, float time) {
    Color c = target.renderer.material.color;
    ColorTo(target, new Color(c.r, c.g, c.b, alpha), time);
  }

  /// <summary>A new tween replaces the ones already running on the target.</summary>
  public static void ColorTo(GameObject target, Color color, float time) {
    for (iTween old = target.GetComponent<iTween>(); old != null; old = target.GetComponent<iTween>())
      Destroy(old);
    iTween t = target.AddComponent<iTween>();
    t.from = target.renderer.material.color;
    t.to = color;
    t.begin = Time.time;
    t.duration = time;
  }

  void Update() {
    float k = Mathf.Clamp01((Time.time - begin) / duration);
    renderer.material.color = Color.Lerp(from, to, k);
    if (k >= 1) Destroy(this);
  }
}
