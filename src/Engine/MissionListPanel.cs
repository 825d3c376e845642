namespace WPPXNA.Engine
{
    /// <summary>
    /// List of the missions a selected task force may take against a target base. Nothing creates
    /// one any more: missions are chosen by clicking the target on the map, and the type is kept
    /// only for MapBoard's field, which stays null.
    /// </summary>
    public class MissionListPanel : ListPanel
    {
        /// <summary>
        /// Only passes the application on, because ListPanel has no constructor without it.
        /// </summary>
        private MissionListPanel(WPP app)
            : base(app)
        {
        }
    }
}
