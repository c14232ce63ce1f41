using Player;
using UnityEngine;

namespace Rebellion.CoreManager.Managers
{
    public class PlayerManagerReb : GameManagerRebBase
    {
        #region Patch
        private Utilities.RebPatcher<PlayerManagerReb> m_patcher;
        #endregion
        private void Start()
        {
            m_patcher = new Utilities.RebPatcher<PlayerManagerReb>();
        }

        /// <summary>
        /// Checked every frame, but the sound value is written only when the alive state changes.
        /// </summary>
        private void Update()
        {
            if (!PlayerManager.HasLocalPlayerAgent()) return;           
            DrownNoiseAroundPlayer(!PlayerManager.GetLocalPlayerAgent().Alive);
        }

        private bool m_drowned;
        private void DrownNoiseAroundPlayer(bool enabled)
        {
            if(m_drowned == enabled) return;
            // 50 while the local player is dead, 0 when alive.
            CellSound.SetGlobalRTPCValue(479676366, enabled ? 50f : 0f);
            m_drowned = enabled;
        }
    }
}
