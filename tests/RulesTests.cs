using System;
using System.IO;
using System.Linq;
using Xunit;
using D = Position.Direction;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The rules, through GameState. Boards are text as the screen shows them: a column further right
/// has a smaller x, a lower row a larger y. # wall, P player, B block, W whale, X static whale,
/// S start, E end; a paired block is the letter of its facing (u, d, l, r).
/// </summary>
public class RulesTests {
  const string Pieces = "#PBWXSEudlr";

  static GameState Board(params string[] rows) {
    var gs = new GameState();
    int w = rows[0].Length;
    for (int y = 0; y < rows.Length; y++)
      for (int c = 0; c < w; c++) {
        var pos = new Position(w - 1 - c, y);
        int i = Pieces.IndexOf(rows[y][c]);
        if (i < 0) continue;
        Entity e = i == 0 ? new Wall(pos, D.MAX, gs) : i == 1 ? new Player(pos, D.MAX, gs)
          : i == 2 ? new Block(pos, D.MAX, gs) : i == 3 ? new Whale(pos, D.MAX, gs)
          : i == 4 ? new StaticWhale(pos, D.MAX, gs) : i == 5 ? new StartTile(pos, D.MAX, gs)
          : i == 6 ? (Entity)new EndTile(pos, D.MAX, gs) : new Block(pos, (D)(i - 7), gs);
        gs.AddEntity(e);
      }
    gs.PostMoveCalcs();
    return gs;
  }

  static string[] Draw(GameState gs, int w, int h) {
    return Enumerable.Range(0, h).Select(y => new string(Enumerable.Range(0, w).Select(c => {
      var here = gs.At(new Position(w - 1 - c, y)).OrderBy(e => e.upper);
      Entity top = here.FirstOrDefault();
      if (top == null) return '.';
      if (top is Block && top.facing != D.MAX) return Pieces[7 + (int)top.facing];
      return Pieces[new[] { typeof(Wall), typeof(Player), typeof(Block), typeof(Whale), typeof(StaticWhale),
                            typeof(StartTile), typeof(EndTile) }.ToList().IndexOf(top.GetType())];
    }).ToArray())).ToArray();
  }

  /// <summary>
  /// A move, then the automatic turns until nothing moves, as Level plays them.
  /// </summary>
  static bool Turn(GameState gs, D d) {
    bool moved = gs.DoInput(d);
    while (gs.AutomaticTick()) {}
    return moved;
  }

  [Fact]
  public void PushesChainsUntilAWallRefuses() {
    var gs = Board("#PBB.#");
    Assert.True(Turn(gs, D.Right));
    Assert.Equal(new[] { "#.PBB#" }, Draw(gs, 6, 1));
    Assert.False(Turn(gs, D.Right));
    Assert.Equal(new[] { "#.PBB#" }, Draw(gs, 6, 1));
    Assert.True(Turn(gs, D.Left));
    Assert.Equal(new[] { "#P.BB#" }, Draw(gs, 6, 1));
  }

  [Fact]
  public void PairedBlocksMoveTogetherOrAreHeldBackBySisterAndRestored() {
    var gs = Board("..P.", ".rl.", "....", "####");
    Assert.True(Turn(gs, D.Down));
    Assert.Equal(new[] { "....", "..P.", ".rl.", "####" }, Draw(gs, 4, 4));
    // Along the pair's axis the pushed block pushes its sister.
    Turn(gs, D.Left);
    Turn(gs, D.Left);
    Turn(gs, D.Down);
    Assert.True(Turn(gs, D.Right));
    Assert.Equal(new[] { "....", "....", ".Prl", "####" }, Draw(gs, 4, 4));

    // The block under l is pushed before the sister is found held back, then put back.
    gs = Board("..P.", ".rl.", ".#B.", "....");
    Assert.False(Turn(gs, D.Down));
    Assert.Equal(new[] { "..P.", ".rl.", ".#B.", "...." }, Draw(gs, 4, 4));

    // A paired block whose sister is gone moves alone.
    gs = Board("P", "r", ".");
    Assert.True(Turn(gs, D.Down));
    Assert.Equal(new[] { ".", "P", "r" }, Draw(gs, 1, 3));
  }

  [Fact]
  public void BeamsStopAtLightBlockersAndPushThem() {
    var gs = Board("#W..B.#");
    BeamDat right = gs.beams.First(b => b.dir == D.Right);
    Assert.Equal(3, right.length);
    Assert.Equal(3, right.visiblelength);
    Assert.IsType<Block>(right.blocker);
    Assert.Equal(1, gs.beams.First(b => b.dir == D.Left).length);

    Assert.True(gs.AutomaticTick());
    Assert.False(gs.AutomaticTick());
    Assert.Equal(new[] { "#W...B#" }, Draw(gs, 7, 1));

    // Two beams pushing one block from both sides move nothing.
    gs = Board("#W.B.W#");
    Assert.False(gs.AutomaticTick());
    Assert.Equal(new[] { "#W.B.W#" }, Draw(gs, 7, 1));
  }

  [Fact]
  public void APieceSteppingIntoTheBeamPullsAWhaleButNotAStaticWhale() {
    var gs = Board("..P.", "..B.", "W..#", "....");
    Assert.True(Turn(gs, D.Down));
    Assert.Equal(new[] { "....", "..P.", "..B#", "W..." }, Draw(gs, 4, 4));

    gs = Board("..P.", "..B.", "X..#", "....");
    Assert.True(Turn(gs, D.Down));
    Assert.Equal(new[] { "....", "..P.", "X.B#", "...." }, Draw(gs, 4, 4));
  }

  [Fact]
  public void DayComesOnTheStartTileEndsInABeamAndOnlyDayWins() {
    var gs = Board("PSE.", "...W");
    Assert.False(gs.day);
    Turn(gs, D.Right);
    Assert.True(gs.day);
    Turn(gs, D.Right);
    Assert.True(gs.won);

    gs = Board("PE");
    Turn(gs, D.Right);
    Assert.False(gs.won);

    // Stepping into a beam's row by day: the whale is pulled, the static whale's beam hits.
    foreach (string whale in new[] { "W..", "X.." }) {
      gs = Board("PS.", "...", whale);
      Turn(gs, D.Right);
      Turn(gs, D.Down);
      Assert.True(gs.day);
      Turn(gs, D.Down);
      Assert.False(gs.day);
    }
  }

  static GameState Reread(byte[] bytes) {
    using (var ms = new MemoryStream(bytes)) return GameState.Read(ms);
  }

  [Fact]
  public void LevelFormatRoundTripsAndReadsOlderLayouts() {
    var gs = Board("P..l", "...u");
    gs.entities[0].pos = new Position(-300, 70000);
    gs.day = true;
    var ms = new MemoryStream();
    gs.Write(ms);
    GameState back = Reread(ms.ToArray());
    Assert.True(back == gs);
    Assert.True(back.day);
    Assert.Equal(gs.entities.Select(e => e.facing), back.entities.Select(e => e.facing));

    // Version 3: Int16 coordinates; 2: no day flag; 1: no facing.
    byte[] v3 = { 3, 0, 1, 1, 0xfe, 0xff, 7, 0, 2 };
    byte[] v2 = { 2, 0, 1, 0xfe, 0xff, 7, 0, 2 };
    byte[] v1 = { 1, 0, 1, 0xfe, 0xff, 7, 0 };
    foreach (var old in new[] { v3, v2, v1 }) {
      GameState g = Reread(old);
      Assert.Equal(new Position(-2, 7), g.Player().pos);
      Assert.Equal(old[0] == 3, g.day);
      Assert.Equal(old[0] == 1 ? D.MAX : D.Left, g.Player().facing);
    }
  }

  [Fact]
  public void TurningAndFlippingKeepsPairsPaired() {
    var gs = Board("Prl", "..d", "..u");
    foreach (Action op in new Action[] { gs.Rotate, gs.HFlip, gs.VFlip, gs.Rotate }) {
      op();
      foreach (Entity b in gs.Get<Block>())
        Assert.Same(b, b.Sister().Sister());
      Assert.Equal(D.MAX, gs.Player().facing);
    }
  }

  [Fact]
  public void CloneIsEqualUntilItMoves() {
    var gs = Board("#P.B#");
    GameState clone = gs.Clone();
    Assert.True(clone == gs);
    Assert.Equal(gs.GetHashCode(), clone.GetHashCode());
    Turn(clone, D.Right);
    Assert.True(clone != gs);
    Assert.Equal(new[] { "#P.B#" }, Draw(gs, 5, 1));
  }
}
