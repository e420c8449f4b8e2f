namespace Renlerio.MPC.Common.Integration.NetSuite.Configuration
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Web.SessionState;

    /// <summary>
    /// Bounds how many actions of one session run at once, by the session's id.
    /// </summary>
    public static class SessionLimitedAccessManager
    {
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> _sessionLimits = new ConcurrentDictionary<string, SemaphoreSlim>();

        /// <summary>
        /// Runs the action once fewer than MaxConcurrentConnectionsPerSession actions of the session
        /// are running; the limit in force when the session first calls holds for that session.
        /// </summary>
        public static void ExecuteAction(Action action, HttpSessionState sessionState)
        {
            var limit = _sessionLimits.GetOrAdd(sessionState.SessionID,
                id => new SemaphoreSlim(Math.Max(1, NetSuiteSettings.MaxConcurrentConnectionsPerSession)));
            limit.Wait();
            try
            {
                action();
            }
            finally
            {
                limit.Release();
            }
        }
    }
}
