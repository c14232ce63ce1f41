using Enemies;
using GameData;
using HarmonyLib;
using Rebellion.Comp;
using Rebellion.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rebellion.CoreManager.Managers
{
    public class EnemyManagerReb : GameManagerRebBase
    {
        //Static
        public static EnemyManagerReb Current;

        static int m_alertedBosses = 0;
        static int m_alertedEnemies = 0;

        public static int AlertEnemiesVisibleToPlayer = 0;
        public static int AlertEnemiesCloseToLocalPlayer = 0;

        #region Patcher
        private Utilities.RebPatcher<EnemyManagerReb> m_patcher;

        List<uint> m_bossTypes;
        #endregion

        /// <summary>
        /// The pointer constructor is used when the native side wraps an existing object; the
        /// parameterless one when the component is added from managed code.
        /// </summary>
        public EnemyManagerReb(IntPtr pointer) : base(pointer)
        {

        }

        public EnemyManagerReb() : base()
        {

        }

        void Awake()
        {
            Current = this;
        }

        void Start()
        {
            m_patcher = new RebPatcher<EnemyManagerReb>();
            m_patcher.Patch<EnemyAgent>(nameof(EnemyAgent.Setup), HarmonyPatchType.Postfix);

            m_bossTypes = new List<uint>();

            m_bossTypes.Add(37);

            m_patcher.Patch<ES_Hibernate>(nameof(ES_Hibernate.StartBeat), HarmonyPatchType.Postfix);
        }

        /// <summary>
        /// Runs after each hibernating enemy's heartbeat; only enemies within 12 units of the local
        /// player can ask for the violins cue.
        /// </summary>
        static void ES_Hibernate__StartBeat__Postfix(ES_Hibernate __instance)
        {
            if(Player.PlayerManager.TryGetLocalPlayerAgent(out var local))
            {
                if (Vector3.Distance(local.Position, __instance.m_enemyAgent.Position) < 12f)
                {
                    MusicManagerReb.Current.TriggerViolins();
                }
            }
        }

        /// <summary>
        /// Every enemy gets an EnemyMisc after setup, which is what feeds the alerted counters
        /// below.
        /// </summary>
        static void EnemyAgent__Setup__Postfix(EnemyAgent __instance, pEnemySpawnData spawnData)
        {
            if (__instance.gameObject != null)
            {
                var enemyMisc = Il2cppComponentUtils.AddIl2CppComponent<EnemyMisc>(__instance.gameObject, true);
                if (enemyMisc != null)
                {
                    enemyMisc.SetupEnemy(__instance);
                }
            }
        }

        /// <summary>
        /// Depends on Current having run Start; before that the boss list is null.
        /// </summary>
        public static bool IsEnemyBoss(uint enemyID)
        {
            return Current.m_bossTypes.Contains(enemyID);
        }

        /// <summary>
        /// Every write re-evaluates boss music, so any count above zero switches to boss style and
        /// dropping to zero or below switches it back.
        /// </summary>
        public static int AlertedBosses { get => m_alertedBosses; set
            { 
                m_alertedBosses = value;
                MusicManagerReb.ChangeToBossStyle(m_alertedBosses > 0);
            }
        }

        /// <summary>
        /// Read by the music manager every four seconds; EnemyMisc raises and lowers it.
        /// </summary>
        public static int AlertedEnemies { get => m_alertedEnemies; set => m_alertedEnemies = value; }

    }
}
