using System;
using System.IO;
using System.Linq;
using BelviTor;
using BelviTor.Behaviours;
using BepInEx;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of shared/JOBS.md, through the level that the example lays out.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Loads the plug-in with the given config file in a new folder, and lays out the players.
    /// </summary>
    private static Level Load(string config, params string[] names)
    {
        // Set before the Level is built, because the plug-in component is created inside its
        // constructor; a new folder per call keeps one test's written config from reaching the
        // next.
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "DalvatoCCTV.cfg"), config);
        return new Level(names);
    }

    /// <summary>
    /// As the example starts: the ship camera and the monitor, then the start-up wait.
    /// </summary>
    private static Level Start(string config, params string[] names)
    {
        Level level = Load(config, names);
        level.SpawnShipCamera();
        level.SpawnMonitor();
        // 3.5 seconds is 70 frames of 0.05 seconds.
        Engine.Run(3.5f);
        return level;
    }

    [Fact]
    public void LoadingBindsTheSettingsHeldToTheirRangeAndKeepsTheFirstInstance()
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Console output is captured so the plug-in's log lines can be searched below.
        Console.SetOut(log);
        try
        {
            Level level = Load("[LocalCamera]\nCameraFOV = 500\n[PlayerLocalCameraPosition]\nCameraPlayerLocalPositionX = 0.5\n");
            // A second patcher is added after the first; the asserts expect current to stay the
            // first one.
            new GameObject("second").AddComponent<DalvatoPatcher>().WriteLog("second loaded");

            Assert.Same(level.plugin, DalvatoPatcher.current);
            // The file asks for 500; the bound value is 150, held to the top of its range.
            Assert.Equal(150, level.plugin._CameraFOV.Value);
            // Only X is set in the file, so Y and Z keep 0 and 0.3.
            Assert.Equal(new Vector3(0.5f, 0, 0.3f), level.plugin._CameraPlayerLocalPosition);
            Assert.Contains("[Info : DalvatoCCTV] Krildig geladen :3 You can stalk ur friends now!", log.ToString());
            Assert.Contains("[Info : DalvatoCCTV] second loaded", log.ToString());
            string written = File.ReadAllText(Path.Combine(Paths.ConfigPath, "DalvatoCCTV.cfg"));
            Assert.Contains("## Camera FOV\nCameraFOV = 150", written);
            foreach (string setting in new[] { "CameraPlayerLocalPosition = (0, 0, 0.3)", "CameraPlayerLocalPositionX = 0.5",
                "CameraPlayerLocalPositionY = 0", "CameraPlayerLocalPositionZ = 0.3", "CameraPlayerClippingPlaneNear = 0.01" })
            {
                Assert.Contains(setting, written);
            }
        }
        finally
        {
            // Restores the console even when an assertion above fails.
            Console.SetOut(console);
        }
    }

    [Fact]
    public void CamerasPlacedBeforeAnyMonitorJoinAManagerOnPunManager()
    {
        Level level = Load("");
        level.Place();
        level.Place();
        // Two frames, enough for the placed cameras' Start calls to run.
        Engine.Run(0.1f);

        DalvatoCameraManager manager = DalvatoCameraManager.current;
        Assert.Equal("Pun Manager", manager.gameObject.name);
        Assert.Equal(new[] { "Item Camera 1", "Item Camera 2" }, manager.externalCameraItems.Select(c => c.nameCamera));
        Assert.Same(manager.externalCameraItems[1], manager.GetElement(1));
        // GetElement counts from zero, so with two items index 2 is out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => manager.GetElement(2));
    }

    [Fact]
    public void TheMonitorWaitsForTheShipCamera()
    {
        Level level = Load("", "Zoe");
        level.SpawnMonitor();
        // Four seconds with no ship camera leave the label showing the error.
        Engine.Run(4);
        Assert.Equal("Cam 1: Error :c", level.label.text);

        level.SpawnShipCamera();
        Engine.Run(1.5f);
        Assert.StartsWith("Cam 1: Ship Camera | feed | under cctv camera", level.Screen());

        // A toggle during the start-up wait is taken once the monitor has loaded.
        level = Load("", "Zoe");
        level.SpawnShipCamera();
        level.SpawnMonitor();
        // Only half a second has passed since the monitor spawned, so it still shows the error;
        // wait 3 plus the half second reaches 4 seconds, and the earlier toggle then shows Cam 2.
        Assert.StartsWith("Cam 1: Error :c", level.Do("toggle"));
        Assert.StartsWith("Cam 2: Zoe | feed | under Zoe camera", level.Do("wait 3"));
    }

    [Fact]
    public void EachToggleShowsTheNextViewAndAStoredCameraShowsNoSignal()
    {
        Level level = Start("", "Zoe", "Adam", "Mia");
        level.Do("place");
        level.Do("place");

        // Players appear in name order (Adam, Mia, Zoe), not the order given; Split drops the
        // position and near-plane part.
        Assert.Equal(new[] {
            "Cam 2: Adam | feed | under Adam camera", "Cam 3: Mia | feed | under Mia camera",
            "Cam 4: Zoe | feed | under Zoe camera", "Cam 5: Item Camera 1 | feed | under camera item 1 view",
            "Cam 6: Item Camera 2 | feed | under camera item 2 view", "Cam 1: Ship Camera | feed | under cctv camera" },
            Enumerable.Range(0, 6).Select(_ => level.Do("toggle").Split(" at ")[0]));

        level.Do("store 2");
        // After six toggles the monitor is back on Cam 1, so four toggles reach Cam 5 and the next
        // shows Cam 6, camera item 2, now stored.
        Enumerable.Range(0, 4).ToList().ForEach(_ => level.Do("toggle"));
        Assert.StartsWith("Cam 6: Error :c | no signal", level.Do("toggle"));
    }

    [Fact]
    public void TheMonitorFollowsDeathsRevivalsAndStoredOrBrokenCameras()
    {
        Level level = Start("", "Adam");
        level.Do("toggle");
        // The death head moves to Adam's position, and the monitor camera hangs under it.
        Assert.StartsWith("Cam 2: Adam | feed | under Adam death head", level.Do("die Adam"));
        // Revival sends the head away again and brings back the default offset and near plane.
        Assert.Equal("Cam 2: Adam | feed | under Adam camera at (0, 0, 0.3), near 0.01", level.Do("revive Adam"));

        level.Do("place");
        level.Do("place");
        level.Do("toggle");
        // Cam 3 is camera item 1, destroyed here.
        Assert.StartsWith("Cam 3: Error :c | no signal", level.Do("break 1"));

        level.Do("toggle");
        Assert.StartsWith("Cam 4: Error :c | no signal", level.Do("store 2"));
        Assert.StartsWith("Cam 4: Item Camera 2 | feed | under camera item 2 view", level.Do("unstore 2"));

        // The broken camera's turn, after a live one was watched, keeps showing no signal.
        level.Do("toggle");
        // From Cam 4 the cycle wraps to Cam 1, then Cam 2, so the third toggle lands on Cam 3.
        level.Do("toggle");
        Assert.StartsWith("Cam 3: Error :c | no signal", level.Do("toggle"));
    }

    [Fact]
    public void APlayersViewTakesTheOffsetNearPlaneAndFieldOfViewFromTheConfig()
    {
        Level level = Start("[PlayerLocalCameraPosition]\nCameraPlayerLocalPositionY = 0.2\n"
            + "[PlayerLocalCamera]\nCameraPlayerClippingPlaneNear = 0.05\n[LocalCamera]\nCameraFOV = 70\n", "Adam");
        // Y comes from the config, while Z keeps its default of 0.3.
        Assert.Equal("Cam 2: Adam | feed | under Adam camera at (0, 0.2, 0.3), near 0.05", level.Do("toggle"));
        Assert.Equal(70, level.monitorCamera.fieldOfView);
    }
}
