// Stand-in for the math types of the Unity engine (UnityEngine), which does not run here: only the
// members that the game calls, doing the real arithmetic.
using System;

namespace UnityEngine {
  public struct Vector3 {
    public float x, y, z;

    public Vector3(float x, float y, float z) {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
    public static Vector3 one { get { return new Vector3(1, 1, 1); } }
    public static Vector3 up { get { return new Vector3(0, 1, 0); } }

    public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
    public static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
    public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }

    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    public static Vector3 operator *(float d, Vector3 a) { return a * d; }
    public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

    public override string ToString() { return String.Format("({0:0.##}, {1:0.##}, {2:0.##})", x, y, z); }
  }

  public struct Color {
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1f) {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    public static Color black { get { return new Color(0, 0, 0); } }
    public static Color white { get { return new Color(1, 1, 1); } }

    public static Color Lerp(Color from, Color to, float t) {
      t = Mathf.Clamp01(t);
      return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t,
                       from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
    }

    /// <summary>
    /// Prints #rrggbbaa hex with each channel clamped and rounded; Unity's Color prints as RGBA(r,
    /// g, b, a) with fractional values instead.
    /// </summary>
    public override string ToString() {
      Func<float, int> c = f => Mathf.RoundToInt(Mathf.Clamp01(f) * 255);
      return String.Format("#{0:x2}{1:x2}{2:x2}{3:x2}", c(r), c(g), c(b), c(a));
    }
  }

  public struct Rect {
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height) {
      this.x = x;
      this.y = y;
      this.width = width;
      this.height = height;
    }

    public bool Contains(Vector3 p) { return p.x >= x && p.x < x + width && p.y >= y && p.y < y + height; }
  }

  public struct Bounds {
    public Vector3 center, extents;

    public Bounds(Vector3 center, Vector3 size) {
      this.center = center;
      extents = size / 2;
    }

    public void Encapsulate(Vector3 point) {
      Vector3 min = Vector3.Min(center - extents, point);
      Vector3 max = Vector3.Max(center + extents, point);
      center = (min + max) / 2;
      extents = (max - min) / 2;
    }
  }

  public struct Ray {
    public Vector3 origin, direction;

    public Ray(Vector3 origin, Vector3 direction) {
      this.origin = origin;
      this.direction = direction;
    }

    public Vector3 GetPoint(float distance) { return origin + direction * distance; }
  }

  public struct Plane {
    public Vector3 normal;
    public float distance;

    /// <summary>inNormal is taken as a unit vector.</summary>
    public Plane(Vector3 inNormal, Vector3 inPoint) {
      // Unlike Unity, which normalizes inNormal, the stub keeps it as given, so distance grows
      // with the normal's length.
      normal = inNormal;
      distance = -Vector3.Dot(inNormal, inPoint);
    }

    public bool Raycast(Ray ray, out float enter) {
      float along = Vector3.Dot(ray.direction, normal);
      if (Math.Abs(along) < 1e-6f) {
        enter = 0;
        return false;
      }
      enter = (-Vector3.Dot(ray.origin, normal) - distance) / along;
      return enter > 0;
    }
  }

  public static class Mathf {
    public static int Min(int a, int b) { return Math.Min(a, b); }
    public static int Max(int a, int b) { return Math.Max(a, b); }
    public static float Max(float a, float b) { return Math.Max(a, b); }
    public static float Abs(float f) { return Math.Abs(f); }
    public static int RoundToInt(float f) { return (int)Math.Round(f); }
    public static float Clamp01(float f) { return Math.Max(0f, Math.Min(1f, f)); }

    public static float MoveTowards(float current, float target, float maxDelta) {
      if (Math.Abs(target - current) <= maxDelta) return target;
      return current + Math.Sign(target - current) * maxDelta;
    }
  }

  public static class Random {
    static readonly System.Random random = new System.Random();

    /// <summary>max is excluded.</summary>
    public static int Range(int min, int max) { return random.Next(min, max); }
  }
}
