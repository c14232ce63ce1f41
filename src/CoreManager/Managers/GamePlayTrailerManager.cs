using HarmonyLib;
using Rebellion.Utilities;
using System;
using UnityEngine;

namespace Rebellion.CoreManager.Managers
{
    public class GamePlayTrailerManager : GameManagerRebBase
    {
        public static bool SlowMovement = false;
        public GamePlayTrailerManager(IntPtr pointer) : base(pointer)
        {
        }

        #region Patcher
        private RebPatcher<GamePlayTrailerManager> m_patcher;
        #endregion

        /// <summary>
        /// The patch is applied as soon as the component wakes, so the toggle works from the first
        /// frame.
        /// </summary>
        private void Awake()
        {
            m_patcher = new RebPatcher<GamePlayTrailerManager>();
            m_patcher.Patch<PLOC_Base>(nameof(PLOC_Base.UpdateHorizontalVelocityOnGround), HarmonyPatchType.Prefix);
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.B))
            {
                SlowMovement = !SlowMovement;
                RebLogger.Current.LogMessage($"<<GamePlayTrailerDirector.SlowMovement -> {SlowMovement}>>");
            }
        }


        /// <summary>
        /// While the toggle is on, ground speed is scaled to 65%, for example 4.0 becomes 2.6.
        /// </summary>
        static void PLOC_Base__UpdateHorizontalVelocityOnGround__Prefix(ref float moveSpeed)
        {
            if (SlowMovement)
            {
                moveSpeed = moveSpeed * 0.65f;
            }
        }
    }
}
