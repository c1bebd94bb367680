/*
 * Update rebuilds every drawn object through ResetMeshes whenever the Level's gamestate, or its
 * entity or beam list, no longer holds the objects of the last snapshot. Otherwise it moves each
 * entity's object once the turn's elapsed time reaches its animdelay, and lays each beam from its
 * owner to its visible end. GameColors blends the night and day palettes by daylight, which Update
 * eases toward the day flag and SnapColors sets outright.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Draws the board of the Level beside it: one object for each entity and one for each beam. Cells
/// lie on the plane y = 0, the cell's y along world x and its x along world z.
/// </summary>
public class RenderLevel : MonoBehaviour {
  // Indexed by GameState.ColorIndex.
  public Color[] DayColors = {
    new Color(0.53f, 0.81f, 0.92f), new Color(0.35f, 0.35f, 0.4f), new Color(0.3f, 0.69f, 0.29f),
    new Color(0.22f, 0.49f, 0.72f), new Color(0.89f, 0.1f, 0.11f), new Color(1f, 0.9f, 0.3f),
    new Color(1f, 0.6f, 0f), new Color(0.6f, 0.3f, 0.65f), new Color(0.95f, 0.92f, 0.8f) };
  /// <summary>
  /// SetColors reads this array and DayColors at every index of GameColors, so each needs at least
  /// nine entries.
  /// </summary>
  public Color[] NightColors = {
    new Color(0.05f, 0.05f, 0.15f), new Color(0.2f, 0.2f, 0.25f), new Color(0.1f, 0.3f, 0.15f),
    new Color(0.15f, 0.25f, 0.5f), new Color(0.5f, 0.1f, 0.15f), new Color(0.8f, 0.8f, 1f),
    new Color(0.5f, 0.3f, 0.1f), new Color(0.35f, 0.2f, 0.45f), new Color(0.2f, 0.2f, 0.3f) };
  /// <summary>
  /// The palette in use, between night (0) and day (1) by daylight.
  /// </summary>
  [HideInInspector]
  public Color[] GameColors = new Color[9];
  /// <summary>
  /// Daylight change per second: at 1 with 0.02 s frames, daylight steps 0.02 a frame, so night to
  /// day takes 50 frames.
  /// </summary>
  public float colorspeed = 1.0f;

  float daylight;
  GameState drawnstate;
  /// <summary>
  /// Snapshots taken by ResetMeshes; entobjs[i] draws drawnents[i] and beamobjs[i] draws
  /// drawnbeams[i], so the lists stay index for index.
  /// </summary>
  List<Entity> drawnents = new List<Entity>();
  List<GameObject> entobjs = new List<GameObject>();
  List<BeamDat> drawnbeams = new List<BeamDat>();
  List<GameObject> beamobjs = new List<GameObject>();

  GameState gamestate { get { return GetComponent<Level>().gamestate; } }

  /// <summary>
  /// Position (2,5) gives world (5,0,2); VectToPos rounds back, so (5.4,0,1.6) gives Position
  /// (2,5).
  /// </summary>
  public Vector3 PosToVect(Position p) {
    return new Vector3(p.y, 0, p.x);
  }

  public Position VectToPos(Vector3 v) {
    return new Position(Mathf.RoundToInt(v.z), Mathf.RoundToInt(v.x));
  }

  float DayTarget() {
    return gamestate != null && gamestate.day ? 1 : 0;
  }

  void SetColors() {
    for (int i = 0; i < GameColors.Length; i++)
      GameColors[i] = Color.Lerp(NightColors[i], DayColors[i], daylight);
  }

  public void SnapColors() {
    daylight = DayTarget();
    SetColors();
  }

  public void ResetMeshes() {
    foreach (GameObject g in entobjs.Concat(beamobjs)) Destroy(g);
    entobjs.Clear();
    beamobjs.Clear();
    drawnstate = gamestate;
    drawnents = new List<Entity>(drawnstate.entities);
    drawnbeams = new List<BeamDat>(drawnstate.beams);
    // New entity objects are put at their cell at once, skipping animdelay; beam objects are
    // placed only by Update.
    foreach (Entity e in drawnents) {
      GameObject g = NewObject(e.ToString());
      g.transform.position = PosToVect(e.pos);
      g.transform.localScale = new Vector3(e.radius, e.height, e.radius);
      entobjs.Add(g);
    }
    foreach (BeamDat b in drawnbeams) beamobjs.Add(NewObject("beam"));
  }

  GameObject NewObject(string name) {
    GameObject g = new GameObject(name);
    g.AddComponent<Renderer>();
    return g;
  }

  /// <summary>
  /// Compares by reference, so a piece changed in place keeps its object, while one added, removed,
  /// replaced or moved in the list forces a rebuild.
  /// </summary>
  static bool Same<T>(List<T> a, List<T> b) where T : class {
    return a.Count == b.Count && a.Zip(b, (x, y) => object.ReferenceEquals(x, y)).All(same => same);
  }

  void Update() {
    GameState gs = gamestate;
    if (gs == null) return;
    // The editor changes the board without calling ResetMeshes.
    if (!object.ReferenceEquals(gs, drawnstate) || !Same(gs.entities, drawnents) || !Same(gs.beams, drawnbeams))
      ResetMeshes();

    daylight = Mathf.MoveTowards(daylight, DayTarget(), Time.deltaTime * colorspeed);
    SetColors();

    // A piece moves to its cell once its delay in this turn has passed.
    float turntime = Time.time - GetComponent<Level>().phasebegan;
    for (int i = 0; i < drawnents.Count; i++) {
      Entity e = drawnents[i];
      // Until then the object keeps its last drawn place and name.
      if (turntime >= e.animdelay) {
        entobjs[i].transform.position = PosToVect(e.pos);
        entobjs[i].name = e.ToString();
      }
      entobjs[i].renderer.material.color = GameColors[e.drawcolorindex];
    }
    for (int i = 0; i < drawnbeams.Count; i++) {
      BeamDat b = drawnbeams[i];
      GameObject g = beamobjs[i];
      g.name = "beam " + b.dir + " of " + b.owner + " covering " + b.visiblelength;
      // A length of 1 covers only the owner's cell, so the beam is hidden.
      g.active = b.visiblelength > 1;
      g.transform.position = (PosToVect(b.owner.pos) + PosToVect(b.visibleend)) / 2;
      Vector3 along = PosToVect(b.dir.ToPosition());
      // Offset (1,0) gives along (0,0,1); with visiblelength 4 the scale is (0.2,0.2,3.2),
      // spanning the three cell steps from owner to end.
      g.transform.localScale = new Vector3(Mathf.Abs(along.x), 0, Mathf.Abs(along.z)) * (b.visiblelength - 1) + Vector3.one * 0.2f;
      g.renderer.material.color = GameColors[(int)GameState.ColorIndex.Beam];
    }
  }
}
