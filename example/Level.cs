// The hosts' part, shared by the example and the tests: loads the plug-in as the loader does, lays out
// what the game would spawn (blank placeholders for the art) and carries out the player's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BelviTor;
using BelviTor.Behaviours;
using TMPro;
using UnityEngine;

public class Level
{
    /// <summary>
    /// Moved up by this much, a death head or a placed camera is away (above y 1000).
    /// </summary>
    private const float Away = 5000;

    public readonly DalvatoPatcher plugin;
    private readonly List<GameObject> placed = new List<GameObject>();
    public Camera monitorCamera;
    private MeshRenderer screen;
    public TMP_Text label;
    private ItemToggle toggle;

    public Level(IEnumerable<string> names)
    {
        Engine.Reset();
        plugin = new GameObject("BepInEx_Manager").AddComponent<DalvatoPatcher>();
        new GameObject("Pun Manager");
        GameDirector director = new GameObject("Game Director").AddComponent<GameDirector>();
        foreach (string name in names)
        {
            PlayerAvatar player = new GameObject(name).AddComponent<PlayerAvatar>();
            player.playerName = name;
            player.localCamera = Child(player.gameObject, name + " camera").AddComponent<Camera>();
            director.PlayerList.Add(player);

            PlayerDeathHead head = new GameObject(name + " death head").AddComponent<PlayerDeathHead>();
            head.playerAvatar = player;
            head.transform.localPosition = new Vector3(0, Away, 0);
        }
    }

    public void SpawnShipCamera()
    {
        new GameObject("cctv camera");
    }

    /// <summary>
    /// The monitor item, with its serialized fields filled as the prefab would.
    /// </summary>
    public void SpawnMonitor()
    {
        GameObject monitor = new GameObject("monitor");
        toggle = monitor.AddComponent<ItemToggle>();
        DalvatoItemMonitor item = monitor.AddComponent<DalvatoItemMonitor>();
        monitorCamera = Child(monitor, "monitor camera").AddComponent<Camera>();
        screen = Child(monitor, "screen").AddComponent<MeshRenderer>();
        screen.material = new Material { name = "feed" };
        label = Child(monitor, "label").AddComponent<TMP_Text>();
        var fields = new Dictionary<string, object>
        {
            ["cameraItem"] = monitorCamera,
            ["materialRenderTexture"] = screen.material,
            ["materialNoSignal"] = new Material { name = "no signal" },
            ["screenRenderer"] = screen,
            ["textCamName"] = label,
        };
        foreach (var field in fields)
        {
            typeof(DalvatoItemMonitor).GetField(field.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(item, field.Value);
        }
    }

    public void Place()
    {
        GameObject item = new GameObject("camera item " + (placed.Count + 1));
        item.AddComponent<DalvatoItemCamera>().viewPoint = Child(item, item.name + " view").transform;
        placed.Add(item);
    }

    /// <summary>
    /// Carries out one command, runs half a second of frames and gives the monitor's screen.
    /// </summary>
    public string Do(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string argument = words.ElementAtOrDefault(1);
        switch (words.FirstOrDefault())
        {
            case "toggle": toggle.toggleState = !toggle.toggleState; break;
            case "place": Place(); break;
            case "store": Move(Placed(argument), Away); break;
            case "unstore": Move(Placed(argument), -Away); break;
            case "break": UnityEngine.Object.Destroy(Placed(argument).gameObject); break;
            case "die": Head(argument).localPosition = GameObject.Find(argument).transform.position; break;
            case "revive": Head(argument).localPosition = new Vector3(0, Away, 0); break;
            case "wait": Engine.Run(float.Parse(argument, CultureInfo.InvariantCulture)); break;
            default: return "commands: toggle, place, store K, unstore K, break K, die NAME, revive NAME, wait S";
        }
        Engine.Run(0.5f);
        return Screen();
    }

    /// <summary>
    /// The label, the screen's material, where the monitor camera hangs, its local position and near plane.
    /// </summary>
    public string Screen()
    {
        Transform camera = monitorCamera.transform;
        return label.text + " | " + screen.material.name + " | under " + camera.parent.gameObject.name
            + " at " + camera.localPosition + ", near " + monitorCamera.nearClipPlane.ToString(CultureInfo.InvariantCulture);
    }

    private Transform Placed(string k) => placed[int.Parse(k) - 1].transform;

    private static Transform Head(string name) => GameObject.Find(name + " death head").transform;

    private static void Move(Transform transform, float up)
    {
        transform.localPosition += new Vector3(0, up, 0);
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }
}
