namespace Rebellion.Utilities.DevCellMenus
{
    public enum CellNodeMenuType
    {
        Main, PlayerDialog, SpawnEnemies, SpawnEnemyWave, SelectWavePopulation, SelectWaveSettings
    }
}
