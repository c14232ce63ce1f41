/*
 * Holds a sound player and the Time.time after which CellSoundManagerReb recycles it.
 */
using UnityEngine;

namespace Rebellion.Data;

public class DestroyCellSoundPlayerData
{
    public CellSoundPlayer Player; 
    public float TimeToDestroy;
    public bool Started;

    /// <summary>
    /// Is only true once Time.time is strictly greater than TimeToDestroy; an equal time does not
    /// count.
    /// </summary>
    public bool TimeReached => TimeToDestroy < Time.time; 

    public void Destroy()
    {
        if(Player !=  null) 
        {
            Player.Recycle();
        }
    }
}
