namespace Rebellion.Utilities.Dev
{
    public enum CellAreaType
    {
        Full,
        View
    }
}
