using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sits on the main camera and plays the move sounds. A sound waits in the queue until its delay
/// has passed, so it matches the piece's animation.
/// </summary>
public class SoundPlayer : MonoBehaviour {
  public enum SoundType { S_Block, S_Player, S_Whale }

  // Indexed by SoundType; set by the scene.
  public AudioClip[] clips;

  static List<KeyValuePair<float, SoundType>> queue = new List<KeyValuePair<float, SoundType>>();

  /// <summary>
  /// Static, so the rules can queue sounds with no scene loaded.
  /// </summary>
  public static void PlaySound(SoundType type, float delay) {
    queue.Add(new KeyValuePair<float, SoundType>(Time.time + delay, type));
  }

  public void ClearSoundQueue() {
    queue.Clear();
  }

  void Update() {
    List<KeyValuePair<float, SoundType>> due = queue.FindAll(s => s.Key <= Time.time);
    queue.RemoveAll(s => s.Key <= Time.time);
    foreach (var s in due) {
      AudioSource.PlayClipAtPoint(clips[(int)s.Value], transform.position);
    }
  }
}
