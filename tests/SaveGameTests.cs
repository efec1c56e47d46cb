/*
 * Checks that DataManager writes the player to disk and reads it back. Parallel runs are turned
 * off for the whole assembly because the test classes share static state such as
 * DataManager.player.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SaveGameTests {
    public SaveGameTests() {
        // xUnit builds a new instance for every test, so each test gets its own empty data folder
        // under the temp path.
        Environment.SetEnvironmentVariable("MAKINGTRACKS_DATA", Path.Combine(Path.GetTempPath(), "mt-tests-" + Guid.NewGuid().ToString("N")));
    }

    [Fact]
    public void SaveThenLoadGivesBackThePlayer() {
        DataManager.player = new PlayerData();
        DataManager.player.Gold = 1234;
        DataManager.player.VehiclesUpgrades[2][3] = 7;
        DataManager.player.Levels[1].vehiclesBest[4] = 880;
        DataManager.Save();
        // Clearing the player before Load makes every asserted value come from the saved file.
        DataManager.player = null;
        DataManager.Load();
        Assert.Equal(1234, DataManager.player.Gold);
        Assert.Equal(7, DataManager.player.VehiclesUpgrades[2][3]);
        Assert.Equal(880, DataManager.player.Levels[1].vehiclesBest[4]);
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "savedGames.gd")));
    }
}
