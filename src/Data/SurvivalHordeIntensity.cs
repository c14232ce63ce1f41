namespace Rebellion.Data
{
    public enum SurvivalHordeIntensity
    {
        None,
        Medium,
        High
    }
}
