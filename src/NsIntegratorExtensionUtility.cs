/*
 * Calls a custom extension's before-save and after-save hooks, logging any exception instead of
 * letting it propagate. A failure in the before-save hook forces cancelSave to true, and the
 * after-save hook is told whether the save went ahead by receiving the inverse of cancelSave.
 */
namespace Renlerio.NetSuite.Core
{
    using System;

    using Renlerio.Common.Utility;
    using Renlerio.MPC.Common.Integration;

    public class NsIntegratorExtensionUtility
    {
        public static void BeforeSaveToNs(NsWebIntegratorExtensionBase extension, NsContext nsContext, SaveContext saveContext, string xmlConfiguration, out bool cancelSave)
        {
            try
            {
                extension.BeforeSaveToNs(nsContext, xmlConfiguration, saveContext, out cancelSave);
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "An unhandled error was thrown in the custom Extension's BeforeSaveToNs() method.");
                // A failed hook counts as a request to cancel, so the save does not proceed after
                // an extension error.
                cancelSave = true;
            }
        }

        public static void AfterSaveToNs(NsWebIntegratorExtensionBase extension, NsContext nsContext, SaveContext saveContext, string xmlConfiguration, bool cancelSave)
        {
            try
            {
                // Passes !cancelSave, so the extension receives true when the save was not
                // cancelled.
                extension.AfterSaveToNs(nsContext, !cancelSave, xmlConfiguration, saveContext);
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "An unhandled error was thrown in the custom Extension's AfterSaveToNs() method.");
            }
        }
    }
}
