namespace WPPXNA.AI.AStar
{
    /// <summary>
    /// Judges paths for one force: AStar asks CanEnter for every node it expands.
    /// PathChecker and TaskForce implement it.
    /// </summary>
    public interface IPathChecker
    {
        /// <summary>True when the force may enter loc on its way to dest.</summary>
        bool CanEnter(IPathable loc, IPathable dest);
    }
}
