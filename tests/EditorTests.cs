/*
 * Drives the editor through text scripts: each test builds a fresh scene with the editor flag on,
 * sends key, mouse, wheel and typing lines, then checks the board in GameState, the camera and the
 * printed output. Scene.Continue goes on with the scene already built, so later steps see the
 * earlier ones' board and saved name.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using D = Position.Direction;

/// <summary>
/// The editor, from the start with the editor flag. On level1 a cell (x,y) is at pixel
/// (400 - (x-3)*114, 300 - (y-2)*114); the tool grid's buttons are 32 pixels high from y = 560.
/// </summary>
public class EditorTests {
  /// <summary>
  /// By the summary's formula, 414 is row 1, 186 is row 3, and 514 and 629 are columns 2 and 1. So
  /// tool 2 clicks (3,1), the tool 4 drag crosses (3,3), (2,3) and (1,3), and tool 3 clicks (1,2).
  /// </summary>
  const string Tools = "press 2\nmouse 400 414\nclick\n" +
    "press 4\nmouse 400 186\nmousedown\nmouse 514 186\nmouse 629 186\nmouseup\npress Z\n" +
    "mouse 25 416\nclick\nhold W\nmouse 514 186\nclick\nrelease W\n" +
    "mouse 25 448\nclick\nhold A\nmouse 400 186\nclick\nrelease A\n" +
    "press 3\nmouse 629 300\nclick\n";

  [Fact]
  public void ToolsPlaceAndRemovePiecesAndADragIsOneUndoStep() {
    string output = Scene.Play(Tools, editor: true);
    // Each placement is echoed with its cell and the pixel it was clicked at.
    Assert.Contains("(StaticWhale,2,3) at (514,186)", output);
    GameState gs = Scene.Level.gamestate;
    Assert.Equal(new Position(3, 1), gs.Get<Wall>().Last().pos);
    Assert.Equal(new Position(2, 3), Scene.At<StaticWhale>());
    // After the single Z, no block from the drag row remains. The two blocks left come from the
    // click at (3,3) made with A held.
    Assert.Equal(new[] { "(3,3) Left", "(4,3) Right" }, gs.Get<Block>().Select(b => b.pos + " " + b.facing));
    Assert.Single(gs.Get<Player>());
    Assert.Equal(new Position(1, 2), Scene.At<Player>());

    // Pixel 286 is column 4. The test expects no block at all afterwards, so the shift-click on
    // (4,3) also removes the block at (3,3).
    Scene.Play(Tools + "press 1\nhold LeftShift\nmouse 286 186\nclick\n", editor: true);
    Assert.Empty(Scene.Level.gamestate.Get<Block>());
  }

  [Fact]
  public void BFramesSpaceRunsTheBeamsAndTheWheelZooms() {
    Scene.Play("scroll -1\n", "level4", editor: true);
    // One wheel step down on level4 gives a size of 4.375.
    Assert.Equal(4.375f, Camera.main.orthographicSize, 3);
    Scene.Play("scroll -1\npress B\npress 4\nmouse 400 256\nclick\npress Space\nwait 2\n", "level4", editor: true);
    // B brings the size back to 3.375, the size that loading level4 gives in the save test. The
    // wheel's zoom is dropped.
    Assert.Equal(3.375f, Camera.main.orthographicSize, 3);
    Assert.Contains(new Position(1, 3), Scene.Level.gamestate.Get<Block>().Select(b => b.pos));
  }

  [Fact]
  public void BoardKeysTurnFlipToggleDayCheckAndMakeLevels() {
    Scene.Play("press O\npress H\npress V\npress D\n", "level3", editor: true);
    GameState gs = Scene.Level.gamestate;
    Assert.True(gs.day);
    Assert.Equal(new[] { "(-2,4)", "(-2,3)" }, gs.Get<Block>().Select(b => b.Sister().pos.ToString()));

    // Translate changes the position in place, without the state's knowledge, so the check that K
    // runs must report the mismatch.
    gs.Get<Block>()[0].pos.Translate(D.Up);
    Assert.Contains("error: wrong bucket", Scene.Continue("press K\n"));

    Scene.Continue("press N\n");
    // N is expected to give exactly 45 entities. G adds some, and the count must land in the range
    // 46 to 63.
    Assert.Equal(45, Scene.Level.gamestate.entities.Count);
    Scene.Continue("press G\n");
    Assert.InRange(Scene.Level.gamestate.entities.Count, 46, 63);
  }

  [Fact]
  public void TheNameFieldStepsLoadsAndRemembersLevels() {
    // The click focuses the name field. Six backspaces clear the six characters of "level1".
    // Period steps to level5, and the two Commas step back to level3.
    string output = Scene.Play("mouse 150 585\nclick\ntype \\b\\b\\b\\b\\b\\blevel4\nscreen\n" +
      "press Period\npress Comma\npress Comma\nscreen\npress L\n", editor: true);
    // The label shows the name's place in the level list, one below the name's digit.
    Assert.Contains("gui field \"level4\" (focused)\ngui label \"Level 3\"", output);
    Assert.Contains("gui field \"level3\" (focused)\ngui label \"Level 2\"", output);
    Assert.Equal("level3", PlayerPrefs.GetString("levelname", ""));
    Assert.Equal(2, Scene.Level.gamestate.Get<Block>().Count);

    output = Scene.Continue("type \\b\\b\\b\\b\\b\\bnosuch\nscreen\npress L\n");
    // A name that is not in the list shows -1. L then fails with a printed exception, which
    // Continue, unlike Play, does not reject. The saved name and the board stay as they were.
    Assert.Contains("gui label \"Level -1\"", output);
    Assert.Contains("exception: FileNotFoundException", output);
    Assert.Equal("level3", PlayerPrefs.GetString("levelname", ""));
    Assert.Equal(2, Scene.Level.gamestate.Get<Block>().Count);
  }

  [Fact]
  public void SaveHandsTheLevelToThePageAndItsLoadBringsItBack() {
    string output = Scene.Play("press S\n", "level4", editor: true);
    // S prints a "page: SaveLevel(...)" line. The text between the brackets is the encoded level,
    // which is also dumped after "dat:".
    string saved = output.Split('\n').First(l => l.StartsWith("page: SaveLevel(")).Split('(', ')')[1];
    Assert.Contains("dat:\n" + saved, output);

    // The browser line feeds that text back in, as the page would.
    Scene.Play("browser " + saved + "\n", editor: true);
    using (Stream level4 = File.OpenRead("Assets/Resources/Levels/level4.bytes"))
      Assert.True(GameState.Read(level4) == Scene.Level.gamestate);
    Assert.Equal(3.375f, Camera.main.orthographicSize, 3);
  }
}
