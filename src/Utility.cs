using System;
using System.IO;

/// <summary>
/// Helpers shared by the game's classes: the compact integers of the level format, array slices,
/// and the Direction extension methods.
/// </summary>
public static class Utility {
  /// <summary>
  /// Zigzag, so small negative numbers stay small, then seven bits a byte with the high bit set on
  /// every byte but the last: 5 gives 0x0a, -1 gives 0x01, 64 gives 0x80 0x01.
  /// </summary>
  public static void EncodeInt32(BinaryWriter bw, int value) {
    uint v = (uint)((value << 1) ^ (value >> 31));
    while (v >= 0x80) {
      bw.Write((byte)(v | 0x80));
      v >>= 7;
    }
    bw.Write((byte)v);
  }

  public static int DecodeInt32(BinaryReader br) {
    uint v = 0;
    int shift = 0;
    byte b;
    do {
      b = br.ReadByte();
      v |= (uint)(b & 0x7f) << shift;
      shift += 7;
    } while ((b & 0x80) != 0);
    return (int)(v >> 1) ^ -(int)(v & 1);
  }

  public static T[] SubArray<T>(T[] data, int index, int length) {
    T[] result = new T[length];
    Array.Copy(data, index, result, 0, length);
    return result;
  }

  /// <summary>
  /// The direction whose offset is p; (0,0) gives MAX.
  /// </summary>
  static Position.Direction FromPosition(Position p) {
    return (Position.Direction)Array.IndexOf(Position.DirPos, p);
  }

  // Facings turn as Position.Rotated/HFlipped/VFlipped turn the cells, so pairs stay paired.
  public static Position.Direction Rotate(Position.Direction d) { return FromPosition(d.ToPosition().Rotated()); }
  public static Position.Direction HFlip(Position.Direction d) { return FromPosition(d.ToPosition().HFlipped()); }
  public static Position.Direction VFlip(Position.Direction d) { return FromPosition(d.ToPosition().VFlipped()); }

  /// <summary>
  /// A copy of the offset in Position.DirPos, so callers may change it.
  /// </summary>
  public static Position ToPosition(this Position.Direction d) {
    return new Position(Position.DirPos[(int)d]);
  }

  public static Position.Direction Invert(this Position.Direction d) {
    return FromPosition(-1 * d.ToPosition());
  }

  /// <summary>
  /// Same or opposite direction.
  /// </summary>
  public static bool ParallelTo(this Position.Direction d, Position.Direction other) {
    return d == other || d == other.Invert();
  }
}
