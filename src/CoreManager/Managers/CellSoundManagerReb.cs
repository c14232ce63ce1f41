/*
 * Delays the recycling of cell sound players. Callers queue DestroyCellSoundPlayerData entries
 * through AddCellSoundToDestroy, and every frame the queue is scanned for entries whose time has
 * passed, which are recycled and removed.
 */
using Rebellion.Data;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion.CoreManager.Managers;

public class CellSoundManagerReb : GameManagerRebBase
{
    public static CellSoundManagerReb Current;

    private List<DestroyCellSoundPlayerData> m_datas;

    private void Awake()
    {
        Current = this;
    }

    private void Start()
    {
        m_datas = new List<DestroyCellSoundPlayerData>();
    }

    private void Update()
    {
        UpdateCellSounds();
    }

    private void UpdateCellSounds()
    {
        // Walks backwards, so RemoveAt does not shift entries that are still to be visited. An
        // entry's first visit only marks it Started, so each entry lasts at least one frame before
        // it can be destroyed.
        for(int i = m_datas.Count - 1; i >= 0; i--) 
        { 
            var item = m_datas[i];

            if (!item.Started)
            {
                item.Started = true; 
                continue;
            }

            if (!item.TimeReached) continue;

            item.Destroy();
            m_datas.RemoveAt(i);
        }
    }

    /// <summary>
    /// Needs Current from Awake and m_datas from Start to exist first.
    /// </summary>
    public static void AddCellSoundToDestroy(DestroyCellSoundPlayerData newData)
    {
        Current.m_datas.Add(newData);
    }
}
