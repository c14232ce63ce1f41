// The start: does the host's part and no more. It loads the plug-in as the BepInEx loader would, sets
// out a small level, starts the game, then reads lines from standard input: a key name presses that
// key for one frame, "click X Y" clicks at that screen point, "wait S" runs frames for S seconds and an
// empty line runs one frame. After each line it prints what the GUI drew.
using AIGraph;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using Enemies;
using GameData;
using LevelGeneration;
using Player;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

static class Program
{
    const float FrameTime = 0.05f;

    static void Main()
    {
        // The loader creates the class marked [BepInPlugin] and calls Load.
        var pluginType = typeof(RebellionCore.RebellionCoreEntry).Assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        ((BasePlugin)Activator.CreateInstance(pluginType)).Load();

        var node = SetOutLevel();
        new GameObject() { name = "Game" }.AddComponent<StartMainGame>();
        EngineLoop.RunFrame(FrameTime);
        EngineLoop.RunFrame(FrameTime);
        BuildLevel(node);
        PrintGui();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                EngineLoop.RunFrame(FrameTime);
            }
            else if (words[0] == "click" && words.Length == 3)
            {
                EngineLoop.Click(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                EngineLoop.RunFrame(FrameTime);
            }
            else if (words[0] == "wait" && words.Length == 2)
            {
                for (var end = Time.time + float.Parse(words[1], CultureInfo.InvariantCulture); Time.time < end;) EngineLoop.RunFrame(FrameTime);
            }
            else if (Enum.TryParse<KeyCode>(words[0], true, out var key))
            {
                EngineLoop.PressKey(key);
                EngineLoop.RunFrame(FrameTime);
            }
            else
            {
                Console.WriteLine("? " + line + " (a key name, click X Y, wait S or an empty line)");
                continue;
            }
            PrintGui();
        }
    }

    /// <summary>The data blocks, the local player as master in FPS focus, its camera, and a security
    /// door under the crosshair that the crosshair ray hits.</summary>
    static AIG_CourseNode SetOutLevel()
    {
        foreach (var id in new uint[] { 6, 7, 9, 10, 21, 22, 24, 25, 26, 27 })
            MusicStateDataBlock.AddBlock(new MusicStateDataBlock() { persistentID = id, name = "Music_" + id });
        EnemyDataBlock.AddBlock(new EnemyDataBlock() { persistentID = 20, name = "Runner" });
        EnemyDataBlock.AddBlock(new EnemyDataBlock() { persistentID = 21, name = "Brute" });
        EnemyDataBlock.AddBlock(new EnemyDataBlock() { persistentID = 37, name = "Boss" });
        SurvivalWaveSettingsDataBlock.AddBlock(new SurvivalWaveSettingsDataBlock() { persistentID = 3, name = "Steady" });
        SurvivalWavePopulationDataBlock.AddBlock(new SurvivalWavePopulationDataBlock() { persistentID = 5, name = "Mixed" });

        var node = new AIG_CourseNode();
        var player = new PlayerAgent() { name = "Player 1", CourseNode = node };
        PlayerManager.m_localPlayerAgent = player;
        PlayerManager.PlayerAgentsInLevel.Add(player);
        PlayerManager.PlayerAgentsInLevel.Add(new PlayerAgent() { name = "Player 2", CourseNode = node, Position = new Vector3(2f, 0f, 0f) });
        PlayerVoiceManager.Current.m_playerVoices[0] = new PlayerVoice();
        SNetwork.SNet.IsMaster = true;
        FocusStateManager.CurrentState = eFocusState.FPS;
        InputMapper.Current.m_currentState = eFocusState.FPS;
        InputMapper.Current.m_mouseLocked = true;
        InputMapper.Current.m_playerHasFocus = true;
        GameStateManager.CurrentStateName = eGameStateName.InLevel;

        Camera.main = new GameObject() { name = "Camera" }.AddComponent<Camera>();
        var door = new GameObject() { name = "Security Door" };
        door.transform.position = new Vector3(0f, 0f, 10f);
        door.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 0.5f);
        door.AddComponent<LG_SecurityDoor>();
        player.FPSCamera.CameraRayObject = door;
        return node;
    }

    /// <summary>Level generation after the game has started: the pick-up zones and a few sleeping enemies.</summary>
    static void BuildLevel(AIG_CourseNode node)
    {
        new LG_Distribute_PickupItemsPerZone() { m_pickupType = ePickupItemType.Item }.Build();
        new LG_Distribute_PickupItemsPerZone() { m_pickupType = ePickupItemType.Consumable, m_genericItemId = 30 }.Build();
        EnemyAllocator.Current.SpawnEnemy(20, node, Agents.AgentMode.Hibernate, new Vector3(3f, 0f, 6f), default, null, -1);
        EnemyAllocator.Current.SpawnEnemy(21, node, Agents.AgentMode.Hibernate, new Vector3(-4f, 0f, 8f), default, null, -1);
        EnemyAllocator.Current.SpawnEnemy(37, node, Agents.AgentMode.Hibernate, new Vector3(0f, 0f, 25f), default, null, -1);
    }

    static void PrintGui()
    {
        foreach (var control in GUI.Drawn) Console.WriteLine("  GUI " + control);
    }
}
