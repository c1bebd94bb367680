/*
 * Runs the real game program on text scripts and checks the results through the static Scene
 * helper. The helper's static constructor climbs from the test binary's folder to the one holding
 * Assets, so relative paths such as Assets/Resources/Levels resolve. It also points PlayerPrefs at
 * a temporary file. Play clears that file unless told not to, seeds the saved level name and the
 * editor flag, rebuilds the scene, then calls Continue. Continue captures everything the script
 * prints.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the start's scene on a script, with its own PlayerPrefs file, from the project's folder.
/// </summary>
public static class Scene {
  static Scene() {
    string dir = AppContext.BaseDirectory;
    while (!Directory.Exists(Path.Combine(dir, "Assets"))) dir = Path.GetDirectoryName(dir);
    Directory.SetCurrentDirectory(dir);
    // Every test shares this one file. The assembly attribute that turns off parallel tests keeps
    // two tests from using it at once.
    PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "tests-playerprefs.txt");
  }

  /// <summary>
  /// First throws if the scene holds no object named "Level".
  /// </summary>
  public static Level Level { get { return Engine.scene.First(g => g.name == "Level").GetComponent<Level>(); } }

  /// <summary>
  /// This takes the first entity of the type, and throws if there is none.
  /// </summary>
  public static Position At<T>() where T : Entity { return Level.gamestate.Get<T>()[0].pos; }

  /// <summary>
  /// Moves by button name, each followed by the turn's wait.
  /// </summary>
  public static string Moves(string moves) {
    // For example, "Right Z" becomes "press Right\nwait 0.5\npress Z\nwait 0.5\n".
    return string.Concat(moves.Split(' ').Select(m => "press " + m + "\nwait 0.5\n"));
  }

  public static string Play(string script, string level = null, bool editor = false, bool freshprefs = true) {
    // With freshprefs false, the name saved by an earlier run decides the start level, as the
    // "end" check in the winning test relies on.
    if (freshprefs) File.Delete(PlayerPrefs.path);
    // The name is saved before BuildScene, so the start loads it.
    if (level != null) PlayerPrefs.SetString("levelname", level);
    Application.isEditor = editor;
    Program.BuildScene();
    string output = Continue(script);
    // Tests that expect an exception line call Continue directly.
    Assert.DoesNotContain("exception:", output);
    return output;
  }

  /// <summary>
  /// Goes on with the scene that is there.
  /// </summary>
  public static string Continue(string script) {
    TextWriter stdout = Console.Out;
    var output = new StringWriter();
    Console.SetOut(output);
    try {
      Program.Run(new StringReader(script));
    } finally {
      Console.SetOut(stdout);
    }
    return output.ToString();
  }
}

public class GameTests {
  [Fact]
  public void StartLoadsTheSavedLevelFramedWithItsNumberFadingOut() {
    string output = Scene.Play("screen\nwait 1.5\n", "level3");
    // The number appears before the last "---" and not after it, so it has faded by the end of the
    // 1.5-second wait.
    Assert.Contains("number \"3 of 8\"", output.Substring(0, output.LastIndexOf("---")));
    Assert.DoesNotContain("3 of 8", output.Substring(output.LastIndexOf("---")));
    Assert.Equal(new Position(5, 1), Scene.At<Player>());
    Camera cam = Camera.main;
    Assert.Equal(new Vector3(2.5f, -10, 3), cam.transform.position);
    Assert.Equal(3, cam.orthographicSize);
    RenderLevel rl = Scene.Level.GetComponent<RenderLevel>();
    Assert.Equal(rl.NightColors, rl.GameColors);
  }

  [Fact]
  public void ArrowsWalkPushChainsAndPairsAndWallsStop() {
    Scene.Play(Scene.Moves("Up Right Right Right Right Right"), "level2");
    Assert.Equal(new Position(4, 1), Scene.At<Player>());
    Assert.Equal(new[] { 3, 2 }, Scene.Level.gamestate.Get<Block>().Select(b => b.pos.x).OrderByDescending(x => x));

    Scene.Play(Scene.Moves("Right Right Down"), "level3");
    Assert.Equal(new[] { "(3,3)", "(4,3)" }, Scene.Level.gamestate.Get<Block>().Select(b => b.pos.ToString()).OrderBy(p => p));
  }

  [Fact]
  public void BeamsPushTurnAfterTurnPullWhalesAndBringNight() {
    string output = Scene.Play(Scene.Moves("Right Down Down") + "wait 2\n", "level5");
    Assert.Equal(new Position(1, 3), Scene.At<Player>());
    Assert.Equal(new Position(7, 3), Scene.At<StaticWhale>());
    Assert.False(Scene.Level.gamestate.day);

    Scene.Play(Scene.Moves("Right Right Down"), "level4");
    Assert.Equal(new Position(7, 4), Scene.At<Whale>());
    Assert.True(Scene.Level.gamestate.day);
  }

  [Fact]
  public void WinningByDayLoadsTheNextLevelAndTheLastOneEnds() {
    string output = Scene.Play(Scene.Moves("Right Right Right Right Down Down Left Left Left Left") + "wait 1\n");
    Assert.Contains("number \"2 of 8\"", output);
    Assert.Equal("level2", PlayerPrefs.GetString("levelname", ""));
    Assert.Equal(new Position(9, 1), Scene.At<Player>());

    // Level8 is the last level. After it, "end" shows and the saved name becomes level13. Starting
    // again with that name shows "end" again.
    output = Scene.Play(Scene.Moves("Right Down Down") + "wait 2\n" + Scene.Moves("Down Down Left Left Left Left Right Down Right Right Right Down Down") + "wait 1\n", "level8");
    Assert.Contains("number \"end\"", output);
    Assert.Equal("level13", PlayerPrefs.GetString("levelname", ""));
    output = Scene.Play("screen\n", freshprefs: false);
    Assert.Contains("number \"end\"", output);

    // Past the last name the list starts over.
    LoaderSaver loadersaver = Scene.Level.GetComponent<LoaderSaver>();
    // The test expects LoadNext past the end to go back to level1 and to remove the saved name, so
    // the default "none" comes back.
    loadersaver.LoadNext();
    Assert.Equal("level1", loadersaver.levelname);
    Assert.Equal("none", PlayerPrefs.GetString("levelname", "none"));
  }

  [Fact]
  public void UndoStepsBackOneMoveARefusedMoveLeavesNoStepAndRestartReloads() {
    // The Z on the first line has nothing to undo. Refused moves leave no step, so the final Z
    // goes back past them to the last move that happened, at (4,1).
    Scene.Play("press Z\n" + Scene.Moves("Right Right Right Right Right Right Right Z"), "level2");
    Assert.Equal(new Position(4, 1), Scene.At<Player>());

    // R reloads level2, so the player is back at (9,1), the same square reached after winning
    // level1.
    Scene.Play(Scene.Moves("Right Right Right R"), "level2");
    Assert.Equal(new Position(9, 1), Scene.At<Player>());
  }

  [Fact]
  public void FTogglesFullScreenAndEscapeAsksForTheTitleScene() {
    string output = Scene.Play("press F\npress Escape\npress Right\n");
    Assert.True(Screen.fullScreen);
    // Escape only prints the scene request. The level stays loaded.
    Assert.Contains("load scene: TitleScene", output);
    Assert.Equal(new Position(5, 1), Scene.At<Player>());
    // Full screen carries over into the new scene, so this F turns it off.
    Scene.Play("press F\n");
    Assert.False(Screen.fullScreen);
  }

  [Fact]
  public void MoveSoundsPlayAfterTheirDelayAndUndoDropsThem() {
    string output = Scene.Play(Scene.Moves("Right Right Right"), "level2");
    string[] sounds = output.Split('\n').Where(l => l.StartsWith("sound:")).ToArray();
    // The times are game time since the script began. The third move's two block sounds come after
    // its player sound.
    Assert.Equal(new[] { "sound: player at 0.04s", "sound: player at 0.56s", "sound: player at 1.08s",
                         "sound: block at 1.12s", "sound: block at 1.18s" }, sounds);

    // Z pressed before the third move's wait drops that move's pending block sound.
    output = Scene.Play(Scene.Moves("Right Right") + "press Right\npress Z\nwait 0.5\n", "level2");
    Assert.DoesNotContain("sound: block", output);
  }
}
