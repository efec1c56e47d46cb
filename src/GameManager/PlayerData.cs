/*
 * A serializable record of the player's progress and settings, sized for five vehicles, five
 * stages and 22 achievements.
 */
using System;

// The save game.
[Serializable]
public class PlayerData {
    public int Gold = 0;
    public int SelectedCar = 0;
    public int SelectedStage = 0;
    /// <summary>
    /// Only the first vehicle and the first stage start owned.
    /// </summary>
    public bool[] VehiclesOwned = new bool[] { true, false, false, false, false };
    public bool[] StagesOwned = new bool[] { true, false, false, false, false };
    public int[][] VehiclesUpgrades = new int[5][];
    public StageData[] Levels = new StageData[5];
    public bool[] achievementsUnlocked = new bool[22];
    public int[] achievementsAmount = new int[22];
    public int mileage;
    public int backFlips;
    public int frontFlips;
    public int coinsEarned;
    public int RaceIndex;
    public bool CrashedForFirstTime;
    public bool Rated;
    public int RatingMileage = 1000;
    public bool Sound = true;
    public bool Music = true;
    public int VideosWatched;
    /// <summary>
    /// Set when the object is built, as text in the current culture's format.
    /// </summary>
    public string Timer = DateTime.Now.ToString();

    /// <summary>
    /// Fills the jagged upgrade rows, four per vehicle, and the stage records, which the field
    /// initialisers leave null.
    /// </summary>
    public PlayerData() {
        for (int i = 0; i < 5; i++) {
            VehiclesUpgrades[i] = new int[4];
            Levels[i] = new StageData();
        }
    }

    public StageData GetStageData(int stage) {
        // There is no bounds check: a stage outside 0 to 4 throws.
        return Levels[stage];
    }

    public int GetCarPrefab() {
        return SelectedCar;
    }
}

// A stage's records: its best distance, the level reached and each vehicle's best.
[Serializable]
public class StageData {
    public int Distance;
    public int Level = 1;
    public int[] vehiclesBest = new int[5];
}
