namespace Renlerio.MPC.Common.Integration.NetSuite.Configuration
{
    /// <summary>
    /// When routes are created for configured work orders.
    /// </summary>
    public enum RouteCreateBehavior
    {
        /// <summary>No routes are created; work orders follow the item's bill of materials.</summary>
        UseBillOfMaterialList,
        /// <summary>Routes are created or reused for every configured assembly.</summary>
        Singly,
        /// <summary>Routes are created only for assemblies created in the same run.</summary>
        Independently
    }

    /// <summary>
    /// What happens to the component lines a work order already has.
    /// </summary>
    public enum WorkorderBehavior
    {
        Append,
        ClearAll
    }

    /// <summary>
    /// How the default assemblies of configured work orders are made to exist.
    /// </summary>
    public enum CreateDefaultAssembliesBehavior
    {
        /// <summary>Each assembly is looked up and, when missing, created with its members.</summary>
        Singly,
        /// <summary>Cached assemblies get their member list replaced without being loaded.</summary>
        Indirectly
    }

    /// <summary>
    /// The integration's NetSuite settings, set by the host.
    /// </summary>
    public static class NetSuiteSettings
    {
        public static RouteCreateBehavior RouteCreateBehavior { get; set; } = RouteCreateBehavior.UseBillOfMaterialList;

        public static WorkorderBehavior WorkorderBehavior { get; set; } = WorkorderBehavior.Append;

        public static CreateDefaultAssembliesBehavior CreateDefaultAssembliesBehavior { get; set; } = CreateDefaultAssembliesBehavior.Singly;

        /// <summary>
        /// Gets or sets how many NetSuite calls one session may run at once; 1 or less runs them
        /// one after another.
        /// </summary>
        public static int MaxConcurrentConnectionsPerSession { get; set; } = 1;

        /// <summary>
        /// Gets or sets the item id of the item placed in new assemblies until they get members.
        /// </summary>
        public static string RequiredItem { get; set; }

        /// <summary>
        /// Gets or sets the item id of the item whose lines are dropped from saved work orders.
        /// </summary>
        public static string WorkorderRequiredItem { get; set; }

        public static bool CreateMissingProductsEnabled { get; set; }

        public static bool RetrieveProductIdsEnabled { get; set; } = true;

        public static bool UseItemCacheEnabled { get; set; } = true;

        public static bool DeleteExistingWorkorders { get; set; }

        public static NsVersion Version { get; set; }
    }
}
