namespace Renlerio.NetSuite.Core
{
    using MPC.Common.Integration;

    /// <summary>
    /// Base of customer extensions that run around saving a configured record to NetSuite.
    /// </summary>
    public abstract class NsWebIntegratorExtensionBase
    {
        /// <summary>
        /// Runs before the save; setting cancelSave stops it.
        /// </summary>
        public abstract void BeforeSaveToNs(NsContext nsContext, string xmlConfiguration, SaveContext saveContext, out bool cancelSave);

        /// <summary>
        /// Runs after the save, or after it was cancelled; saved tells which.
        /// </summary>
        public abstract void AfterSaveToNs(NsContext nsContext, bool saved, string xmlConfiguration, SaveContext saveContext);
    }
}
