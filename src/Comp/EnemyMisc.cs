using Enemies;
using Rebellion.CoreManager.Managers;
using Rebellion.Utilities;
using System;
using UnityEngine;

namespace Rebellion.Comp
{
    public class EnemyMisc : MonoBehaviour
    {
        public EnemyMisc(IntPtr pointer) : base(pointer)
        {
        }

        public EnemyMisc() : base()
        {
        }


        /// <summary>
        /// Kept so the enemy's sound player can be released a few seconds after this component goes
        /// away.
        /// </summary>
        CellSoundPlayer m_csp;
        bool m_isBoss = false;
        bool m_alertedCloseToPlayer;
        bool m_wokeUp;

        float m_alertRoomTime;
        bool m_wasSleeping;
        bool m_alertedRoom;
        bool m_alerted;
        bool m_dead;



        EnemyAgent m_enemy;
        void Start()
        {
            m_alerted = false;
        }

        public void SetupEnemy(EnemyAgent enemy)
        {
            m_enemy = enemy;
            m_csp = m_enemy.Sound;
        }   
        /// <summary>
        /// Counter updates rely on this order: the sleep check must run before the alert check
        /// latches m_alerted.
        /// </summary>
        void Update()
        {
            if (m_enemy == null || !m_enemy.Alive)
            {
                DeregisterEnemy();
                return;
            }

            UpdateSleeping();
            UpdateAlertCheck();
            UpdateGracePeriod();
            UpdateMakeNoiseGracePeriod();
            UpdateAggressiveEnemy();
        }

        /// <summary>
        /// Keeps AlertEnemiesCloseToLocalPlayer in step; each enemy adds at most one while it is
        /// within 20 units and alerted.
        /// </summary>
        private void UpdateAggressiveEnemy()
        {
            if (!m_alerted) return;

            var candidate = false;
            if(Player.PlayerManager.TryGetLocalPlayerAgent(out var local))
            {
                if(Vector3.Distance(local.Position,  m_enemy.Position) < 20f)
                {
                    candidate = true;
                }
            }

            if (candidate)
            {
                if (!m_alertedCloseToPlayer)
                { 
                    m_alertedCloseToPlayer = true;
                    EnemyManagerReb.AlertEnemiesCloseToLocalPlayer++;
                }             
            }
            else
            {
                if (m_alertedCloseToPlayer)
                {
                    m_alertedCloseToPlayer = false;
                    EnemyManagerReb.AlertEnemiesCloseToLocalPlayer--;
                }             
            }
        }


        void UpdateGracePeriod()
        {
            if (m_wokeUp) return;

            if (m_enemy.Locomotion.CurrentStateEnum == ES_StateEnum.Hibernate_Wake)
            {
                m_wokeUp = true;
            }
        }

        private void UpdateSleeping()
        {
            if(m_alerted) return;
            if(m_wasSleeping) return;

            if(m_enemy.AI.Mode == Agents.AgentMode.Hibernate)
            {
                m_wasSleeping = true;
            }
        }

        [Il2CppInterop.Runtime.Attributes.HideFromIl2CppAttribute]
        void UpdateAlertCheck()
        {
            if (m_alerted) return;

            if (m_enemy.AI != null && m_enemy.AI.Mode == Agents.AgentMode.Agressive)
            {
                m_alerted = true;
                if (EnemyManagerReb.IsEnemyBoss(m_enemy.EnemyDataID))
                {                  
                    m_isBoss = true;
                    EnemyManagerReb.AlertedBosses++;
                }

                EnemyManagerReb.AlertedEnemies++;
            }
        }
        /// <summary>
        /// Only the host raises noise. A woken, alerted enemy makes one footstep noise of radius
        /// 100 after 0.25 seconds, so the rest of the room wakes.
        /// </summary>
        private void UpdateMakeNoiseGracePeriod()
        {
            if (!SNetwork.SNet.IsMaster) return;
            if(!m_alerted || m_alertedRoom) return;

            if (m_wasSleeping && m_wokeUp)
            {
                m_alertRoomTime += Time.deltaTime;
                if (m_alertRoomTime > 0.25f)
                {
                    var data = new NM_NoiseData();
                    data.noiseMaker = null;
                    data.position = m_enemy.Position;
                    data.radiusMin = 0f;
                    data.radiusMax = 100f;
                    data.yScale = 1f;
                    data.includeToNeightbourAreas = true;
                    data.type = NM_NoiseType.Footstep;
                    data.node = m_enemy.CourseNode;
                    RebLogger.Current.LogMessage($"Make noise!!");
                    NoiseManager.MakeNoise(data);

                    m_alertedRoom = true;
                }
            }
        }
        void OnDestroy()
        {
            if (m_csp != null)
            {
                CellSoundManagerReb.AddCellSoundToDestroy(new Data.DestroyCellSoundPlayerData()
                {
                    TimeToDestroy = Time.time + 3f,
                    Player = m_csp
                });
            }
            else
            {
                RebLogger.Current.LogWarning($"Trying to destroy a CellSoundPlayer on a dead enemy that is null!!");
            }          
            DeregisterEnemy();
        }

        /// <summary>
        /// Guarded by m_dead so the counters are lowered once, even though both Update and
        /// OnDestroy call this.
        /// </summary>
        void DeregisterEnemy()
        {
            if (m_dead) return;

            if (m_alerted)
            {
                EnemyManagerReb.AlertedEnemies--;
                if (m_alertedCloseToPlayer)
                {
                    EnemyManagerReb.AlertEnemiesCloseToLocalPlayer--;
                }

                if (m_isBoss)
                {
                    EnemyManagerReb.AlertedBosses--;
                }
            }
            
            m_dead = true;
            Destroy(this);
        }

    }
}
