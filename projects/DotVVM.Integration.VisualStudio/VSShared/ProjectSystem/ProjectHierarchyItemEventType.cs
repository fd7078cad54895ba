namespace DotVVM.Integration.VisualStudio.VSShared.ProjectSystem
{
    /// <summary>
    /// Unload is pinned to 100, so Removed is 101, while the load-side events stay at 0 to 2.
    /// </summary>
    public enum HierarchyEventType
    {
        /// <summary>
        /// The project was loaded.
        /// </summary>
        Load,
        /// <summary>
        /// The project was renamed.
        /// </summary>
        Renamed,
        /// <summary>
        /// The project was added.
        /// </summary>
        Added,
        /// <summary>
        /// The project is being unloaded.
        /// </summary>
        Unload = 100,

        /// <summary>
        /// The project is being Removed.
        /// </summary>
        Removed,
    }

    public enum ProjectHierarchyItemEventType
    {
        /// <summary>
        /// AddOrUpdate is zero, the default value.
        /// </summary>
        AddOrUpdate,
        Delete
    }
}
