/*
 * Keeps music and voice sound switches in step with game state. Each frame the drama state and the
 * game state are compared with the last values seen, and events are posted or switches set only
 * when one changes. A Harmony postfix on DoSyncDramaState sets a switch on the syncing player's
 * voice.
 */
using UnityEngine;
using Il2CppInterop.Runtime;
using Player;
using Rebellion.Utilities;
using HarmonyLib;

namespace Rebellion.CoreManager.Managers;

public class DramaManagerReb : GameManagerRebBase
{
    private bool m_wardenEnabled;
    private eGameStateName m_lastGameState;

    private RebPatcher<DramaManagerReb> m_patcher;

    private void Start()
    {
        m_patcher = new RebPatcher<DramaManagerReb>();
        m_patcher.Patch<DramaManager>(nameof(DramaManager.DoSyncDramaState), HarmonyPatchType.Postfix,
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
    }

    /// <summary>
    /// Starts at the enum's default value, so nothing is posted if the first state read is that
    /// default.
    /// </summary>
    private DRAMA_State m_lastDramaState;

    private void Update()
    {
        UpdateDramaState();
        UpdateElevatorStatus();
    }
    /// <summary>
    /// Plays music switch depending on warden propaganda
    /// </summary>
    /// <param name="enabled"> whether or not to enable warden propaganda (true/false)</param>
    private void PlayWardenPropaganda(bool enabled) 
    {
        // Stops the same event from being reposted every frame.
        if(m_wardenEnabled == enabled) return;
        m_wardenEnabled = enabled;

        if (m_wardenEnabled) 
        {
            MusicManager.Machine.Sound.Post(3564222683u, true); 
        }
        else 
        {
            MusicManager.Machine.Sound.Post(2221246261u, true);
        }
    }

    private void UpdateElevatorStatus()
    {
        if (m_lastGameState != GameStateManager.CurrentStateName)
        {
            m_lastGameState = GameStateManager.CurrentStateName;
            // Uses one switch value for the lobby and the other value for every other game state.
            var switchID = (m_lastGameState == eGameStateName.Lobby
                ? 344719510u
                : 344719509u);

            MusicManager.Machine.Sound.SetSwitch(1559867178u, switchID);
        }
    }

    /// <summary> Update music in relation of the dramastate. </summary>
    private void UpdateDramaState()
    {
        if (m_lastDramaState != DramaManager.CurrentStateEnum)
        {
            m_lastDramaState = DramaManager.CurrentStateEnum;
            switch(m_lastDramaState)
            {
                case DRAMA_State.ElevatorIdle:
                    MusicManager.Machine.Sound.Post(1031042672u, true);
                    break;
                case DRAMA_State.ElevatorGoingDown:
                    MusicManager.Machine.Sound.Post(1919945579u, true);
                    break;
                default:
                    break;
            }
            // Propaganda stays on while the drama state is ElevatorIdle and goes off on any other.
            PlayWardenPropaganda(m_lastDramaState == DRAMA_State.ElevatorIdle);
        }
    }

    /// <summary>
    /// Looks up the voice by data.playerID as a direct index into m_playerVoices. Drama states from
    /// Encounter through CombatHigh, by enum order, select one switch value and all others the
    /// default, so this range depends on the enum's declared order.
    /// </summary>
    private static void DramaManager__DoSyncDramaState__Postfix(pDramaState data)
    {
        var playerVoice = PlayerVoiceManager.Current.m_playerVoices[data.playerID];

        if (playerVoice != null)
        {
            var stateEnum = (DRAMA_State)data.dramaState;
            
            uint switchID = 1870080949;
            if (stateEnum >= DRAMA_State.Encounter && stateEnum <= DRAMA_State.CombatHigh)
            {
                switchID = 1635194332;
            }
            playerVoice.m_sound.SetSwitch(1345584937u, switchID);


        }
    }


}
