using Enemies;
using GameData;
using Rebellion.CoreManager.Managers;
using Rebellion.Data;
using Rebellion.Utilities;
using StateMachines;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rebellion.CoreManager.Managers
{
    public class MusicManagerReb : GameManagerRebBase
    {
        //Static
        public static MusicManagerReb Current;

        float m_lastUpdateTime = 0f;
        SurvivalHordeIntensity m_lastSurvivalIntensity;

        bool m_elevatorMusicStarted;
        float m_timeToStartElevatorMusic;

        #region Patcher
        private Utilities.RebPatcher<MusicManagerReb> m_patcher;
        #endregion

        void Awake()
        {
            Current = this;
        }
        void Update()
        {
            UpdateCombatSituation();
        }
        void SetCombatSituation(uint eventID)
        {
            MusicManager.Machine.Sound.Post(eventID, true);
        }

        /// <summary>
        /// Runs at most once every four seconds. Over 15 alerted enemies gives Medium, over 20
        /// switches the combat event, and more than 20 alerted enemies close to the player gives
        /// High. High therefore also needs the Medium condition.
        /// </summary>
        void UpdateCombatSituation()
        {
            if (m_lastUpdateTime < Time.time)
            {
                m_lastUpdateTime = Time.time + 4f;
                var intensity = SurvivalHordeIntensity.None;
                uint combatEventID = 902972495u;
                if (EnemyManagerReb.AlertedEnemies > 15  )
                {
                    intensity = SurvivalHordeIntensity.Medium;
                    
                    if (EnemyManagerReb.AlertedEnemies > 20)
                    {
                        combatEventID = 1615712205u;
                    }         

                    if(EnemyManagerReb.AlertEnemiesCloseToLocalPlayer > 20)
                    {
                        intensity = SurvivalHordeIntensity.High;
                    }
                }

                SetCombatSituation(combatEventID);
                SetSurvivalIntensity(intensity);     
            }          
        }
        


        void Start()
        {
            m_patcher = new Utilities.RebPatcher<MusicManagerReb>();
            m_lastSurvivalIntensity = SurvivalHordeIntensity.None;
           
        }


        bool m_firstScaryViolins = true;
        float m_nextScaryViolinsTriggerTime;
        /// <summary>
        /// Only acts in stealth music. The first call always passes, and later calls need at least
        /// 10 seconds since the last accepted one.
        /// </summary>
        public void TriggerViolins()
        {
            if (MusicManager.Machine.m_currentStateEnum != MUS_State.Stealth) return;
            if (m_firstScaryViolins || Time.time > m_nextScaryViolinsTriggerTime)
            {
                m_firstScaryViolins = false;
                m_nextScaryViolinsTriggerTime = Time.time + 10f;
            }
        }


        /// <summary>
        /// Swaps the data blocks behind the combat and encounter states for the given tier. The
        /// same tier twice does nothing.
        /// </summary>
        void SetSurvivalIntensity(SurvivalHordeIntensity intensityLevel = SurvivalHordeIntensity.None)
        {
            if (m_lastSurvivalIntensity == intensityLevel) return;

            m_lastSurvivalIntensity = intensityLevel;

            switch (m_lastSurvivalIntensity)
            {
                case SurvivalHordeIntensity.None:

                    MusicManager.Machine.GetState((int)MUS_State.CombatActive).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(6u);

                    MusicManager.Machine.GetState((int)MUS_State.CombatHidden).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(7u);

                    MusicManager.Machine.GetState((int)MUS_State.EncounterActive).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(9u);

                    MusicManager.Machine.GetState((int)MUS_State.EncounterHidden).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(10u);

                    MusicManager.Machine.GetState((int)MUS_State.IntentionalCombatHidden).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(21u);

                    MusicManager.Machine.GetState((int)MUS_State.IntentionalCombatActive).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(22u);

                    break;
                case SurvivalHordeIntensity.Medium:
                    MusicManager.Machine.GetState((int)MUS_State.CombatActive).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(24u);

                    MusicManager.Machine.GetState((int)MUS_State.CombatHidden).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(25u);

                    MusicManager.Machine.GetState((int)MUS_State.EncounterActive).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(24u);

                    MusicManager.Machine.GetState((int)MUS_State.EncounterHidden).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(25u);

                    MusicManager.Machine.GetState((int)MUS_State.IntentionalCombatHidden).m_dataBlock =
                       GameDataBlockBase<MusicStateDataBlock>.GetBlock(25u);

                    MusicManager.Machine.GetState((int)MUS_State.IntentionalCombatActive).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(24u);
                    break;
                case SurvivalHordeIntensity.High:
                    MusicManager.Machine.GetState((int)MUS_State.CombatActive).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(26u);

                    MusicManager.Machine.GetState((int)MUS_State.CombatHidden).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(27u);

                    MusicManager.Machine.GetState((int)MUS_State.EncounterActive).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(26u);

                    MusicManager.Machine.GetState((int)MUS_State.EncounterHidden).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(27u);

                    MusicManager.Machine.GetState((int)MUS_State.IntentionalCombatHidden).m_dataBlock =
                       GameDataBlockBase<MusicStateDataBlock>.GetBlock(27u);

                    MusicManager.Machine.GetState((int)MUS_State.IntentionalCombatActive).m_dataBlock =
                        GameDataBlockBase<MusicStateDataBlock>.GetBlock(26u);
                    break;
            }

            // The current state is re-entered only when it is one of the swapped states, so the
            // new data block takes effect now rather than on the next change.
            if(m_combatRegulars.Contains(MusicManager.Machine.m_currentStateEnum) || m_combatHiddens.Contains(MusicManager.Machine.m_currentStateEnum))
            {
                MusicManager.Machine.ChangeState(MusicManager.CurrentState());
            }
        }
        static List<MUS_State> m_combatRegulars = new List<MUS_State>()
        {
            MUS_State.CombatActive,
            MUS_State.IntentionalCombatActive,
            MUS_State.EncounterActive
        };
        static List<MUS_State> m_combatHiddens = new List<MUS_State>()
        {
            MUS_State.CombatHidden,
            MUS_State.IntentionalCombatHidden,
            MUS_State.EncounterHidden
        };
        static bool m_bossEnabled = false;

        /// <summary>
        /// Boss music sets a global state and a switch, then replaces the encounter and
        /// intentional-combat states with regular combat ones; turning it off puts back their own
        /// types.
        /// </summary>
        public static void ChangeToBossStyle(bool enable)
        {
            if (enable == m_bossEnabled) return;
            m_bossEnabled = enable;

            CellSound.SetState(3674381472, enable ? 656193027u : 1214004747u);
            MusicManager.Machine.Sound.SetSwitch(3674381472, enable ? 1560169506u : 2395677314u);

            try
            {
                if (enable)
                {
                    MusicManager.Machine.AddState((int)MUS_State.EncounterActive, new MUS_CombatRegular());
                    MusicManager.Machine.AddState((int)MUS_State.EncounterHidden, new MUS_CombatHidden());
                    MusicManager.Machine.AddState((int)MUS_State.IntentionalCombatActive, new MUS_CombatRegular());
                    MusicManager.Machine.AddState((int)MUS_State.IntentionalCombatHidden, new MUS_CombatHidden());
                }
                else
                {
                    MusicManager.Machine.AddState((int)MUS_State.EncounterActive, new MUS_EncounterRegular());
                    MusicManager.Machine.AddState((int)MUS_State.EncounterHidden, new MUS_EncounterHidden());
                    MusicManager.Machine.AddState((int)MUS_State.IntentionalCombatActive, new MUS_IntentionalCombatRegular());
                    MusicManager.Machine.AddState((int)MUS_State.IntentionalCombatHidden, new MUS_IntentionalCombatHidden());
                }
            }
            catch
            {
                RebLogger.Current.LogError($"Error!");
            }
            

            // Replaced states need their machine set again. The active state, found by its id as its
            // object may have been replaced, is re-entered so the new behaviour applies.
            foreach (MUS_Base state in MusicManager.Machine.m_states)
            {
                if (state is not null)
                {
                    state.SetMachine(MusicManager.Machine);
                    if (MusicManager.Machine.m_currentState.ENUM_ID == state.ENUM_ID)
                    {
                        MusicManager.Machine.ChangeState((MUS_State)state.ENUM_ID);
                    }
                }
            }
        }
    }
}
