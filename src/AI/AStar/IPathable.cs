namespace WPPXNA.AI.AStar
{
    /// <summary>
    /// A node the path finder can route through. Location is the only kind: AStar walks its
    /// ConnectedBases, costs steps with GetRouteDistanceTo and estimates with MapPoint.
    /// </summary>
    public interface IPathable
    {
    }
}
