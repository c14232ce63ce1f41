/*
 * Creates the mod's single set of game managers. Initialize sets the shared Current instance and
 * runs Setup. Setup makes one new GameObject, attaches one component of each manager type to it
 * and keeps each one in a list.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebellion.CoreManager.Managers;
using Rebellion.Utilities;

namespace Rebellion.CoreManager;

public class CoreManager
{
    /// <summary>
    /// Null until Initialize runs; every later use of Current relies on that call having happened
    /// first.
    /// </summary>
    public static CoreManager Current;

    private GameObject m_managerObject;
    private List<GameManagerRebBase> m_managers;
    private BinaryEncoder.BP_Coder m_coder;

    public static void Initialize()
    {
        Current = new CoreManager();
        Current.Setup();
        RebLogger.Current.LogMessage("CoreManager initiated!!");
    }

    /// <summary>
    /// Adds a T component to the shared manager object through the IL2CPP helper and records it, so
    /// m_managerObject and m_managers must already exist before this runs.
    /// </summary>
    private void CreateManager<T>() where T : GameManagerRebBase
    {
        var manager = Il2cppComponentUtils.AddIl2CppComponent<T>(m_managerObject, true);
        m_managers.Add(manager);
    }

    private void Setup()
    {
        m_coder = new BinaryEncoder.BP_Coder(67343);

        m_managers = new();

        // Each manager created below is a component on this one object.
        m_managerObject = new GameObject();

        CreateManager<LevelGenerationReb>();
        CreateManager<MusicManagerReb>();
        CreateManager<EnemyManagerReb>();
        CreateManager<PlayerManagerReb>();
        CreateManager<CellSettingsRebManager>();
        CreateManager<DramaManagerReb>();
        CreateManager<CellSoundManagerReb>();
        CreateManager<DeveloperCommandManager>();
        CreateManager<GamePlayTrailerManager>();
    }
}
