// Stand-in for the host game's sound, music, drama and start-up types. Plain state that records what
// it is told (posts, switches, states, RTPC values, music and drama states) and prints it as a
// "[Game]" line; the patched members are public and kept from inlining so that Harmony reaches them.
using GameData;
using StateMachines;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

internal static class GameLog
{
    public static void Write(string text) => Console.WriteLine("[Game] " + text);
}

public class StartMainGame : MonoBehaviour
{
    public bool m_gameStarted;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        m_gameStarted = true;
    }
}

public class BinaryEncoder
{
    public class BP_Coder
    {
        public int m_key;

        public BP_Coder(int key)
        {
            m_key = key;
        }
    }
}

public class CellSoundPlayer
{
    public List<uint> m_posted = new();
    public Dictionary<uint, uint> m_switches = new();
    public int m_recycled;

    public void Post(uint eventID, bool isGlobal)
    {
        m_posted.Add(eventID);
        GameLog.Write("sound posted " + eventID);
    }

    public void SetSwitch(uint switchGroup, uint switchValue)
    {
        m_switches[switchGroup] = switchValue;
        GameLog.Write("switch " + switchGroup + " set to " + switchValue);
    }

    public void Recycle()
    {
        m_recycled++;
        GameLog.Write("sound player recycled");
    }
}

public static class CellSound
{
    public static Dictionary<uint, uint> m_states = new();
    public static List<KeyValuePair<uint, float>> m_globalRTPCWrites = new();

    public static void SetState(uint stateGroup, uint state)
    {
        m_states[stateGroup] = state;
        GameLog.Write("sound state " + stateGroup + " set to " + state);
    }

    public static void SetGlobalRTPCValue(uint rtpcID, float value)
    {
        m_globalRTPCWrites.Add(new KeyValuePair<uint, float>(rtpcID, value));
        GameLog.Write("global RTPC " + rtpcID + " = " + value);
    }
}

public enum MUS_State
{
    Stealth, CombatActive, CombatHidden, EncounterActive, EncounterHidden, IntentionalCombatActive, IntentionalCombatHidden
}

public class MUS_Base
{
    public int ENUM_ID;
    public MUS_Machine m_machine;
    public MusicStateDataBlock m_dataBlock;

    public void SetMachine(MUS_Machine machine) => m_machine = machine;
}

public class MUS_CombatRegular : MUS_Base { }
public class MUS_CombatHidden : MUS_Base { }
public class MUS_EncounterRegular : MUS_Base { }
public class MUS_EncounterHidden : MUS_Base { }
public class MUS_IntentionalCombatRegular : MUS_Base { }
public class MUS_IntentionalCombatHidden : MUS_Base { }

namespace StateMachines
{
    public class StateMachine<TState>
    {
        public TState[] m_states;
        public TState m_currentState;

        public TState GetState(int id) => m_states[id];
    }
}

public class MUS_Machine : StateMachine<MUS_Base>
{
    public MUS_State m_currentStateEnum;
    public CellSoundPlayer Sound = new();
    /// <summary>Every state entered through ChangeState, in order.</summary>
    public List<MUS_State> m_enteredStates = new();

    public MUS_Machine()
    {
        m_states = new MUS_Base[Enum.GetValues<MUS_State>().Length];
        AddState((int)MUS_State.Stealth, new MUS_Base());
        AddState((int)MUS_State.CombatActive, new MUS_CombatRegular());
        AddState((int)MUS_State.CombatHidden, new MUS_CombatHidden());
        AddState((int)MUS_State.EncounterActive, new MUS_EncounterRegular());
        AddState((int)MUS_State.EncounterHidden, new MUS_EncounterHidden());
        AddState((int)MUS_State.IntentionalCombatActive, new MUS_IntentionalCombatRegular());
        AddState((int)MUS_State.IntentionalCombatHidden, new MUS_IntentionalCombatHidden());
        m_currentState = m_states[(int)MUS_State.Stealth];
    }

    public void AddState(int id, MUS_Base state)
    {
        state.ENUM_ID = id;
        state.SetMachine(this);
        m_states[id] = state;
    }

    public void ChangeState(MUS_State state)
    {
        m_currentStateEnum = state;
        m_currentState = m_states[(int)state];
        m_enteredStates.Add(state);
        GameLog.Write("music state " + state + " entered");
    }
}

public static class MusicManager
{
    public static MUS_Machine Machine = new();

    public static MUS_State CurrentState() => Machine.m_currentStateEnum;
}

public enum DRAMA_State
{
    Exploration, Sneaking, Alert, Encounter, CombatLow, Combat, CombatHigh, ElevatorIdle, ElevatorGoingDown
}

public struct pDramaState
{
    public int playerID;
    public int dramaState;
}

public class DramaManager
{
    public static DRAMA_State CurrentStateEnum;
    public static float Tension;
    public pDramaState m_lastSyncedState;

    public static void ChangeState(DRAMA_State state, bool doSync)
    {
        CurrentStateEnum = state;
        GameLog.Write("drama state " + state);
    }

    public static bool GoToCombat
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => CurrentStateEnum == DRAMA_State.Combat || CurrentStateEnum == DRAMA_State.CombatLow || CurrentStateEnum == DRAMA_State.CombatHigh;
    }

    public static bool GoToEncounter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => CurrentStateEnum == DRAMA_State.Encounter;
    }

    public static bool GoToExploration
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => CurrentStateEnum == DRAMA_State.Exploration;
    }

    public static bool GoToSneaking
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => CurrentStateEnum == DRAMA_State.Sneaking;
    }

    public static bool GoToAlert
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => CurrentStateEnum == DRAMA_State.Alert;
    }

    /// <summary>A player's drama state as it arrives from the network.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoSyncDramaState(pDramaState data)
    {
        m_lastSyncedState = data;
    }
}

public enum eGameStateName
{
    Lobby, InLevel
}

public static class GameStateManager
{
    public static eGameStateName CurrentStateName;
}

public class CellSettingsManager
{
    public bool m_hasFocus = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnApplicationFocus(bool focus)
    {
        m_hasFocus = focus;
    }
}
