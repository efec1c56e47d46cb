using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

// Starts the game as the player does (the scenes the example registers, in a fresh data folder) and
// works it as a person would: presses, keys and time.
static class Game {
    public static string Folder;

    public static void Start(bool fresh = true, int scene = 1) {
        EngineHost.Reset();
        // A new folder per test keeps saves apart; fresh: false keeps the last one, so a restart
        // reads what the game saved.
        if (fresh) Folder = Path.Combine(Path.GetTempPath(), "mt-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("MAKINGTRACKS_DATA", Folder);
        Environment.SetEnvironmentVariable("PARSE_USERS_FILE", null);
        // Cleared so a test reads only the events it tracked itself.
        Infinario.Infinario.GetInstance().Tracked.Clear();
        EngineHost.RegisterScenes(IntroScene.Build, MainScene.Build);
        EngineHost.LoadScene(scene);
        EngineHost.Run(4);
    }

    public static void Click(string target, string method, object arg = null) {
        GameObject.Find(target).SendMessage(method, arg);
        EngineHost.Run(2);
    }

    public static string Text(string path) {
        GameObject go = GameObject.Find(path);
        return go == null ? null : go.GetComponent<Text>().text;
    }

    public static bool Shown(string path) {
        return GameObject.Find(path) != null;
    }

    // The first race, straight from PLAY; then driving right the distance given.
    public static SimpleControlVehicle Race(float distance = 0) {
        Click("GUIManager", "StartButton");
        EngineHost.Run(2);
        SimpleControlVehicle car = GameHandler._instance.Player.GetComponent<SimpleControlVehicle>();
        if (distance > 0) Drive(car, distance);
        return car;
    }

    public static void Drive(SimpleControlVehicle car, float distance) {
        EngineHost.Key(KeyCode.D, true);
        // The move takes distance / 20 seconds and the run lasts half a second longer, so the car
        // stops before D is released: 100 gives 5 s of moving in a 5.5 s run.
        EngineHost.Move(car.gameObject, new Vector2(distance, 0), distance / 20f);
        EngineHost.Run(distance / 20f + 0.5f);
        EngineHost.Key(KeyCode.D, false);
    }
}
