/*
 * Runs the grid puzzle in play. It holds the current GameState, turns held direction keys into
 * moves, and saves a serialized undo snapshot before each move. After a move it waits one turn,
 * then applies automatic ticks again and again until none does anything. A win starts a coroutine
 * that covers the board, has LoaderSaver load the next level and uncovers it. Two flags,
 * automaticrunning and animating, block player input while a turn plays out, and StopCoroutines
 * clears both. Editor keys can rotate, flip, randomize or blank the board.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class Level : MonoBehaviour {
  public GameState gamestate;

  public const float TurnLength = 0.13f;
  public const bool alloweditor = false;

  /// <summary>
  /// The playable area is 10 by 10 tiles, from 0 to 9 on each axis; SpawnWall puts the border at -1
  /// and 10.
  /// </summary>
  public const int tilewidth = 10;
  public const int tileheight = 10;
  public const float mapwidth = tilewidth;
  public const float mapheight = tileheight;
  public const float radius = 0.5f;

  private RenderLevel renderlevel;
  private SoundPlayer soundplayer;

  /// <summary>
  /// Undo stack of serialized GameStates with the newest at the end; DoUndo restores and removes
  /// the last one.
  /// </summary>
  private List<byte[]> undostates = new List<byte[]>();
  private bool automaticrunning;
  /// <summary>
  /// AnimateUpdate waits this many seconds per turn; at 0 its loop never yields, so it finishes
  /// inside the StartCoroutine call.
  /// </summary>
  public static float ThisTurnLength = 0;
  public bool animating;
  bool quitting = false;

  void Start() {
    if (!Application.isEditor) {
      Screen.showCursor = false;
    }

    soundplayer = Camera.mainCamera.GetComponent<SoundPlayer>();
    GenBlankLevel();
  }

  /// <summary>
  /// Builds a border ring just outside the map: full rows at y = -1 and y = 10 spanning x = -1..10
  /// (12 walls each), plus side columns at x = -1 and x = 10 for y = 0..9 (10 each), 44 walls with
  /// each corner placed once.
  /// </summary>
  void SpawnWall() {
    for (int x = -1; x < mapwidth + 1; x++) {
      gamestate.AddEntity(new Wall(new Position(x, -1), Position.Direction.MAX, gamestate));
      gamestate.AddEntity(new Wall(new Position(x, tileheight), Position.Direction.MAX, gamestate));
    }
    for (int y = 0; y < mapheight; y++) {
      gamestate.AddEntity(new Wall(new Position(-1, y), Position.Direction.MAX, gamestate));
      gamestate.AddEntity(new Wall(new Position(tilewidth, y), Position.Direction.MAX, gamestate));
    }
  }

  void GenBlankLevel() {
    gamestate = new GameState();
    Player p = new Player(new Position(5, 5), Position.Direction.MAX, gamestate);
    gamestate.AddEntity(p);
    SpawnWall();

    // Derived data is computed and automatic ticks run before the snapshot, so undoing back to the
    // start restores a settled board.
    gamestate.PostMoveCalcs();
    TryAutomate();
    TakeUndoSnapshot();
    gamestate.SanityCheck();
  }
  void GenRandomLevel() {
    gamestate = new GameState();
    Player p = new Player(new Position(5, 5), Position.Direction.MAX, gamestate);
    gamestate.AddEntity(p);
    SpawnWall();

    // Random.Range with ints excludes the upper bound, giving tiles 0..9; a tile that already
    // holds a movement barrier is skipped, not retried, so fewer than 8 walls may appear.
    for (int i = 0; i < 8; i++) {
      int x = UnityEngine.Random.Range(0, tilewidth);
      int y = UnityEngine.Random.Range(0, tileheight);
      Position pos = new Position(x, y);
      if (!gamestate.At(pos).Any ((e) => e.movementbarrier)) {
        gamestate.AddEntity(new Wall(pos, Position.Direction.MAX, gamestate));
      }
    }
    for (int i = 0; i < 5; i++) {
      int x = UnityEngine.Random.Range(0, tilewidth);
      int y = UnityEngine.Random.Range(0, tileheight);
      Position pos = new Position(x, y);
      if (!gamestate.At(pos).Any ((e) => e.movementbarrier)) {
        gamestate.AddEntity(new Block(pos, Position.Direction.MAX, gamestate));
      }
    }
    for (int i = 0; i < 5; i++) {
      int x = UnityEngine.Random.Range(0, tilewidth);
      int y = UnityEngine.Random.Range(0, tileheight);
      Position pos = new Position(x, y);
      if (!gamestate.At(pos).Any ((e) => e.movementbarrier)) {
        gamestate.AddEntity(new Whale(pos, Position.Direction.MAX, gamestate));
      }
    }

    gamestate.PostMoveCalcs();
    TryAutomate();
    TakeUndoSnapshot();
    gamestate.SanityCheck();
  }

  static void PrintDat(string msg, GameState gs) {
    msg += "\n";
    foreach (Entity e in gs.entities) {
      msg += e.GetType() + "\n";
    }
    Debug.Log(msg);
  }

  /// <summary>
  /// Restores the newest snapshot, then rebuilds meshes, drops queued sounds and resumes automatic
  /// ticks from the restored state; with an empty stack nothing changes.
  /// </summary>
  void DoUndo() {
    if (undostates.Count == 0) return;

    byte[] arr = undostates[undostates.Count - 1];
    using (var ms = new System.IO.MemoryStream(arr)) {
      gamestate = GameState.Read(ms);
    }
    undostates.RemoveAt(undostates.Count - 1);
    GetComponent<RenderLevel>().ResetMeshes();
    soundplayer.ClearSoundQueue();
    TryAutomate();
  }

  /// <summary>
  /// Finds the min and max tile coordinates over all entities and pads them by half a tile so the
  /// edge tiles show in full. It then centers the camera over that box and picks an orthographic
  /// size large enough for both the x extent and the z extent adjusted for aspect.
  /// </summary>
  public void SetBounds() {
    if (gamestate.entities.Count == 0) return;
    int xmin = gamestate.entities[0].pos.x;
    int ymin = gamestate.entities[0].pos.y;
    int xmax = gamestate.entities[0].pos.x;
    int ymax = gamestate.entities[0].pos.y;
    for (int i = 1; i < gamestate.entities.Count; i++) {
      Entity e = gamestate.entities[i];
      xmin = Mathf.Min(xmin, e.pos.x);
      xmax = Mathf.Max(xmax, e.pos.x);
      ymin = Mathf.Min(ymin, e.pos.y);
      ymax = Mathf.Max(ymax, e.pos.y);
    }

    Vector3 min = renderlevel.PosToVect(new Position(xmin, ymin)) - Vector3.one * 0.5f;
    Vector3 max = renderlevel.PosToVect(new Position(xmax, ymax)) + Vector3.one * 0.5f;
    Vector3 center = (min + max) / 2;

    Bounds bounds = new Bounds(center, Vector3.zero);
    bounds.Encapsulate(min);
    bounds.Encapsulate(max);

    Camera cam = Camera.main;
    cam.transform.position = new Vector3(bounds.center.x, -10, bounds.center.z);
    cam.orthographicSize = Mathf.Max(bounds.extents.x, bounds.extents.z / cam.aspect);
  }

  /// <summary>
  /// tryautomate is false when TryAutomate itself restores a state, which keeps the two methods
  /// from calling each other again.
  /// </summary>
  public void SetGameState(GameState gs, bool tryautomate = true) {
    StopCoroutines();
    automaticrunning = false;
    gamestate = gs;
    GetComponent<RenderLevel>().ResetMeshes();
    if (tryautomate) TryAutomate();
  }

  /// <summary>
  /// Each transform goes through SetGameState so meshes rebuild, then SetBounds refits the camera
  /// to the new layout.
  /// </summary>
  void RotateLevel() {
    gamestate.Rotate();
    SetGameState(gamestate);
    SetBounds();
  }
  void HFlipLevel() {
    gamestate.HFlip();
    SetGameState(gamestate);
    SetBounds();
  }
  void VFlipLevel() {
    gamestate.VFlip();
    SetGameState(gamestate);
    SetBounds();
  }

  // Update is called once per frame
  void Update() {
    // Checked before the quitting guard, so fullscreen can still be toggled while the title scene
    // loads.
    if(Input.GetKeyDown(KeyCode.F)) {
      Screen.fullScreen = !Screen.fullScreen;
    }
    if (quitting) return;
    if(Input.GetKeyDown(KeyCode.Escape)) {
      StopAllCoroutines();
      quitting = true;
      Application.LoadLevelAsync("TitleScene");
    }

    if (Editor.editoron) {
      if (Input.GetKeyDown(KeyCode.O)) RotateLevel();
      if (Input.GetKeyDown(KeyCode.H)) HFlipLevel();
      if (Input.GetKeyDown(KeyCode.V)) VFlipLevel();
      if (Input.GetKeyDown(KeyCode.D)) gamestate.day = !gamestate.day;

      if (Input.GetKeyDown(KeyCode.K)) gamestate.SanityCheck();
      if (Input.GetKeyDown(KeyCode.G)) { StopCoroutines(); automaticrunning = false; GenRandomLevel(); }
      if (Input.GetKeyDown(KeyCode.N)) { StopCoroutines(); automaticrunning = false; GenBlankLevel(); SetBounds(); }
    }

    // After a win the LoadNext coroutine is running, so reset, undo and moves are ignored.
    if (gamestate.won) return;
    if (Input.GetKeyDown(KeyCode.R)) { GetComponent<LoaderSaver>().Load(); StopCoroutines(); automaticrunning = false; }
    if (Input.GetKeyDown(KeyCode.Z)) { StopCoroutines(); automaticrunning = false; DoUndo(); }

    if (automaticrunning || animating) return;
    // MAX means no input; later checks overwrite earlier ones, so with several keys held Right
    // beats Left, which beats Down and Up.
    Position.Direction input = Position.Direction.MAX;
    if (Input.GetButton("Up")) input = Position.Direction.Up;
    if (Input.GetButton("Down")) input = Position.Direction.Down;
    if (Input.GetButton("Left")) input = Position.Direction.Left;
    if (Input.GetButton("Right")) input = Position.Direction.Right;

    if (input != Position.Direction.MAX) {
      // The snapshot comes first. If DoInput rejects the move, DoUndo pops that same snapshot, so
      // a refused move leaves no extra undo entry.
      TakeUndoSnapshot();
      if (gamestate.DoInput(input)) {
        TryAnimate();
      } else {
        DoUndo();
      }
    }
  }

  /// <summary>
  /// Caches RenderLevel in Awake, before any Start runs, and starts the opening fade.
  /// </summary>
  void Awake() {
    renderlevel = GetComponent<RenderLevel>();
    StartCoroutine(LoadFirstDisplay());
  }

  public GameObject alphaplane;
  public TextMesh numbertext;
  /// <summary>
  /// Shows the stored level as a 1-based number. For levels[0], IndexOf gives 0, so the text reads
  /// "1 of 8"; a name missing from the list gives "0 of 8". The text and plane begin opaque, fade
  /// out over one second, and are then hidden.
  /// </summary>
  public System.Collections.IEnumerator LoadFirstDisplay() {
    LoaderSaver loadersaver = GetComponent<LoaderSaver>();
    loadersaver.levelname = PlayerPrefs.GetString("levelname", loadersaver.levels[0]);
    int levelindex = loadersaver.levels.ToList().IndexOf(loadersaver.levelname) + 1;

    bool gameover = levelindex >= 9;
    if (!gameover) {
      numbertext.text = levelindex.ToString() + " of 8";
    } else {
      numbertext.text = "end";
    }

    // we are already on a new level, because levelname was loaded
    renderlevel.SnapColors();

    //show plane
    numbertext.gameObject.active = true;
    Color bc = renderlevel.GameColors[(int)GameState.ColorIndex.Background];
    numbertext.renderer.material.color = new Color(bc.r, bc.g, bc.b, 1f);
    Color c = renderlevel.GameColors[(int)GameState.ColorIndex.MainTile];
    alphaplane.renderer.material.color = c;
    alphaplane.active = true;
    iTween.Stop();
    iTween.FadeTo(numbertext.gameObject, 0f, 1f);
    iTween.ColorTo(alphaplane, new Color(c.r, c.g, c.b, 0f), 1f);

    yield return new WaitForSeconds(1);
    numbertext.gameObject.active = false;
    alphaplane.active = false;
  }
  public System.Collections.IEnumerator LoadNext() {
    LoaderSaver loadersaver = GetComponent<LoaderSaver>();
    loadersaver.levelname = PlayerPrefs.GetString("levelname", loadersaver.levels[0]);
    // Adding 2 gives the 1-based number of the following level: from index 2 it shows "4 of 8"; at
    // 9 or more it shows "end".
    int levelindex = loadersaver.levels.ToList().IndexOf(loadersaver.levelname) + 2;

    bool gameover = levelindex >= 9;
    if (!gameover) {
      numbertext.text = levelindex.ToString() + " of 8";
    } else {
      numbertext.text = "end";
    }

    //show plane
    numbertext.gameObject.active = true;
    Color bc = renderlevel.GameColors[(int)GameState.ColorIndex.Background];
    numbertext.renderer.material.color = new Color(bc.r, bc.g, bc.b, 0f);
    // Fades the number and colored plane in over half a second, so the board is covered before the
    // next level loads.
    iTween.FadeTo(numbertext.gameObject, 1f, 0.5f);
    Color c = renderlevel.GameColors[(int)GameState.ColorIndex.MainTile];
    alphaplane.active = true;
    iTween.ColorTo(alphaplane, c, 0.5f);

    yield return new WaitForSeconds(0.5f);

    if (!gameover) {
      // it's important to call this after they get hidden
      loadersaver.LoadNext();

      // hide plane
      iTween.Stop();
      iTween.FadeTo(numbertext.gameObject, 0f, 1f);
      iTween.ColorTo(alphaplane, new Color(c.r, c.g, c.b, 0f), 1f);

      yield return new WaitForSeconds(1);
      numbertext.gameObject.active = false;
      alphaplane.active = false;
    } else {
      // When the game is over the overlay is not faded out and no level is loaded; only the stored
      // name changes.
      PlayerPrefs.SetString("levelname", "level13");
    }
  }


  public void ClearUndos() {
    undostates.Clear();
  }
  public void TakeUndoSnapshot() {
    using (var ms = new System.IO.MemoryStream()) {
      gamestate.Write(ms);
      // GetBuffer can return more bytes than were written, so only the first ms.Length bytes are
      // taken for the snapshot.
      byte[] arr = Utility.SubArray(ms.GetBuffer(), 0, (int)ms.Length);
      undostates.Add(arr);
    }
  }

  public void AddEnt(Entity e) {
    StopCoroutines();
    // Clears the target tile first, plus any tile chained from it, so the new entity doesn't
    // overlap old ones.
    RemoveEnts(e.pos);
    gamestate.AddEntity(e);
    gamestate.PostMoveCalcs();
  }
  public void RemoveEnts(Position p) {
    StopCoroutines();
    // The result of At is copied to a list before removal, so RemoveEntity doesn't act on the
    // sequence being enumerated.
    List<Entity> ents = new List<Entity>(gamestate.At(p));
    if (ents.Count == 0) return;
    Position.Direction d = Position.Direction.MAX;
    foreach (Entity e in ents) {
      gamestate.RemoveEntity(e);
      if (e.facing != Position.Direction.MAX) {
        d = e.facing;
      }
    }
    // If any removed entity faced a direction, the last such facing decides which neighbor is
    // cleared next; the recursion stops at an empty tile.
    if (d != Position.Direction.MAX) RemoveEnts(p + d);
    gamestate.PostMoveCalcs();
  }
  public float phasebegan;
  /// <summary>
  /// Ends a turn after ThisTurnLength seconds of game time, then either runs the next automatic
  /// tick or starts the level transition.
  /// </summary>
  System.Collections.IEnumerator AnimateUpdate() {
    phasebegan = Time.time;
    while (Time.time - phasebegan < ThisTurnLength) {
      yield return 0;
    }
    animating = false;
    if (!gamestate.won) {
      TryAutomate();
    } else {
      StartCoroutine("LoadNext");
    }
  }
  /// <summary>
  /// Also stops the transition and fade coroutines and clears queued sounds and both input-blocking
  /// flags.
  /// </summary>
  void StopCoroutines() {
    StopAllCoroutines();
    soundplayer.ClearSoundQueue();
    animating = false;
    automaticrunning = false;
  }
  public void TryAnimate() {
    automaticrunning = false;
    animating = true;
    StartCoroutine("AnimateUpdate");
  }
  /// <summary>
  /// A successful tick animates, and AnimateUpdate calls back here, looping until a tick does
  /// nothing. The clone from before that last, empty tick is then put back.
  /// </summary>
  public void TryAutomate() {
    automaticrunning = true;
    GameState copy = gamestate.Clone();
    if (gamestate.AutomaticTick()) {
      TryAnimate();
    } else {
      SetGameState(copy, false);//restore original state on gamestate but replay sounds
      automaticrunning = false;
    }
  }
}
