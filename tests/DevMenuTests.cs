/*
 * Tests for the developer menu that drive it the way a player would. Each test presses F1 or
 * clicks buttons by their drawn text through the engine loop, then checks what the last repaint
 * drew in GUI.Drawn and what the stub game objects recorded. Game state such as the master flag,
 * focus, the Mastermind events, the players list, the course links and the drama state is static
 * and shared by all tests. So a test that changes it puts it back, or clears it, before it ends,
 * or later tests would see the leftovers.
 */
using AIGraph;
using Enemies;
using LevelGeneration;
using Player;
using Rebellion.Comp;
using Rebellion.CoreManager.Managers;
using Rebellion.Utilities.Dev;
using SNetwork;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests;

public class DevMenuTests
{
    public DevMenuTests()
    {
        TestGame.Start();
        TestGame.ClearLevel();
        // A menu still open from an earlier test is closed first, so the F1 below always opens it
        // fresh at the root, Debug Menu.
        if (CellMenuViewer.Enabled) PressF1();
        PressF1();
    }

    static void PressF1()
    {
        // The key counts as down only in the frame that follows, so each press needs its own
        // RunFrame.
        EngineLoop.PressKey(KeyCode.F1);
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// Matches whole text only, and only among controls from the latest repaint pass.
    /// </summary>
    static bool Shows(string text) => GUI.Drawn.Any(c => c.Text == text);

    // CellNodeMenu draws its name as the one 40-high label above its view area.
    static string MenuTitle => GUI.Drawn.Single(c => c.Kind == "Label" && c.Rect.height == 40f).Text;

    [Fact]
    public void F1OpensTheMenuOnlyOnTheMasterInFPSFocusAndClosingRestoresTheFocus()
    {
        Assert.True(CellMenuViewer.Enabled);
        // While the menu is open, the cursor is freed and the player's input focus is dropped, and
        // the FPS focus is remembered for closing.
        Assert.Equal((true, CursorLockMode.None, eFocusState.None, false), (Cursor.visible, Cursor.lockState, InputMapper.Current.m_currentState, InputMapper.Current.m_mouseLocked));
        Assert.Equal(eFocusState.FPS, CellMenuViewer.LastFocusState);
        TestGame.ClickButton("Spawn Enemies");
        Assert.Equal("Spawn Enemy On CrossHair", MenuTitle);

        PressF1();
        Assert.False(CellMenuViewer.Enabled);
        Assert.Equal((false, CursorLockMode.Locked, eFocusState.FPS, true, true), (Cursor.visible, Cursor.lockState,
            InputMapper.Current.m_currentState, InputMapper.Current.m_mouseLocked, InputMapper.Current.m_playerHasFocus));
        // With the menu closed, the only thing drawn is the one drama and music status line.
        Assert.Equal("Drama : " + DramaManager.CurrentStateEnum + " (0)\nMusic : " + MusicManager.CurrentState(), GUI.Drawn.Single().Text);

        // F1 must do nothing off the master or outside FPS focus. Both are put back at once,
        // because the constructor's F1 in later tests needs them to open the menu.
        SNet.IsMaster = false;
        PressF1();
        SNet.IsMaster = true;
        FocusStateManager.CurrentState = eFocusState.None;
        PressF1();
        FocusStateManager.CurrentState = eFocusState.FPS;
        Assert.False(CellMenuViewer.Enabled);

        // Reopening starts at the root, not at the child menu that was open when the menu closed.
        PressF1();
        Assert.Equal("Debug Menu", MenuTitle);
    }

    [Fact]
    public void EachChildMenuHasOneBackToTheMenuThatHoldsIt()
    {
        // Each case is a click path from the root, the title it should reach and the title that
        // Back should return to.
        foreach (var (path, title, back) in new[] {
            (new[] { "Spawn Enemy Wave" }, "Spawn Enemy Wave Menu", "Debug Menu"),
            (new[] { "Spawn Enemies" }, "Spawn Enemy On CrossHair", "Debug Menu"),
            (new[] { "Spawn Enemy Wave", "Settings : " }, "Select Wave Settings", "Spawn Enemy Wave Menu"),
            (new[] { "Spawn Enemy Wave", "Population : " }, "Select Wave Population", "Spawn Enemy Wave Menu") })
        {
            // Close and reopen so every path starts from the root.
            PressF1();
            PressF1();
            // Matched by prefix, because the settings and population buttons carry the current
            // pick after the prefix, as in "Settings : 0 None".
            foreach (var button in path) TestGame.ClickButton(GUI.Drawn.First(c => c.Text.StartsWith(button)).Text);
            Assert.Equal(title, MenuTitle);
            Assert.Single(GUI.Drawn, c => c.Text == "Back");
            TestGame.ClickButton("Back");
            Assert.Equal(back, MenuTitle);
        }
    }

    [Fact]
    public void KillAllEnemiesKillsThoseReachableFromThePlayer()
    {
        var linked = new AIG_CourseNode();
        TestGame.Node.m_links.Add(linked);
        // near sits in the spawn helper's default node, beyond sits one link away from
        // TestGame.Node, and apart sits in a node with no links.
        var near = TestGame.Spawn(20, 3f, 3f);
        var beyond = TestGame.Spawn(20, 3f, 30f, node: linked);
        var apart = TestGame.Spawn(20, 3f, 60f, node: new AIG_CourseNode());
        TestGame.Frames(1);
        // One frame is enough for all three spawned enemies to count as alerted.
        Assert.Equal(3, EnemyManagerReb.AlertedEnemies);

        TestGame.ClickButton("Kill all enemies!");
        TestGame.Frames(1);
        // The link is removed so that TestGame.Node is unlinked again for later tests.
        TestGame.Node.m_links.Clear();

        // Only enemies in nodes reachable from the player die, so apart, in the unlinked node,
        // lives and stays the one alerted enemy.
        Assert.Equal((false, false, true), (near.Alive, beyond.Alive, apart.Alive));
        Assert.Equal(1, EnemyManagerReb.AlertedEnemies);
    }

    [Fact]
    public void OpenDoorForcesASecurityDoorOnTheCrosshairOrItsParentsElseOpensAWeakDoor()
    {
        var security = new GameObject().AddComponent<LG_SecurityDoor>();
        var weak = new GameObject().AddComponent<LG_WeakDoor>();
        var panel = new GameObject();
        // Hierarchy panel, then weak door, then security door; the crosshair object is the panel,
        // which has no door of its own.
        panel.transform.parent = weak.transform;
        weak.transform.parent = security.transform;
        TestGame.Player.FPSCamera.CameraRayObject = panel;

        TestGame.ClickButton("Open Door!");
        // The parent search prefers the security door and leaves the weak door untouched.
        Assert.Equal((true, false), (security.m_forcedOpen, weak.m_isOpen));

        // Once the security door is no longer reachable from the panel, the weak door is toggled
        // instead; a second click would close it again.
        weak.transform.parent = null;
        TestGame.ClickButton("Open Door!");
        Assert.True(weak.m_isOpen);
        TestGame.Player.FPSCamera.CameraRayObject = null;
    }

    [Fact]
    public void GiveAllSuppliesGivesEveryPlayerAmmoHealthAndDisinfection()
    {
        var other = new PlayerAgent() { name = "Player 2" };
        PlayerManager.PlayerAgentsInLevel.Add(other);
        TestGame.ClickButton("Give all Supplies to players!");
        // The extra player is removed right after the click so later tests see only
        // TestGame.Player in the level.
        PlayerManager.PlayerAgentsInLevel.Remove(other);

        foreach (var player in new[] { TestGame.Player, other })
            Assert.True(player.m_ammoStandard > 0 && player.m_ammoSpecial > 0 && player.m_ammoTool > 0 && player.m_health > 0 && player.m_disinfection > 0);
    }

    [Fact]
    public void FreeCamTogglesFreeFlight()
    {
        // Compared with the starting value, since free flight is static and may carry over from
        // another test.
        var before = FocusStateManager.m_freeflight;
        TestGame.ClickButton("Free Cam");
        Assert.NotEqual(before, FocusStateManager.m_freeflight);
        TestGame.ClickButton("Free Cam");
        Assert.Equal(before, FocusStateManager.m_freeflight);
    }

    [Fact]
    public void DisableAllWavesStopsOnlyTheWaves()
    {
        var wave = new SurvivalWave();
        var other = new MastermindEvent();
        Mastermind.Current.m_events.AddRange(new[] { wave, other });
        TestGame.ClickButton("Disable all enemy waves.");
        // Cleared at once so the Single check in the wave test sees only its own wave.
        Mastermind.Current.m_events.Clear();

        Assert.Equal((false, true), (wave.m_running, other.m_running));
    }

    [Fact]
    public void AWaveSpawnsOnlyOnceSettingsAndPopulationArePicked()
    {
        TestGame.ClickButton("Spawn Enemy Wave");
        // Neither settings nor population is picked yet, so this click, and the one after picking
        // settings only, must add no event.
        TestGame.ClickButton("Spawn Wave!");
        TestGame.ClickButton("Settings : 0 None");
        TestGame.ClickButton("3 : Steady");
        Assert.True(Shows("Settings : 3 Steady"));
        TestGame.ClickButton("Spawn Wave!");
        Assert.Empty(Mastermind.Current.m_events);

        TestGame.ClickButton("Population : 0 None");
        TestGame.ClickButton("5 : Mixed");
        Assert.True(Shows("Population : 5 Mixed"));
        var sliders = GUI.Drawn.Where(c => c.Kind == "Slider").Select(c => c.Rect).ToList();
        // Each click needs its own frame, because EngineLoop keeps only one pending click, and a
        // later Click before RunFrame would replace it.
        EngineLoop.Click(sliders[0].x + sliders[0].width * 0.25f, sliders[0].y + 1f);
        EngineLoop.RunFrame();
        EngineLoop.Click(sliders[1].x + sliders[1].width * 0.75f, sliders[1].y + 1f);
        EngineLoop.RunFrame();
        TestGame.ClickButton("Spawn Wave!");

        var wave = (SurvivalWave)Mastermind.Current.m_events.Single();
        Mastermind.Current.m_events.Clear();
        Assert.Equal((3, 5), (wave.m_settingsID, wave.m_populationID));
        Assert.Equal((150f, 50f), (wave.m_spawnDelay, wave.m_areaDistance));
    }

    [Fact]
    public void SpawnEnemiesSpawnsOnTheCrosshairObjectElseWhereTheRayHits()
    {
        var wall = new GameObject();
        wall.transform.position = new Vector3(0f, 0f, 10f);
        // A 4 by 4 by 1 box centred at z 10 has its near face at z 9.5, where the camera ray from
        // the first click hits it.
        wall.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 1f);
        TestGame.ClickButton("Spawn Enemies");

        TestGame.ClickButton("20 : Runner");
        TestGame.Player.FPSCamera.CameraRayObject = wall;
        // With a crosshair object set, the enemy goes to that object's own position, z 10, not to
        // the ray hit.
        TestGame.ClickButton("20 : Runner");
        TestGame.Player.FPSCamera.CameraRayObject = null;
        // With the wall destroyed and no crosshair object, the ray hits nothing, so the third
        // click spawns no enemy and the count stays 2.
        Object.Destroy(wall);

        var spawned = EnemyAllocator.Current.m_spawned;
        Assert.Equal(new[] { new Vector3(0f, 0f, 9.5f), new Vector3(0f, 0f, 10f) }, spawned.Select(e => e.Position));
        Assert.All(spawned, e => Assert.Equal(20u, e.EnemyDataID));
        Assert.All(spawned, e => Assert.NotNull(e.gameObject.GetComponent<EnemyMisc>()));
        TestGame.ClickButton("20 : Runner");
        Assert.Equal(2, spawned.Count);
    }

    [Fact]
    public void GodModePrintMaterialsTestDialogAndForcedDramaStates()
    {
        TestGame.ClickButton("God Mode");
        Assert.True(TestGame.Player.Damage.m_godMode);
        TestGame.ClickButton("God Mode");

        // Only log lines written after this mark are checked, so output from other tests cannot
        // satisfy the asserts.
        var mark = TestGame.Mark;
        // A bare object with no EnemyAgent, so the first print must report that no enemy was
        // found.
        TestGame.Player.FPSCamera.CameraRayObject = new GameObject();
        TestGame.ClickButton("Print Materials");
        var enemy = TestGame.Spawn(20, 0f, 5f);
        enemy.MaterialHandler.m_materialRefs.Add(new MaterialRef() { m_material = new Material() { name = "Skin" } });
        TestGame.Player.FPSCamera.CameraRayObject = enemy.gameObject;
        TestGame.ClickButton("Print Materials");
        TestGame.Player.FPSCamera.CameraRayObject = null;
        var log = TestGame.LogSince(mark);
        Assert.Contains("Couldn't get enemyAgent!", log);
        Assert.Contains("Runner Materials...", log);
        Assert.Contains("\tMaterial : Skin", log);

        PlayerDialogManager.m_forcedDialogs.Clear();
        TestGame.ClickButton("Test Dialog");
        Assert.Equal(new uint[] { 107 }, PlayerDialogManager.m_forcedDialogs);

        TestGame.ClickButton("Force Drama State : Combat");
        // While the drama state is forced to Combat, the combat check reads true and the
        // exploration check reads false.
        Assert.Equal((DRAMA_State.Combat, true, true, false), (DramaManager.CurrentStateEnum, DeveloperCommandManager.HasForcedDramaState,
            DramaManager.GoToCombat, DramaManager.GoToExploration));
        TestGame.ClickButton("Unforce Drama State");
        Assert.False(DeveloperCommandManager.HasForcedDramaState);
        // The static drama state is reset to Exploration for the tests that follow.
        DramaManager.ChangeState(DRAMA_State.Exploration, false);
    }
}
