/*
 * Finds, loads and stores levels by name. At startup it loads the level named in PlayerPrefs, or
 * the first entry of levels. Level calls LoadNext when a level is won, which steps through levels
 * and saves progress. In the editor, keys save the board as base64 to the page and step the name's
 * trailing number. LoadFromBrowser reads such data back in.
 */
using UnityEngine;
using System.Linq;
using System.IO;

public class LoaderSaver : MonoBehaviour {

  Level level;
  [HideInInspector]
  public string levelname;
  public string[] levels;

  GUIStyle style;

  /// <summary>
  /// Returns the number made of the trailing digits: "level12" gives 12, "lvl07" gives 7, and a
  /// name with no trailing digit gives -1.
  /// </summary>
  static int ExtractNumber(string s) {
    string numstr = string.Empty;
    for (int i = s.Length-1; i >= 0; i--) {
      char c = s[i];
      if (char.IsDigit(c)) {
        numstr = c + numstr;
      } else {
        break;
      }
    }
    if (numstr == string.Empty) return -1;
    return int.Parse(numstr);
  }
  /// <summary>
  /// "level5" becomes "level4"; a name ending in 0 is left as it is; a name without a number gets
  /// "1" appended.
  /// </summary>
  void TryDecrementLevelName() {
    levelname = levelname.Trim();
    int n = ExtractNumber(levelname);
    if (n == 0) {
      return;
    }else if (n > 0) {
      string levelnamenonum = levelname.TrimEnd('0','1','2','3','4','5','6','7','8','9');
      levelname = levelnamenonum + (n - 1).ToString();
    } else {
      levelname = levelname + "1";
    }
  }
  /// <summary>
  /// "level9" becomes "level10", since all trailing digits are removed before the new number is
  /// added.
  /// </summary>
  void TryIncrementLevelName() {
    levelname = levelname.Trim();
    int n = ExtractNumber(levelname);
    if (n >= 0) {
      string levelnamenonum = levelname.TrimEnd('0','1','2','3','4','5','6','7','8','9');
      levelname = levelnamenonum + (n + 1).ToString();
    } else {
      levelname = levelname + "1";
    }
  }

  void OnGUI() {
    if (Application.isEditor) {
      levelname = GUI.TextField(new Rect(70, 10, 200, 20), levelname, 25);
      // Shows the name's position in levels, or -1 if it isn't listed.
      string levelindexstr = "Level " + levels.ToList().IndexOf(levelname);
      GUI.Label(new Rect(10, 10, 200, 20), levelindexstr, style);
    }
  }
  
  void Start() {
    style = new GUIStyle();
    style.normal.textColor = Color.black;
    levelname = PlayerPrefs.GetString("levelname", levels[0]);
    level = GetComponent<Level> ();
    Load ();
  }

  string FullPath() {
    return "Assets/Resources/Levels/" + levelname + ".bytes";
  }

  string ResourcePath() {
    return "Levels/" + levelname;
  }

  void Update() {
    if (!Application.isEditor) return;
    if (Input.GetKeyDown (KeyCode.S)) SaveToBrowser ();
    // Reloads the named level and stores it as the current level in PlayerPrefs.
    if (Input.GetKeyDown (KeyCode.L)) {
      if (Application.isEditor) {
        Load();
        PlayerPrefs.SetString("levelname", levelname);
      }else{
        Application.ExternalCall("LoadLevel");
      }
    }

    if (Input.GetKeyDown (KeyCode.Period)) {
      TryIncrementLevelName();
      if (!Application.isEditor) {
        Load();
      }
    }
    if (Input.GetKeyDown (KeyCode.Comma)) {
      TryDecrementLevelName();
      if (!Application.isEditor) {
        Load();
      }
    }
  }

  /// <summary>
  /// Steps to the next listed level, wrapping after the last: with 8 entries, index 7 goes to 0. On
  /// the first level the key is deleted so the default applies. A name not in the list does
  /// nothing.
  /// </summary>
  public void LoadNext() {
    int levelindex = levels.ToList().IndexOf(levelname);
    if (levelindex >= 0) {
      // After the last entry the list starts over.
      levelindex = (levelindex + 1) % levels.Length;
      levelname = levels[levelindex];
      PlayerPrefs.SetString("levelname", levelname);
      if (levelname == levels[0]) PlayerPrefs.DeleteKey("levelname");
      Load ();
    }
  }

  /// <summary>
  /// Serializes the current state, encodes it as base64 and passes it to the page function
  /// SaveLevel.
  /// </summary>
  public void SaveToBrowser() {
    Debug.Log ("saving to browser");
    using( MemoryStream stream = new MemoryStream() )
    {
      level.gamestate.Write(stream);
      stream.Position = 0;
      byte[] bytes;
      using (BinaryReader reader = new BinaryReader(stream)) {
        bytes = reader.ReadBytes((int)stream.Length);
      }
      string datastr = System.Convert.ToBase64String(bytes);
      Debug.Log("dat:\n" + datastr);
      Application.ExternalCall("SaveLevel", datastr);
    }
  }

  public void LoadFromBrowser(string arg) {
    byte[] bytes = System.Convert.FromBase64String(arg);
    using (Stream stream = new MemoryStream(bytes)) {
      level.SetGameState(GameState.Read(stream));
      stream.Position = 0;
      level.SetBounds();
      GetComponent<RenderLevel>().SnapColors();
    }
  }

  /// <summary>
  /// The editor reads the .bytes file from the Assets folder directly; builds load it through
  /// Resources and clear the undo stack first.
  /// </summary>
  public void Load() {
    if (Application.isEditor) {
      using (Stream stream = File.Open(FullPath(), FileMode.Open)) {
        level.SetGameState(GameState.Read(stream));
        level.SetBounds();
        GetComponent<RenderLevel>().SnapColors();
      }
    } else {
      level.ClearUndos();
      TextAsset text = (TextAsset)Resources.Load(ResourcePath());
      using (Stream stream = new MemoryStream(text.bytes)) {
        level.SetGameState(GameState.Read(stream));
        level.SetBounds();
        GetComponent<RenderLevel>().SnapColors();
      }
    }
  }

}
