/*
 * An in-game level editor that runs only while the static editoron flag is set, which Start copies
 * from Application.isEditor. Each Update maps keys 1-7 to tools, B and Space to level actions, and
 * casts a ray from the mouse onto the y=0 plane to find the grid cell under the cursor. It then
 * runs the selected tool's tick. Each tool takes an undo snapshot on the frame the mouse is
 * pressed, then adds or removes entities at the cursor on every frame the button is held. OnGUI
 * draws the tool icon grid, and IgnoreMouse stops clicks over that grid or a top strip from
 * reaching the level. FixedUpdate zooms the orthographic camera with the scroll wheel.
 */
using System;
using UnityEngine;
using System.Linq;

public class Editor : MonoBehaviour {
  /// <summary>
  /// Tool icons. Their count sets the height of both the selection grid and its matching no-click
  /// rect, and their order follows the tool indices used in Update's switch.
  /// </summary>
  public Texture2D[] imgs;

  private Level level;
  private RenderLevel rl;
  /// <summary>
  /// Normal -up through the origin, so this is the y=0 plane that the mouse ray is intersected
  /// with.
  /// </summary>
  private Plane worldplane = new Plane(-Vector3.up, Vector3.zero);
  private Camera cam;

  private int selectedtool;
  /// <summary>
  /// Screen areas in GUI coordinates (top-left origin) where mouse presses are kept from the tools.
  /// </summary>
  private Rect[] rects;

  public Position cursorpos = new Position(0, 0);
  public Vector3 cursorvect = Vector3.zero;
  private Position dragfrom = new Position(0, 0);

  /// <summary>
  /// Static, so one value is shared across all Editor instances; Start overwrites it with
  /// Application.isEditor.
  /// </summary>
  public static bool editoron;
  bool dragging = false;

  bool resized = false;
  float oldzoom;

  /// <summary>
  /// Scales how far one fixed step of scroll input changes the orthographic size.
  /// </summary>
  public float sensitivity;

  public bool IgnoreMouse()
  {
    Vector3 mousePos = Input.mousePosition;
    // Input.mousePosition has its origin at the bottom-left, while GUI Rects use the top-left, so
    // y is flipped first; on a 600-pixel-high screen, a mouse at y=550 becomes 50, which falls
    // inside the grid rect that starts at y=40.
    mousePos.y = Screen.height - mousePos.y;
    return rects.Any(r => r.Contains(mousePos));
  }

  void OnGUI()
  {
    if (editoron)
    {
      // The grid has one column, so the icons stack as 32-pixel squares; this rect must stay equal
      // to rects[0] in Start, or clicks on icons would also paint the level.
      selectedtool = GUI.SelectionGrid(new Rect(10, 40, 32, 32 * (imgs.Length)),
        selectedtool, imgs, 1);
    }
  }

  void Start()
  {
    editoron = Application.isEditor;
    // The first rect duplicates the icon grid; the second covers a 200 by 20 strip near the
    // top-left corner.
    rects = new[]
    {
          new Rect(10, 40, 32, 32 * (imgs.Length)),
          new Rect(10, 10, 200, 20),
        };
    level = GetComponent<Level>();
    cam = Camera.mainCamera;
    rl = GetComponent<RenderLevel>();
    oldzoom = Camera.main.orthographicSize;
  }


  void Update()
  {
    if (Input.GetKeyDown(KeyCode.E))
    {
    }


    // Everything below, including the cursor update, is skipped while the editor is off, so
    // cursorpos and cursorvect keep their last values.
    if (!editoron) return;

    // tools 1-7
    for (int i = 1; i <= 7; i++)
    {
      // The string names "1" to "7" are the number-row keys; key i selects tool i-1, so key 1 is
      // the remove tool.
      if (Input.GetKeyDown(i.ToString()))
      {
        selectedtool = i - 1;
        dragging = false;
      }
    }

    // set boundary
    if (Input.GetKeyDown(KeyCode.B)) 
    {
        level.SetBounds();
    }

    if (Input.GetKeyDown(KeyCode.Space))
    {
        // The snapshot is taken before automation so that its result can be undone as one step.
        level.TakeUndoSnapshot();
        level.TryAutomate();
    }

    // get cursor
    Ray camray = cam.ScreenPointToRay(Input.mousePosition);
    float r;
    // r is the distance along the ray to the y=0 plane, and GetPoint turns it into the world point
    // under the mouse; cursorvect is then rebuilt from cursorpos rather than taken from the raw
    // hit.
    worldplane.Raycast(camray, out r);
    Vector3 p = camray.GetPoint(r);
    cursorpos = rl.VectToPos(p);
    cursorvect = rl.PosToVect(cursorpos);


    // use tool
    switch (selectedtool)
    {
      case 0: RemoveToolTick(); break;
      case 1: AddToolTick<Wall>(); break; //wall
      case 2: AddToolTick<Player>(); break; // player
      case 3: AddBlockTick(); break; // block
      case 4: AddToolTick<Whale>(); break; // whale
      case 5: AddToolTick<StartTile>(); break; //starttile
      case 6: AddToolTick<EndTile>(); break; //endtile
    }
  }

  void FixedUpdate()
  {
    if (editoron)
    {
      // zoom camera
      float scroll = Input.GetAxis("Mouse ScrollWheel");
      // Scrolling up gives a positive axis value and shrinks orthographicSize, which zooms in; for
      // example, scroll 0.1 × fixedDeltaTime 0.02 × sensitivity 500 lowers the size by 1.
      cam.orthographicSize -= scroll * Time.fixedDeltaTime * sensitivity;
    }
  }

  void AddBlockTick()
  {
    // get direction from WASD
    var dir = (  Input.GetKey(KeyCode.W) ? Position.Direction.Up
                : Input.GetKey(KeyCode.S) ? Position.Direction.Down
                : Input.GetKey(KeyCode.A) ? Position.Direction.Left
                : Input.GetKey(KeyCode.D) ? Position.Direction.Right
                : Position.Direction.MAX);

    bool remove = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));

    // The snapshot is taken only on the press frame, so a whole drag undoes as one step.
    if (Input.GetMouseButtonDown(0) && !IgnoreMouse())
      {
        level.TakeUndoSnapshot();
      }

    // adding
    if (Input.GetMouseButton(0) && !IgnoreMouse())
    {
      if (remove)
      {
        level.RemoveEnts(cursorpos);
      }
      else
      {
        if (dir == Position.Direction.MAX)
        {
          Position p = new Position(cursorpos);
          Block b = new Block(p, dir, level.gamestate);
          level.AddEnt(b);
        }
        else
        {
          // A direction places two blocks facing each other; with the cursor at (3,3) and W held,
          // Up's offset (0,-1) gives p2 = (3,2), b faces Up and b2 faces Down.
          Position p = new Position(cursorpos);
          Position p2 = new Position(cursorpos + dir);
          Block b = new Block(p, dir, level.gamestate);
          Block b2 = new Block(p2, dir.Invert(), level.gamestate);
          level.AddEnt(b);
          level.AddEnt(b2);
        }
      }
    }
  }

  private void AddToolTick<E>() where E : Entity
  {
    bool remove = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
    
    if (Input.GetMouseButtonDown(0) && !IgnoreMouse())
      {
        level.TakeUndoSnapshot();
      }

    // adding
    if (Input.GetMouseButton(0) && !IgnoreMouse())
    {
      if (remove)
      {
        level.RemoveEnts(cursorpos);
      }
      else
      {
        Position p = new Position(cursorpos);
        // Types marked OnlyOne have every existing entity of exactly type E removed before the new
        // one is placed; the loop runs backwards so removals don't shift unvisited indices.
        if (Attribute.IsDefined(typeof(E),typeof(OnlyOneAttribute)))
        {
          for (int i= level.gamestate.entities.Count-1;i>=0;i--)
          {
            Entity ent = level.gamestate.entities[i];
            if (ent.GetType() == typeof(E))
            {
                level.gamestate.RemoveEntity(ent,false);
            }
          }
        }
        // The whale tool with any WASD key held places a StaticWhale instead of a Whale.
        if (typeof(E) == typeof(Whale) &&
            (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S) ||
            Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.D)))
        {
            level.AddEnt(new StaticWhale(p, Position.Direction.MAX, level.gamestate));
        }
        else
        {
          // E must have a public constructor taking (Position, Direction, GameState), or Activator
          // throws at runtime.
          Entity e = (Entity)Activator.CreateInstance(typeof(E), 
            p, Position.Direction.MAX, level.gamestate);
          level.AddEnt(e);
        }
      }
    }
  }

  /// <summary>
  /// Uses the same press-snapshot and hold-to-apply pattern as the other tools, but removes whether
  /// or not Shift is held.
  /// </summary>
  void RemoveToolTick()
  {
    if (Input.GetMouseButtonDown(0) && !IgnoreMouse())
    {
      level.TakeUndoSnapshot();
    }

    if (Input.GetMouseButton(0) && !IgnoreMouse())
    {
      level.RemoveEnts(cursorpos);
    }
  }

  void OnDrawGizmos()
  {
  }
}
