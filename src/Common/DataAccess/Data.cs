namespace Renlerio.Common.DataAccess
{
    using System;
    using System.Data;
    using Npgsql;

    /// <summary>
    /// Runs commands on the integrator database (PostgreSQL). The connection string is a setting:
    /// the environment variable INTEGRATOR_DB, or ConnectionString set by the host.
    /// </summary>
    public static class Data
    {
        public static string ConnectionString { get; set; } = Environment.GetEnvironmentVariable("INTEGRATOR_DB");

        /// <summary>
        /// Opens a connection for the command and runs it; the reader is read while the command is
        /// not yet disposed.
        /// </summary>
        public static IDataReader GetDataReader(DataCommand command)
        {
            command.Command.Connection = new NpgsqlConnection(ConnectionString);
            command.Command.Connection.Open();
            return command.Command.ExecuteReader();
        }
    }
}
