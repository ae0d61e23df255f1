using System;
using System.IO;
using BelviTor;
using BepInEx;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    [Fact]
    public void LoadingBindsTheSettingsHeldToTheirRangeAndKeepsTheFirstInstance()
    {
        Engine.Reset();
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        string file = Path.Combine(Paths.ConfigPath, "DalvatoCCTV.cfg");
        File.WriteAllText(file, "[LocalCamera]\nCameraFOV = 500\n[PlayerLocalCameraPosition]\nCameraPlayerLocalPositionX = 0.5\n");
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            DalvatoPatcher plugin = new GameObject("BepInEx_Manager").AddComponent<DalvatoPatcher>();
            new GameObject("second").AddComponent<DalvatoPatcher>().WriteLog("second loaded");

            Assert.Same(plugin, DalvatoPatcher.current);
            Assert.Equal(150, plugin._CameraFOV.Value);
            Assert.Equal(new Vector3(0.5f, 0, 0.3f), plugin._CameraPlayerLocalPosition);
            Assert.Contains("[Info : DalvatoCCTV] Krildig geladen :3 You can stalk ur friends now!", log.ToString());
            Assert.Contains("[Info : DalvatoCCTV] second loaded", log.ToString());
            string written = File.ReadAllText(file);
            Assert.Contains("## Camera FOV\nCameraFOV = 150", written);
            foreach (string setting in new[] { "CameraPlayerLocalPosition = (0, 0, 0.3)", "CameraPlayerLocalPositionX = 0.5",
                "CameraPlayerLocalPositionY = 0", "CameraPlayerLocalPositionZ = 0.3", "CameraPlayerClippingPlaneNear = 0.01" })
            {
                Assert.Contains(setting, written);
            }
        }
        finally
        {
            Console.SetOut(console);
        }
    }
}
