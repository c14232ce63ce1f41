/*
 * Tests for the Rebellion managers, run against a simulated game. Each test spawns enemies,
 * changes drama, game or player state, and then advances frames or seconds. It then checks what
 * the music machine posted or switched, which data blocks its states hold, the enemy counts, the
 * noises made, and how items are placed. The music machine and its recorded lists are static and
 * shared, so a test clears a list before it reads it. Tests that change a global value (music
 * state, master flag, forced drama state) set it back at the end, some inside finally blocks, so
 * the next test starts from the default.
 */
using Agents;
using Enemies;
using HarmonyLib;
using LevelGeneration;
using Player;
using Rebellion.Comp;
using Rebellion.CoreManager.Managers;
using SNetwork;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests;

public class ManagerTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the game is started and the level cleared
    /// before each one.
    /// </summary>
    public ManagerTests()
    {
        TestGame.Start();
        TestGame.ClearLevel();
    }

    static MUS_Machine Machine => MusicManager.Machine;

    /// <summary>
    /// The order matters: the tier assertions compare Block values against expected arrays in
    /// exactly this order.
    /// </summary>
    static readonly MUS_State[] TierStates = { MUS_State.CombatActive, MUS_State.CombatHidden, MUS_State.EncounterActive,
        MUS_State.EncounterHidden, MUS_State.IntentionalCombatHidden, MUS_State.IntentionalCombatActive };

    /// <summary>
    /// Reads m_dataBlock without a null check, so it is only called after an update has assigned
    /// blocks; the throttle test uses ?. where a block may not be set yet.
    /// </summary>
    static uint Block(MUS_State state) => Machine.GetState((int)state).m_dataBlock.persistentID;

    /// <summary>Runs frames until the music manager's next 4 s update has posted its event.</summary>
    static uint NextCombatPost()
    {
        // Clearing first means Single only sees the post made by this update. The loop stops at
        // the first frame that posts, or after 100 frames. Single then throws if nothing was
        // posted or if that frame posted twice.
        Machine.Sound.m_posted.Clear();
        for (int i = 0; i < 100 && Machine.Sound.m_posted.Count == 0; i++) EngineLoop.RunFrame();
        return Machine.Sound.m_posted.Single();
    }

    static void SpawnAlerted(int count, float distance)
    {
        // Each enemy is placed 0.5 further along the third argument, so the enemies do not share
        // one spot. One frame then lets the managers see them.
        for (int i = 0; i < count; i++) TestGame.Spawn(20, distance, i * 0.5f);
        TestGame.Frames(1);
    }

    [Fact]
    public void CombatMusicFollowsTheAlertedEnemiesNearThePlayer()
    {
        Machine.ChangeState(MUS_State.CombatActive);
        // 21 alerted enemies 1 unit away is more than 20 and close to the player, so the event
        // switches and the top blocks (26, 27) are expected.
        SpawnAlerted(21, 1f);
        // Cleared after spawning so that only re-entries caused by the next update are recorded;
        // the machine is already in CombatActive, so that state is entered once more.
        Machine.m_enteredStates.Clear();

        Assert.Equal(1615712205u, NextCombatPost());
        Assert.Equal(26u, Block(MUS_State.CombatActive));
        Assert.Equal(27u, Block(MUS_State.EncounterHidden));
        Assert.Equal(new[] { MUS_State.CombatActive }, Machine.m_enteredStates);

        // With no alerted enemies left, the next update posts the other event and puts back the
        // base blocks.
        TestGame.ClearLevel();
        Assert.Equal(902972495u, NextCombatPost());
        Assert.Equal(6u, Block(MUS_State.CombatActive));
        Assert.Equal(22u, Block(MUS_State.IntentionalCombatActive));
        Machine.ChangeState(MUS_State.Stealth);
    }

    [Fact]
    public void CombatMusicTiersAndTheFourSecondThrottle()
    {
        // 15 alerted far away does not yet give the Medium block 24, but 16 does. So the step lies
        // between these counts.
        SpawnAlerted(15, 30f);
        Machine.m_enteredStates.Clear();
        Assert.Equal(902972495u, NextCombatPost());
        Assert.NotEqual(24u, Machine.GetState((int)MUS_State.CombatActive).m_dataBlock?.persistentID);
        SpawnAlerted(1, 30f);
        Assert.Equal(902972495u, NextCombatPost());
        Assert.Equal(new uint[] { 24, 25, 24, 25, 25, 24 }, TierStates.Select(Block));
        // The machine is not in a combat state here, so changing the tier blocks enters no state.
        Assert.Empty(Machine.m_enteredStates);

        // More than 20 alerted switches the event, but far from the player the tier stays Medium.
        SpawnAlerted(5, 30f);
        Assert.Equal(1615712205u, NextCombatPost());
        Assert.Equal(24u, Block(MUS_State.CombatActive));

        TestGame.ClearLevel();
        Assert.Equal(902972495u, NextCombatPost());
        // With zero alerted, all six states go back to their base blocks 6, 7, 9, 10, 21 and 22.
        Assert.Equal(new uint[] { 6, 7, 9, 10, 21, 22 }, TierStates.Select(Block));

        // The throttle: after a post, nothing more is posted in the next 3.9 s, and exactly one
        // post has come by 4.1 s.
        Machine.Sound.m_posted.Clear();
        TestGame.Seconds(3.9f);
        Assert.Empty(Machine.Sound.m_posted);
        TestGame.Seconds(0.2f);
        Assert.Single(Machine.Sound.m_posted);
    }

    [Fact]
    public void AnAlertedBossSwitchesToBossStyleUntilItDies()
    {
        Machine.ChangeState(MUS_State.EncounterActive);
        // Type 37 is the boss used throughout these tests; one frame is enough for it to take over
        // from EncounterActive.
        var boss = TestGame.Spawn(37, 5f, 5f);
        TestGame.Frames(1);
        Assert.IsType<MUS_CombatRegular>(Machine.m_currentState);

        Assert.Equal(656193027u, CellSound.m_states[3674381472]);
        Assert.Equal(1560169506u, Machine.Sound.m_switches[3674381472]);
        // While a boss is alerted, the EncounterActive slot holds a combat state and
        // IntentionalCombatHidden holds a plain hidden-combat state.
        Assert.IsType<MUS_CombatRegular>(Machine.GetState((int)MUS_State.EncounterActive));
        Assert.IsType<MUS_CombatHidden>(Machine.GetState((int)MUS_State.IntentionalCombatHidden));

        // Killing the boss sets the same state and switch keys to other values and restores both
        // slots, so the current state becomes the encounter state again.
        boss.Damage.InstantDead(true);
        TestGame.Frames(1);

        Assert.Equal(1214004747u, CellSound.m_states[3674381472]);
        Assert.Equal(2395677314u, Machine.Sound.m_switches[3674381472]);
        Assert.IsType<MUS_EncounterRegular>(Machine.GetState((int)MUS_State.EncounterActive));
        Assert.IsType<MUS_IntentionalCombatHidden>(Machine.GetState((int)MUS_State.IntentionalCombatHidden));
        Assert.IsType<MUS_EncounterRegular>(Machine.m_currentState);
        Machine.ChangeState(MUS_State.Stealth);
    }

    [Fact]
    public void EachEnemyIsCountedWhileAlertedAndLeavesTheCountsOnce()
    {
        var boss = TestGame.Spawn(37, 5f, 5f);
        var far = TestGame.Spawn(20, 50f, 0f);
        // The sleeper is only 1 unit away but hibernating, so it stays out of every count. Only
        // the boss at (5, 5) counts as close; the enemy at 50 does not.
        var sleeper = TestGame.Spawn(20, 1f, 0f, AgentMode.Hibernate);
        Assert.NotNull(boss.gameObject.GetComponent<EnemyMisc>());
        TestGame.Frames(2);

        // The tuple is (alerted, close to the local player, bosses).
        Assert.Equal((2, 1, 1), (EnemyManagerReb.AlertedEnemies, EnemyManagerReb.AlertEnemiesCloseToLocalPlayer, EnemyManagerReb.AlertedBosses));

        boss.Damage.InstantDead(true);
        TestGame.Frames(2);
        Assert.Equal((1, 0, 0), (EnemyManagerReb.AlertedEnemies, EnemyManagerReb.AlertEnemiesCloseToLocalPlayer, EnemyManagerReb.AlertedBosses));
        // A dead boss leaves all three counts and loses its EnemyMisc component.
        Assert.Null(boss.gameObject.GetComponent<EnemyMisc>());

        // The sleeper was never counted, so destroying it must take nothing away; the counts reach
        // exactly zero.
        Object.Destroy(far.gameObject);
        Object.Destroy(sleeper.gameObject);
        TestGame.Frames(2);
        Assert.Equal((0, 0, 0), (EnemyManagerReb.AlertedEnemies, EnemyManagerReb.AlertEnemiesCloseToLocalPlayer, EnemyManagerReb.AlertedBosses));
    }

    static int WakeAndCountNoises()
    {
        NoiseManager.m_noises.Clear();
        var enemy = TestGame.Spawn(20, 2f, 3f, AgentMode.Hibernate);
        TestGame.Frames(2);
        // Setting the wake state and aggressive mode by hand stands in for a real wake-up. No
        // noise comes within 4 frames; the room is woken only after a delay, within one second.
        enemy.Locomotion.CurrentStateEnum = ES_StateEnum.Hibernate_Wake;
        enemy.AI.Mode = AgentMode.Agressive;
        TestGame.Frames(4);
        Assert.Empty(NoiseManager.m_noises);
        TestGame.Seconds(1f);
        return NoiseManager.m_noises.Count;
    }

    [Fact]
    public void AWokenEnemyWakesTheRoomOnceOnTheMasterOnly()
    {
        Assert.Equal(1, WakeAndCountNoises());
        var noise = NoiseManager.m_noises[0];
        // One footstep noise with radius 100 is made at the spot where the enemy was spawned.
        Assert.Equal((NM_NoiseType.Footstep, 100f, new Vector3(2f, 0f, 3f)), (noise.type, noise.radiusMax, noise.position));

        // The finally block puts back the master flag even if the assertion fails, so later tests
        // still run as master.
        SNet.IsMaster = false;
        try
        {
            Assert.Equal(0, WakeAndCountNoises());
        }
        finally
        {
            SNet.IsMaster = true;
        }
    }

    [Fact]
    public void ADestroyedEnemysSoundPlayerIsRecycledOnceAfterThreeSeconds()
    {
        var enemy = TestGame.Spawn(20, 40f, 0f);
        TestGame.Frames(1);
        Object.Destroy(enemy.gameObject);

        // The sound player is recycled once between 2.9 s and 3.2 s after destruction, and 4.2 s
        // after it still only once.
        TestGame.Seconds(2.9f);
        Assert.Equal(0, enemy.Sound.m_recycled);
        TestGame.Seconds(0.3f);
        Assert.Equal(1, enemy.Sound.m_recycled);
        TestGame.Seconds(1f);
        Assert.Equal(1, enemy.Sound.m_recycled);
    }

    /// <summary>
    /// Counts calls to TriggerViolins through the Harmony postfix set up below.
    /// </summary>
    static int m_violins;
    static void CountViolins() => m_violins++;

    [Fact]
    public void AHeartbeatNearThePlayerReachesTheViolinsCue()
    {
        // CountViolins is private, so NonPublic is needed to find it for the postfix.
        new Harmony("tests.violins").Patch(AccessTools.Method(typeof(MusicManagerReb), nameof(MusicManagerReb.TriggerViolins)),
            postfix: new HarmonyMethod(typeof(ManagerTests).GetMethod(nameof(CountViolins), BindingFlags.Static | BindingFlags.NonPublic)));

        // A heartbeat 11 units away triggers the violins cue; one at 13 does not, so the count
        // stays at 1.
        new ES_Hibernate() { m_enemyAgent = TestGame.Spawn(20, 0f, 11f, AgentMode.Hibernate) }.StartBeat();
        Assert.Equal(1, m_violins);
        new ES_Hibernate() { m_enemyAgent = TestGame.Spawn(20, 0f, 13f, AgentMode.Hibernate) }.StartBeat();
        Assert.Equal(1, m_violins);
    }

    [Fact]
    public void DeathMufflesTheSoundOnlyOnAChange()
    {
        CellSound.m_globalRTPCWrites.Clear();
        TestGame.Player.Alive = false;
        // Three frames dead and three alive write the global value only twice, 50 on death and 0
        // on revival, not once per frame.
        TestGame.Frames(3);
        TestGame.Player.Alive = true;
        TestGame.Frames(3);

        Assert.Equal(new[] { (479676366u, 50f), (479676366u, 0f) }, CellSound.m_globalRTPCWrites.Select(w => (w.Key, w.Value)));
    }

    [Fact]
    public void FocusFollowsTheSettingsManager()
    {
        var settings = new CellSettingsManager();
        // The settings manager's focus callback is mirrored into the static GameIsFocused flag.
        settings.OnApplicationFocus(false);
        Assert.False(CellSettingsRebManager.GameIsFocused);
        settings.OnApplicationFocus(true);
        Assert.True(CellSettingsRebManager.GameIsFocused);
    }

    [Fact]
    public void DramaAndGameStateDriveTheMusic()
    {
        Machine.Sound.m_posted.Clear();
        DramaManager.ChangeState(DRAMA_State.ElevatorIdle, true);
        TestGame.Frames(3);
        // Each drama change posts two events in order, and later posts are appended to the earlier
        // ones.
        Assert.Equal(new[] { 1031042672u, 3564222683u }, Machine.Sound.m_posted);

        DramaManager.ChangeState(DRAMA_State.ElevatorGoingDown, true);
        TestGame.Frames(3);
        Assert.Equal(new[] { 1031042672u, 3564222683u, 1919945579u, 2221246261u }, Machine.Sound.m_posted);
        DramaManager.ChangeState(DRAMA_State.Exploration, true);

        // The game state is mapped to a switch value every frame: InLevel and Lobby give different
        // values for the same switch.
        GameStateManager.CurrentStateName = eGameStateName.InLevel;
        TestGame.Frames(1);
        Assert.Equal(344719509u, Machine.Sound.m_switches[1559867178]);
        GameStateManager.CurrentStateName = eGameStateName.Lobby;
        TestGame.Frames(1);
        Assert.Equal(344719510u, Machine.Sound.m_switches[1559867178]);
    }

    static uint VoiceAfterSync(DRAMA_State state)
    {
        // Syncs a drama state for player 0 through a fresh DramaManager, then reads that player's
        // voice switch.
        new DramaManager().DoSyncDramaState(new pDramaState() { playerID = 0, dramaState = (int)state });
        return PlayerVoiceManager.Current.m_playerVoices[0].m_sound.m_switches[1345584937];
    }

    [Fact]
    public void ASyncedCombatDramaStateSetsThatPlayersVoice()
    {
        Assert.Equal(1635194332u, VoiceAfterSync(DRAMA_State.Combat));
        Assert.Equal(1870080949u, VoiceAfterSync(DRAMA_State.Exploration));
    }

    [Fact]
    public void VoiceRangeRunsFromEncounterThroughCombatHighAndSkipsEmptySlots()
    {
        // Alert counts as calm; Encounter through CombatHigh give the combat value; ElevatorIdle
        // lies outside the range.
        Assert.Equal(1870080949u, VoiceAfterSync(DRAMA_State.Alert));
        Assert.Equal(1635194332u, VoiceAfterSync(DRAMA_State.Encounter));
        Assert.Equal(1635194332u, VoiceAfterSync(DRAMA_State.CombatHigh));
        Assert.Equal(1870080949u, VoiceAfterSync(DRAMA_State.ElevatorIdle));

        // Player 1 has no voice slot here, so the combat sync changes nothing and slot 0 keeps the
        // ElevatorIdle value.
        new DramaManager().DoSyncDramaState(new pDramaState() { playerID = 1, dramaState = (int)DRAMA_State.Combat });
        Assert.Equal(1870080949u, PlayerVoiceManager.Current.m_playerVoices[0].m_sound.m_switches[1345584937]);
    }

    [Fact]
    public void AForcedDramaStateIsAllTheGoToGettersReport()
    {
        DramaManager.CurrentStateEnum = DRAMA_State.Exploration;
        // A forced drama state overrides CurrentStateEnum in every GoTo getter. CombatLow counts
        // as combat, and Sneaking answers only GoToSneaking.
        DeveloperCommandManager.ForcedDramaState = DRAMA_State.CombatLow;
        DeveloperCommandManager.HasForcedDramaState = true;
        try
        {
            Assert.Equal((true, false, false, false, false), (DramaManager.GoToCombat, DramaManager.GoToExploration,
                DramaManager.GoToEncounter, DramaManager.GoToSneaking, DramaManager.GoToAlert));
            DeveloperCommandManager.ForcedDramaState = DRAMA_State.Sneaking;
            Assert.Equal((false, false, false, true, false), (DramaManager.GoToCombat, DramaManager.GoToExploration,
                DramaManager.GoToEncounter, DramaManager.GoToSneaking, DramaManager.GoToAlert));
        }
        finally
        {
            DeveloperCommandManager.HasForcedDramaState = false;
        }
        // Once the force is cleared, the getters follow CurrentStateEnum (Exploration) again.
        Assert.Equal((false, true), (DramaManager.GoToCombat, DramaManager.GoToExploration));
    }

    static uint BuildZone(ePickupItemType type)
    {
        // Generic item 7 lets the test tell a kept id apart from a replaced one.
        var zone = new LG_Distribute_PickupItemsPerZone() { m_pickupType = type, m_genericItemId = 7 };
        zone.Build();
        return zone.m_placedItemIds.Single();
    }

    [Fact]
    public void ItemPickUpsBecomeCommodities()
    {
        // An Item pickup is replaced by one of the ids 118 to 121; a Consumable keeps the generic
        // id.
        Assert.Contains(BuildZone(ePickupItemType.Item), new uint[] { 118, 119, 120, 121 });
        Assert.Equal(7u, BuildZone(ePickupItemType.Consumable));
    }

    [Fact]
    public void CommoditiesArePickedByWeight()
    {
        UnityEngine.Random.InitState(1234);
        var picks = Enumerable.Range(0, 6000).Select(_ => BuildZone(ePickupItemType.Item)).ToList();
        // The weights 0.2, 0.4, 0.5 and 0.1 add up to 1.2, so id 119 should make up about 0.333 of
        // the picks, between 0.313 and 0.353 of 6000. The fixed seed keeps the result repeatable.
        foreach (var (id, share) in new[] { (118u, 0.2f / 1.2f), (119u, 0.4f / 1.2f), (121u, 0.5f / 1.2f), (120u, 0.1f / 1.2f) })
            Assert.InRange(picks.Count(p => p == id) / 6000f, share - 0.02f, share + 0.02f);
    }

    [Fact]
    public void BTogglesSlowMovement()
    {
        var locomotion = new PLOC_Base();
        var mark = TestGame.Mark;
        EngineLoop.PressKey(KeyCode.B);
        TestGame.Frames(1);
        locomotion.UpdateHorizontalVelocityOnGround(4f);
        // With slow movement on, a requested speed of 4 becomes 2.6, and the toggle is logged; a
        // second B press restores the full 4.
        Assert.Equal(2.6f, locomotion.m_moveSpeed, 3);
        Assert.Contains("<<GamePlayTrailerDirector.SlowMovement -> True>>", TestGame.LogSince(mark));

        EngineLoop.PressKey(KeyCode.B);
        TestGame.Frames(1);
        locomotion.UpdateHorizontalVelocityOnGround(4f);
        Assert.Equal(4f, locomotion.m_moveSpeed);
    }
}
