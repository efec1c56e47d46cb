using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// The host's part of the Unity player: registers the game's scenes (or the SDK sample scene its argument
// names: login, leaderboard, leaderboard-facebook), loads the first, and runs the frames while it reads
// one command a line from standard input:
//   click <object> <method> [arg]   a button press (SendMessage to the object)
//   key <down|up> <KeyCode>         a key, as Input reports it
//   type <object> <text...>         a person typing the rest of the line into an InputField
//   wait <seconds>                  lets game time pass
//   move <object> <dx> <dy> [seconds]  what the physics engine would do to a body
//   turn <object> <degrees> [seconds]  the same for its rotation
//   focus <true|false>              the player losing or regaining focus (OnApplicationFocus)
//   show                            each visible Text with its object path
//   quit                            (also at the end of input)
public static class Program {
    /// <summary>
    /// Falls back to a US culture when the process runs under the C locale, whose culture name is
    /// empty. Parsing and formatting that follow the current culture then behave as they would on a
    /// device.
    /// </summary>
    public static void Main(string[] args) {
        // A device always has a locale: under the C locale, which has none, the player runs as a US one,
        // the locale of the store catalogue's prices.
        if (CultureInfo.CurrentCulture.Name == "") CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-US");
        // With no argument, the game's own two scenes are registered. An argument that matches no
        // sample also loads the game.
        switch (args.Length > 0 ? args[0] : "") {
            case "login": EngineHost.RegisterScenes(SampleScenes.Login); break;
            case "leaderboard": EngineHost.RegisterScenes(SampleScenes.Leaderboard); break;
            case "leaderboard-facebook": EngineHost.RegisterScenes(SampleScenes.LeaderboardFacebook); break;
            default: EngineHost.RegisterScenes(IntroScene.Build, MainScene.Build); break;
        }
        EngineHost.LoadScene(0);
        string line;
        while ((line = Console.ReadLine()) != null) {
            // A null separator array splits on any whitespace. RemoveEmptyEntries folds runs of
            // spaces, so a blank line yields no words.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            // Echoes each command so the output transcript lines up with the input.
            Console.WriteLine("> " + line.Trim());
            if (words[0] == "quit") break;
            try {
                Run(words);
            } catch (System.Reflection.TargetInvocationException e) {
                Console.WriteLine("Exception: " + e.InnerException);
            } catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) {
                Console.WriteLine("Not understood: " + line.Trim() + " (" + e.Message + ")");
            }
        }
        // Sent both after "quit" and at end of input, so OnApplicationQuit handlers always run
        // once.
        EngineHost.SendToAll("OnApplicationQuit");
    }

    static void Run(string[] words) {
        switch (words[0]) {
            case "click":
                // The argument is passed only when given, so methods taking no parameter can be
                // clicked too.
                Find(words[1]).SendMessage(words[2], words.Length > 3 ? (object)words[3] : null);
                EngineHost.Step();
                break;
            case "key":
                // Key names parse case-insensitively. Any word but "down" counts as a release.
                EngineHost.Key((KeyCode)Enum.Parse(typeof(KeyCode), words[2], true), words[1] == "down");
                EngineHost.Step();
                break;
            case "type":
                InputField field = Find(words[1]).GetComponent<InputField>();
                if (field == null) throw new ArgumentException(words[1] + " has no input field");
                // The rest of the line is rejoined with single spaces. Runs of spaces in the typed
                // text become one.
                field.text = string.Join(" ", words.Skip(2));
                EngineHost.Step();
                break;
            case "wait":
                EngineHost.Run(Number(words[1]));
                break;
            case "move":
                EngineHost.Move(Find(words[1]), new Vector2(Number(words[2]), Number(words[3])), words.Length > 4 ? Number(words[4]) : 0);
                EngineHost.Step();
                break;
            case "turn":
                EngineHost.Turn(Find(words[1]), Number(words[2]), words.Length > 3 ? Number(words[3]) : 0);
                EngineHost.Step();
                break;
            case "focus":
                EngineHost.SendToAll("OnApplicationFocus", bool.Parse(words[1]));
                EngineHost.Step();
                break;
            case "show":
                foreach (GameObject go in EngineHost.SceneObjects()) {
                    Text text = go.GetComponent<Text>();
                    if (text != null && Visible(text)) Console.WriteLine("  " + Path(go.transform) + ": " + text.text);
                }
                break;
            default:
                Console.WriteLine("Commands: click <object> <method> [arg], key <down|up> <KeyCode>, type <object> <text...>, wait <seconds>, "
                    + "move <object> <dx> <dy> [seconds], turn <object> <degrees> [seconds], focus <true|false>, show, quit");
                break;
        }
    }

    static GameObject Find(string name) {
        GameObject go = GameObject.Find(name);
        if (go == null) throw new ArgumentException("no active object " + name);
        return go;
    }

    static float Number(string word) {
        // Invariant culture, so "0.5" parses the same whatever culture the player runs under.
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    // What a person reads: an active, non-empty text that is not transparent, nor shrunk to nothing, nor under
    // a hidden canvas group.
    static bool Visible(Text text) {
        if (!text.gameObject.activeInHierarchy || text.color.a <= 0 || string.IsNullOrEmpty(text.text)) return false;
        for (Transform t = text.transform; t != null; t = t.parent) {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            // && binds tighter than ||. A zero scale on any ancestor hides the text even without a
            // canvas group.
            if (group != null && group.alpha <= 0 || t.localScale.x == 0 || t.localScale.y == 0) return false;
        }
        return true;
    }

    static string Path(Transform t) {
        // Builds the path root first, for example "Canvas/Panel/Title".
        return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }
}
