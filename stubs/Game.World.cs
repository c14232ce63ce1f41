// Stand-in for the host game's level, enemies, players, data blocks and input focus. Plain state that
// the host sets out and that records what it is told (spawned, killed, opened, given, raised), each
// printed as a "[Game]" line; the patched members are public and kept from inlining so that Harmony
// reaches them.
using Agents;
using AIGraph;
using Enemies;
using GameData;
using Il2CppInterop.Runtime.InteropTypes;
using Player;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace GameData
{
    /// <summary>The blocks that the host loaded, found by persistent id.</summary>
    public class GameDataBlockBase<T> where T : GameDataBlockBase<T>
    {
        private static readonly List<T> m_blocks = new();

        public uint persistentID;
        public string name;

        public static void AddBlock(T block) => m_blocks.Add(block);

        public static T GetBlock(uint id) => m_blocks.FirstOrDefault(b => b.persistentID == id);

        public static T[] GetAllBlocks() => m_blocks.ToArray();
    }

    public class MusicStateDataBlock : GameDataBlockBase<MusicStateDataBlock> { }
    public class EnemyDataBlock : GameDataBlockBase<EnemyDataBlock> { }
    public class SurvivalWaveSettingsDataBlock : GameDataBlockBase<SurvivalWaveSettingsDataBlock> { }
    public class SurvivalWavePopulationDataBlock : GameDataBlockBase<SurvivalWavePopulationDataBlock> { }
}

namespace SNetwork
{
    public static class SNet
    {
        public static bool IsMaster;
    }
}

namespace Agents
{
    public enum AgentMode
    {
        Off, Hibernate, Agressive
    }
}

namespace AIGraph
{
    public class AIG_CourseNode
    {
        public List<AIG_CourseNode> m_links = new();
        public List<EnemyAgent> m_enemiesInNode = new();
    }

    public static class AIG_CourseGraph
    {
        /// <summary>The enemies in the node and in the nodes up to searchDepth links away.</summary>
        public static List<EnemyAgent> GetReachableEnemiesInNodes(AIG_CourseNode node, int searchDepth)
        {
            var reached = new List<AIG_CourseNode>() { node };
            var frontier = reached;
            for (int depth = 0; depth < searchDepth; depth++)
            {
                frontier = frontier.SelectMany(n => n.m_links).Distinct().Where(n => !reached.Contains(n)).ToList();
                reached.AddRange(frontier);
            }
            return reached.SelectMany(n => n.m_enemiesInNode).ToList();
        }
    }
}

namespace Enemies
{
    public enum ES_StateEnum
    {
        Hibernate, Hibernate_Wake
    }

    public struct pEnemySpawnData
    {
        public uint enemyID;
        public AgentMode mode;
        public AIG_CourseNode courseNode;
    }

    public class EnemyAI
    {
        public AgentMode Mode;
    }

    public class EnemyLocomotion
    {
        public ES_StateEnum CurrentStateEnum;
    }

    public class EnemyDamage
    {
        public EnemyAgent m_owner;

        public void InstantDead(bool doSync)
        {
            m_owner.Alive = false;
            GameLog.Write(m_owner.name + " died");
        }
    }

    public class MaterialRef
    {
        public Material m_material;
    }

    public class EnemyMaterialHandler
    {
        public List<MaterialRef> m_materialRefs = new();
    }

    public class EnemyAgent : MonoBehaviour
    {
        public uint EnemyDataID;
        public EnemyDataBlock EnemyData;
        public bool Alive = true;
        public AIG_CourseNode CourseNode;
        public EnemyAI AI = new();
        public EnemyLocomotion Locomotion = new();
        public EnemyDamage Damage;
        public EnemyMaterialHandler MaterialHandler = new();
        public CellSoundPlayer Sound = new();

        public Vector3 Position => transform.position;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(pEnemySpawnData spawnData)
        {
            EnemyDataID = spawnData.enemyID;
            EnemyData = EnemyDataBlock.GetBlock(spawnData.enemyID);
            AI.Mode = spawnData.mode;
            CourseNode = spawnData.courseNode;
            CourseNode?.m_enemiesInNode.Add(this);
            Damage = new EnemyDamage() { m_owner = this };
        }
    }

    /// <summary>The hibernating state of an enemy; the game starts a heartbeat in it now and then.</summary>
    public class ES_Hibernate
    {
        public EnemyAgent m_enemyAgent;
        public int m_beats;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartBeat()
        {
            m_beats++;
        }
    }

    public class EnemyAllocator
    {
        public static EnemyAllocator Current = new();
        public List<EnemyAgent> m_spawned = new();

        /// <summary>The stand-in keeps no spawn limit, so there is nothing to reset.</summary>
        public static void ResetAllowedToSpawn()
        {
        }

        /// <summary>Puts the enemy into the level and sets it up, as the game does.</summary>
        public EnemyAgent SpawnEnemy(uint enemyID, AIG_CourseNode courseNode, AgentMode mode, Vector3 position, Quaternion rotation, object group, int placementIndex)
        {
            var gameObject = new GameObject() { name = "Enemy " + enemyID };
            gameObject.transform.position = position;
            var enemy = gameObject.AddComponent<EnemyAgent>();
            enemy.name = gameObject.name;
            enemy.Setup(new pEnemySpawnData() { enemyID = enemyID, mode = mode, courseNode = courseNode });
            m_spawned.Add(enemy);
            GameLog.Write("spawned enemy " + enemyID + " at " + position);
            return enemy;
        }
    }
}

namespace Player
{
    public class FPSCamera
    {
        /// <summary>The object under the crosshair.</summary>
        public GameObject CameraRayObject;
    }

    public class PlayerDamage
    {
        public bool m_godMode;

        public void ToggleGodMode()
        {
            m_godMode = !m_godMode;
            GameLog.Write("god mode " + m_godMode);
        }
    }

    public class PlayerBreathing
    {
        public CellSoundPlayer m_sfxBreathe = new();
    }

    public class PlayerAgent
    {
        public string name;
        public Vector3 Position;
        public Quaternion Rotation;
        public bool Alive = true;
        public AIG_CourseNode CourseNode;
        public FPSCamera FPSCamera = new();
        public PlayerDamage Damage = new();
        public PlayerBreathing Breathing = new();
        public float m_ammoStandard;
        public float m_ammoSpecial;
        public float m_ammoTool;
        public float m_health;
        public float m_disinfection;

        public void GiveAmmoRel(PlayerAgent giver, float standard, float special, float tool)
        {
            m_ammoStandard += standard;
            m_ammoSpecial += special;
            m_ammoTool += tool;
            GameLog.Write(name + " given ammo");
        }

        public void GiveHealth(PlayerAgent giver, float amount)
        {
            m_health += amount;
            GameLog.Write(name + " given health");
        }

        public void GiveDisinfection(PlayerAgent giver, float amount)
        {
            m_disinfection += amount;
            GameLog.Write(name + " given disinfection");
        }
    }

    public static class PlayerManager
    {
        public static List<PlayerAgent> PlayerAgentsInLevel = new();
        public static PlayerAgent m_localPlayerAgent;

        public static bool HasLocalPlayerAgent() => m_localPlayerAgent != null;

        public static PlayerAgent GetLocalPlayerAgent() => m_localPlayerAgent;

        public static bool TryGetLocalPlayerAgent(out PlayerAgent player)
        {
            player = m_localPlayerAgent;
            return player != null;
        }
    }

    public class PlayerVoice
    {
        public CellSoundPlayer m_sound = new();
    }

    public class PlayerVoiceManager
    {
        public static PlayerVoiceManager Current = new();
        /// <summary>One slot a player id; an empty slot is null.</summary>
        public PlayerVoice[] m_playerVoices = new PlayerVoice[4];
    }

    public static class PlayerDialogManager
    {
        public static List<uint> m_forcedDialogs = new();

        public static void WantToStartDialogForced(uint dialogID, PlayerAgent source)
        {
            m_forcedDialogs.Add(dialogID);
            GameLog.Write("dialog " + dialogID + " started for " + source.name);
        }
    }
}

namespace LevelGeneration
{
    public enum ePickupItemType
    {
        Item, Consumable
    }

    public class LG_Distribute_PickupItemsPerZone
    {
        public ePickupItemType m_pickupType;
        public uint m_genericItemId;
        public List<uint> m_placedItemIds = new();

        /// <summary>Places the zone's pick-up with its item id.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Build()
        {
            m_placedItemIds.Add(m_genericItemId);
            GameLog.Write(m_pickupType + " pick-up " + m_genericItemId + " placed");
        }
    }

    public class LG_SecurityDoor : MonoBehaviour
    {
        public bool m_forcedOpen;

        public void ForceOpenSecurityDoor()
        {
            m_forcedOpen = true;
            GameLog.Write("security door forced open");
        }
    }

    public class LG_WeakDoor : MonoBehaviour
    {
        public bool m_isOpen;

        public void AttemptOpenCloseInteraction(bool bypassLocks)
        {
            m_isOpen = !m_isOpen;
            GameLog.Write("weak door " + (m_isOpen ? "opened" : "closed"));
        }
    }
}

public enum NM_NoiseType
{
    Footstep
}

public class NM_NoiseData
{
    public object noiseMaker;
    public Vector3 position;
    public float radiusMin;
    public float radiusMax;
    public float yScale;
    public bool includeToNeightbourAreas;
    public NM_NoiseType type;
    public AIG_CourseNode node;
}

public static class NoiseManager
{
    public static List<NM_NoiseData> m_noises = new();

    public static void MakeNoise(NM_NoiseData data)
    {
        m_noises.Add(data);
        GameLog.Write(data.type + " noise of radius " + data.radiusMax + " at " + data.position);
    }
}

public class MastermindEvent : Il2CppObjectBase
{
    public bool m_running = true;

    public void StopEvent()
    {
        m_running = false;
        GameLog.Write(GetType().Name + " event stopped");
    }
}

public class Mastermind
{
    public static Mastermind Current = new();
    public List<MastermindEvent> m_events = new();
}

public enum SurvivalWaveSpawnType
{
    InFrontOfFarPlayer
}

public class SurvivalWave : MastermindEvent
{
    public float m_spawnDelay;
    public float m_areaDistance;
    public ushort m_settingsID;
    public ushort m_populationID;

    /// <summary>Starts a wave and adds it to the Mastermind's events.</summary>
    public static void Spawn(float spawnDelay, float areaDistance, SurvivalWaveSpawnType spawnType, AIG_CourseNode courseNode,
        ushort settingsID, ushort populationID, ushort eventID, bool playSound, bool overrideLimits, Vector3 position)
    {
        Mastermind.Current.m_events.Add(new SurvivalWave()
        {
            m_spawnDelay = spawnDelay,
            m_areaDistance = areaDistance,
            m_settingsID = settingsID,
            m_populationID = populationID,
        });
        GameLog.Write("wave spawned: settings " + settingsID + ", population " + populationID + ", delay " + spawnDelay + ", area distance " + areaDistance);
    }
}

public enum eFocusState
{
    None, FPS
}

public static class FocusStateManager
{
    public static eFocusState CurrentState;
    public static bool m_freeflight;

    public static void ToggleFreeflight()
    {
        m_freeflight = !m_freeflight;
        GameLog.Write("free flight " + m_freeflight);
    }
}

public class InputMapper
{
    public static InputMapper Current = new();
    public eFocusState m_currentState;
    public bool m_mouseLocked;
    public bool m_playerHasFocus;
}

/// <summary>A player locomotion state: the ground speed it was last given.</summary>
public class PLOC_Base
{
    public float m_moveSpeed;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHorizontalVelocityOnGround(float moveSpeed)
    {
        m_moveSpeed = moveSpeed;
    }
}
