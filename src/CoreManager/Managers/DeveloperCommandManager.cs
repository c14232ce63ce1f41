/*
 * Developer tools. Start builds the dev menus through MainDevMenu and fills them with buttons for
 * cheats, enemy spawning, wave control and drama state forcing. Forcing a state sets static flags
 * that Harmony postfixes on DramaManager's GoTo getters read, so only the forced state's getters
 * return true until it is unforced. F1 opens the menu viewer only on the network master in
 * first-person focus, while OnGUI draws the drama, tension and music readout every frame.
 */
using System;
using UnityEngine;
using Rebellion.Utilities.Dev;
using GameData;
using Agents;
using AIGraph;
using Il2CppInterop.Runtime;
using Enemies;
using Player;
using Rebellion.Utilities;
using Rebellion.Utilities.DevCellMenus;
using HarmonyLib;

namespace Rebellion.CoreManager.Managers;

public class DeveloperCommandManager : GameManagerRebBase
{
    private MainDevMenu m_mainDevMenu;
    private ushort m_rootEventID;
    private CellNode m_spawnEnemyWaveSettingsNode;

    private GUIStyle m_debugStyle;
    /// <summary>
    /// Static so the static postfixes can read it. While it is false, every patched getter keeps
    /// the game's own result.
    /// </summary>
    public static bool HasForcedDramaState;
    public static DRAMA_State ForcedDramaState;

    private RebPatcher<DeveloperCommandManager> m_patcher;

    /// <summary>
    /// Il2CppInterop component types need this pointer constructor so the runtime can wrap native
    /// instances.
    /// </summary>
    public DeveloperCommandManager(IntPtr pointer) : base(pointer)
    {
    }

    private void Start()
    {
        m_debugStyle = new GUIStyle();
        m_debugStyle.normal.textColor = Color.white;
        m_debugStyle.fontSize = 15;
        SetupNodes();

        m_patcher = new RebPatcher<DeveloperCommandManager>();

        // Postfixes the static getter of each GoTo property so the methods below can overwrite the
        // value it returns.
        m_patcher.Patch<DramaManager>(nameof(DramaManager.GoToCombat), HarmonyPatchType.Postfix, MethodType.Getter,
            System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
        m_patcher.Patch<DramaManager>(nameof(DramaManager.GoToEncounter), HarmonyPatchType.Postfix, MethodType.Getter,
            System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
        m_patcher.Patch<DramaManager>(nameof(DramaManager.GoToExploration), HarmonyPatchType.Postfix, MethodType.Getter,
            System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
        m_patcher.Patch<DramaManager>(nameof(DramaManager.GoToSneaking), HarmonyPatchType.Postfix, MethodType.Getter,
            System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
        m_patcher.Patch<DramaManager>(nameof(DramaManager.GoToAlert), HarmonyPatchType.Postfix, MethodType.Getter,
            System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

    }

    /// <summary>
    /// While a state is forced, returns true for any of the three combat variants. For example,
    /// forcing CombatHigh still makes GoToCombat true while GoToAlert returns false.
    /// </summary>
    private static void DramaManager__GoToCombat__Postfix(ref bool __result)
    {
        if (HasForcedDramaState)
        {
            __result = DramaStateIsForced(DRAMA_State.Combat)
                || DramaStateIsForced(DRAMA_State.CombatLow)
                || DramaStateIsForced(DRAMA_State.CombatHigh);
        }
    }

    /// <summary>
    /// Like the other GoTo postfixes, this overrides the getter only while a state is forced, so
    /// forcing any non-Alert state makes it report false.
    /// </summary>
    private static void DramaManager__GoToAlert__Postfix(ref bool __result)
    {
        if(HasForcedDramaState)
        {
            __result = DramaStateIsForced(DRAMA_State.Alert);
        }
    }

    private static void DramaManager__GoToEncounter__Postfix(ref bool __result)
    {
        if (HasForcedDramaState)
        {
            __result = DramaStateIsForced(DRAMA_State.Encounter);
        }
    }

    private static void DramaManager__GoToExploration__Postfix(ref bool __result)
    {
        if (HasForcedDramaState)
        {
            __result = DramaStateIsForced(DRAMA_State.Exploration);
        }
    }

    private static void DramaManager__GoToSneaking__Postfix(ref bool __result)
    {
        if (HasForcedDramaState)
        {
            __result = DramaStateIsForced(DRAMA_State.Sneaking);
        }
    }

    /// <summary>
    /// The HasForcedDramaState check repeats the callers' guard, so this is false whenever nothing
    /// is forced.
    /// </summary>
    private static bool DramaStateIsForced(DRAMA_State state)
    {
        return HasForcedDramaState && ForcedDramaState == state;
    }

    /// <summary>
    /// Sets the flags first, so the getters already report the forced state. ChangeState is skipped
    /// when the game is already in that state.
    /// </summary>
    private void ForceDramaState(DRAMA_State state)
    {
        HasForcedDramaState = true;
        ForcedDramaState = state;

        if(DramaManager.CurrentStateEnum != state)
        {
            DramaManager.ChangeState(state, true);
        }

        RebLogger.Current.LogMessage("<<Forcing Drama State -> " + state + ">>>");
    }

    /// <summary>
    /// Only clears the flag. The game's current drama state is left as it is, and the getters go
    /// back to their own results.
    /// </summary>
    private void UnForceDramaState()
    {
        HasForcedDramaState = false;
        RebLogger.Current.LogMessage("<<Unforcing Drama State>>");
    }

    /// <summary>
    /// Has to follow m_mainDevMenu.Init, because GetCellNodeMenu returns null for any menu Init has
    /// not created.
    /// </summary>
    private void SetupNodes()
    {
        m_mainDevMenu = new();
        m_mainDevMenu.Init();

        var mainMenu = m_mainDevMenu.GetCellNodeMenu(CellNodeMenuType.Main);

        mainMenu.AddCellNode(new CellNodeButton()
        {
            Name = "KillAllEnemies",
            Title = "Kill all enemies!",
            Description = "This button will kill all the enemies",
            OnButtonAction = KillAllEnemies,
        });

        mainMenu.AddCellNode(new CellNodeButton()
        {
            Name = "OpenDoor",
            Title = "Open Door!",
            Description = "Open the door on crosshair?",
            OnButtonAction = OpenSecurityDoor
        });

        mainMenu.AddCellNode(new CellNodeButton()
        {
            Name = "GiveAllSupllies",
            Title = "Give all Supplies to players!",
            Description = "Refull Ammo, Tool, Heath, and Disinfection",
            OnButtonAction = () =>
            {
                // Gives each player in the level the same large fixed amounts of ammo, health and
                // disinfection in one press.
                foreach(var player in PlayerManager.PlayerAgentsInLevel) 
                {
                    player.GiveAmmoRel(player, 10000000f, 100000f, 10000f);
                    player.GiveHealth(player, 1000f);
                    player.GiveDisinfection(player, 1000f);
                }
            }
        });

        mainMenu.AddCellNode(new CellNodeButton()
        {
            Name = "FreeCam",
            Title = "Free Cam",
            OnButtonAction = ToggleFreeCam
        });

        mainMenu.AddCellNode(new CellNodeButton()
        {
            Name = "DisableAllWaves",
            Title = "Disable all enemy waves.",
            OnButtonAction = DisableEnemyWaves,
        });

        mainMenu.AddCellNode(new CellNodeButton()
        {
            Name = "GodMode",
            Title = "God Mode",
            OnButtonAction = GodMode
        });

        mainMenu.AddCellNode(new CellNodeButton()
        {
            Name = "PrintMaterials",
            Title = "Print Materials",
            Description = "Log the materials of the enemy on crosshair",
            OnButtonAction = PrintMaterials
        });

        mainMenu.AddCellNode(new CellNodeButton()
        {
            Name = "TestDialog",
            Title = "Test Dialog",
            OnButtonAction = TestDialog
        });

        // One button per drama state that the patched GoTo getters report.
        foreach (var state in new[] { DRAMA_State.Exploration, DRAMA_State.Sneaking, DRAMA_State.Alert, DRAMA_State.Encounter,
            DRAMA_State.Combat, DRAMA_State.CombatLow, DRAMA_State.CombatHigh })
        {
            // foreach gives each iteration its own state variable, so each lambda forces the state
            // its button names.
            mainMenu.AddCellNode(new CellNodeButton()
            {
                Name = "Force" + state,
                Title = "Force Drama State : " + state,
                OnButtonAction = () => ForceDramaState(state)
            });
        }

        mainMenu.AddCellNode(new CellNodeButton()
        {
            Name = "UnForceDramaState",
            Title = "Unforce Drama State",
            OnButtonAction = UnForceDramaState
        });


        {
            // MainDevMenu.Init creates the wave menu's selectors and sliders; this only adds the
            // button that reads them.
            var menu = m_mainDevMenu.GetCellNodeMenu(CellNodeMenuType.SpawnEnemyWave);
            menu.AddCellNode(new CellNodeButton()
            {
                Name = "SpawnWave",
                Title = "Spawn Wave!",
                OnButtonAction = () => SpawnEnemyWave(),
            });
        }

        var spawnEnemiesMenu = m_mainDevMenu.GetCellNodeMenu(CellNodeMenuType.SpawnEnemies);

        // Adds one button per enemy data block, labelled with its persistent ID and name. Each
        // lambda captures its own block, so each button spawns that block's ID.
        foreach (var enemyDataBlock in EnemyDataBlock.GetAllBlocks())
        {
            spawnEnemiesMenu.AddCellNode(new CellNodeButton()
            {
                Title = enemyDataBlock.persistentID + " : " + enemyDataBlock.name,
                Name = enemyDataBlock.persistentID + " : " + enemyDataBlock.name,
                OnButtonAction = () => SpawnEnemyOnCrosshair(enemyDataBlock.persistentID)
            });
        }
    }

    private void TestDialog()
    {
        if (!PlayerManager.TryGetLocalPlayerAgent(out PlayerAgent player)) return;

        PlayerDialogManager.WantToStartDialogForced(107, player);
    }

    private void ToggleFreeCam()
    {
        FocusStateManager.ToggleFreeflight();
    }
    /// <summary>
    /// Does nothing until both a wave settings block and a population block have been picked, since
    /// both IDs start at 0. The sliders are looked up by the names MainDevMenu gives them, so
    /// renaming either there makes its cast here null.
    /// </summary>
    private void SpawnEnemyWave()
    {
        if (m_mainDevMenu.WaveSettingsID == 0 || m_mainDevMenu.WavePopulationID == 0) return;

        var menu = m_mainDevMenu.GetCellNodeMenu(CellNodeMenuType.SpawnEnemyWave);

        var spawnWaveDelayNode = menu.GetCellNode("SpawnDelay") as CellNodeSlider;
        var spawnWaveAreaDistanceNode = menu.GetCellNode("AreaDistance") as CellNodeSlider;

        SurvivalWave.Spawn(spawnWaveDelayNode.Val, spawnWaveAreaDistanceNode.Val, SurvivalWaveSpawnType.InFrontOfFarPlayer,
            PlayerManager.GetLocalPlayerAgent().CourseNode, (ushort)m_mainDevMenu.WaveSettingsID,
            (ushort)m_mainDevMenu.WavePopulationID, m_rootEventID, true, false, default);
    }

    /// <summary>
    /// Casts a ray up to 1000 units from the screen centre and spawns nothing if it hits nothing.
    /// The centre uses integer division, e.g. a width of 1921 gives x = 960.
    /// </summary>
    private void SpawnEnemyOnCrosshair(uint enemyID)
    {
        if (Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0)), out var hit, 1000f))
        {
           var localPlayer = PlayerManager.GetLocalPlayerAgent();

            var position = hit.point;
            // Resets the allocator's spawn allowance before each spawn.
            EnemyAllocator.ResetAllowedToSpawn();

            // When the player's camera has a ray object, that object's position replaces the hit
            // point as the spawn position.
            if(localPlayer != null && localPlayer.FPSCamera.CameraRayObject != null)
            {
                position = localPlayer.FPSCamera.CameraRayObject.transform.position;
            }
            
            // Spawns the enemy hibernating in the local player's course node, using the player's
            // rotation.
            EnemyAllocator.Current.SpawnEnemy(enemyID, PlayerManager.GetLocalPlayerAgent().CourseNode, AgentMode.Hibernate,
                position, PlayerManager.GetLocalPlayerAgent().Rotation, null, -1);
        }
    }

    private void SetBreathingIntensity(uint switchID)
    {
        var player = PlayerManager.GetLocalPlayerAgent();
        player.Breathing.m_sfxBreathe.Post(806170108u, true);
        player.Breathing.m_sfxBreathe.SetSwitch(1197021888u, switchID);
    }

    /// <summary>
    /// Kills the enemies that GetReachableEnemiesInNodes returns from the local player's node,
    /// skipping null or already dead entries. Nothing happens without a local player or course
    /// node.
    /// </summary>
    private void KillAllEnemies()
    {

        if (!PlayerManager.TryGetLocalPlayerAgent(out PlayerAgent player)) return;
        if (player.CourseNode == null) return;

        foreach (var agent in AIG_CourseGraph.GetReachableEnemiesInNodes(player.CourseNode, 4))
        {
            if (agent == null) continue;
            if (!agent.Alive) continue;

            agent.Damage.InstantDead(true);
        }
    }

    /// <summary>
    /// Calls the game's toggle, so each press flips the current god mode setting.
    /// </summary>
    private void GodMode()
    {
        if (!PlayerManager.TryGetLocalPlayerAgent(out PlayerAgent player)) return;

        player.Damage.ToggleGodMode();
    }

    /// <summary>
    /// Looks for an EnemyAgent on the object under the crosshair, then on its parents, so hitting a
    /// child collider still finds the enemy. Logs an error and stops if there is no agent or
    /// MaterialHandler.
    /// </summary>
    private void PrintMaterials()
    {
        if (!PlayerManager.TryGetLocalPlayerAgent(out PlayerAgent player)) return;
        if (player.FPSCamera == null) return;
        if (player.FPSCamera.CameraRayObject == null) return;

        var enemyAgent = player.FPSCamera.CameraRayObject.GetComponent<EnemyAgent>();
        if(enemyAgent == null) enemyAgent = player.FPSCamera.CameraRayObject.GetComponentInParent<EnemyAgent>();

        if(enemyAgent == null)
        {
            RebLogger.Current.LogError("Couldn't get enemyAgent!");
            return;
        }

        if(enemyAgent.MaterialHandler == null)
        {
            RebLogger.Current.LogError("Couldn't get MaterialHandler!");
            return;
        }

        RebLogger.Current.LogMessage(enemyAgent.EnemyData.name + " Materials...");

        foreach(var material in enemyAgent.MaterialHandler.m_materialRefs)
        {
            RebLogger.Current.LogMessage("\tMaterial : " + material.m_material.name);
        }

    }

    /// <summary>
    /// TryCast keeps only the Mastermind events that are SurvivalWave instances; every other event
    /// is left running.
    /// </summary>
    private void DisableEnemyWaves()
    {
        foreach (var mastermindEvent in Mastermind.Current.m_events)
        {
            var wave = mastermindEvent.TryCast<SurvivalWave>();
            if (wave == null) continue;
            wave.StopEvent();
        }
    }

    /// <summary>
    /// Tries a security door first, then a weak door, each on the crosshair object or one of its
    /// parents. A found security door returns early, so a weak door is only used when no security
    /// door matched.
    /// </summary>
    private void OpenSecurityDoor()
    {
        if (!PlayerManager.TryGetLocalPlayerAgent(out PlayerAgent player)) return;
        if (player.FPSCamera == null) return;
        if (player.FPSCamera.CameraRayObject == null) return;

        var securityDoor = player.FPSCamera.CameraRayObject.GetComponent<LevelGeneration.LG_SecurityDoor>();
        if(securityDoor == null) securityDoor = player.FPSCamera.CameraRayObject.GetComponentInParent<LevelGeneration.LG_SecurityDoor>();
        if (securityDoor != null)
        {
            securityDoor.ForceOpenSecurityDoor();
            return;
        }

        var weakDoor = player.FPSCamera.CameraRayObject.GetComponent<LevelGeneration.LG_WeakDoor>();
        if(weakDoor == null) weakDoor = player.FPSCamera.CameraRayObject.GetComponentInParent<LevelGeneration.LG_WeakDoor>();
        if (weakDoor != null)
        {
            weakDoor.AttemptOpenCloseInteraction(true);
        }
    }

    private void Update()
    {
        // Non-master clients never reach the toggle.
        if (!SNetwork.SNet.IsMaster) return;

        if (Input.GetKeyDown(KeyCode.F1) && FocusStateManager.CurrentState == eFocusState.FPS)
        {
            CellMenuViewer.Toggle();
        }
    }

    private void OnGUI()
    {
        // Drawn every frame on every client at a fixed pixel rect, whether or not the menu is
        // open.
        GUI.Label(new Rect(1100f, 20f, 500f, 500f), "Drama : " + DramaManager.CurrentStateEnum + " (" + DramaManager.Tension + ")\nMusic : " + MusicManager.CurrentState(), m_debugStyle);
        CellMenuViewer.OnGUI();
    }

}
