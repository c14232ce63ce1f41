namespace Rebellion.Utilities.Dev
{
    public enum CellNodeBuildDirection
    {
        Right, Left, Up, Down
    }
}
