namespace Renlerio.Common.DataAccess
{
    using System;
    using Npgsql;

    /// <summary>
    /// One SQL command against the integrator database. Values go in as parameters, named in the
    /// SQL as @name. Disposing the command closes its connection.
    /// </summary>
    public sealed class DataCommand : IDisposable
    {
        public DataCommand(string sql)
        {
            Command = new NpgsqlCommand(sql);
        }

        internal NpgsqlCommand Command { get; }

        /// <summary>
        /// Adds a parameter value; null is sent as a database NULL.
        /// </summary>
        public DataCommand AddParameter(string name, object value)
        {
            Command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return this;
        }

        public void Dispose()
        {
            Command.Connection?.Dispose();
            Command.Dispose();
        }
    }
}
