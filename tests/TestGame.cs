using Agents;
using AIGraph;
using Enemies;
using GameData;
using Player;
using RebellionCore;
using SNetwork;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Harmony patches and the plug-in's statics are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rebellion.Tests;

/// <summary>
/// The host's part for the tests: one game for the whole run, loaded and started as the example does.
/// </summary>
public static class TestGame
{
    public static readonly StringWriter Log = new();
    public static readonly AIG_CourseNode Node = new();
    public static readonly PlayerAgent Player = new() { name = "Player 1" };
    public static StartMainGame Game;

    public static void Start()
    {
        if (Game != null) return;
        Console.SetOut(Log);
        foreach (var id in new uint[] { 6, 7, 9, 10, 21, 22, 24, 25, 26, 27 })
            MusicStateDataBlock.AddBlock(new MusicStateDataBlock() { persistentID = id });
        EnemyDataBlock.AddBlock(new EnemyDataBlock() { persistentID = 20, name = "Runner" });
        SurvivalWaveSettingsDataBlock.AddBlock(new SurvivalWaveSettingsDataBlock() { persistentID = 3, name = "Steady" });
        SurvivalWavePopulationDataBlock.AddBlock(new SurvivalWavePopulationDataBlock() { persistentID = 5, name = "Mixed" });
        Player.CourseNode = Node;
        PlayerManager.m_localPlayerAgent = Player;
        PlayerManager.PlayerAgentsInLevel.Add(Player);
        PlayerVoiceManager.Current.m_playerVoices[0] = new PlayerVoice();
        SNet.IsMaster = true;
        FocusStateManager.CurrentState = eFocusState.FPS;
        InputMapper.Current.m_currentState = eFocusState.FPS;
        Camera.main = new GameObject().AddComponent<Camera>();

        new RebellionCoreEntry().Load();
        Game = new GameObject().AddComponent<StartMainGame>();
        Frames(2);
    }

    public static int Mark => Log.GetStringBuilder().Length;

    public static string LogSince(int mark) => Log.GetStringBuilder().ToString(mark, Mark - mark);

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.RunFrame();
    }

    public static void Seconds(float seconds)
    {
        for (var end = Time.time + seconds; Time.time < end;) EngineLoop.RunFrame();
    }

    public static EnemyAgent Spawn(uint id, float x, float z, AgentMode mode = AgentMode.Agressive, AIG_CourseNode node = null)
    {
        return EnemyAllocator.Current.SpawnEnemy(id, node ?? Node, mode, new Vector3(x, 0f, z), default, null, -1);
    }

    /// <summary>Takes every spawned enemy out of the level, so that a test starts from an empty one.</summary>
    public static void ClearLevel()
    {
        foreach (var enemy in EnemyAllocator.Current.m_spawned) UnityEngine.Object.Destroy(enemy.gameObject);
        EnemyAllocator.Current.m_spawned.Clear();
        Node.m_enemiesInNode.Clear();
        Frames(1);
    }

    /// <summary>Clicks the centre of the button that the last GUI pass drew with this text.</summary>
    public static void ClickButton(string text)
    {
        var rect = GUI.Drawn.Last(c => c.Kind == "Button" && c.Text == text).Rect;
        EngineLoop.Click(rect.x + rect.width / 2f, rect.y + rect.height / 2f);
        EngineLoop.RunFrame();
    }
}
