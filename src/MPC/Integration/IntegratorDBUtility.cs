/*
 * Answers lookups from the integrator database, with each method running one parameterized query.
 * Every call opens its own connection through Data.GetDataReader and disposes the command and
 * reader when done, which closes that connection, so nothing is held between calls.
 */
namespace Renlerio.MPC.Common.Integration
{
    using System.Collections.Generic;
    using Renlerio.Common.DataAccess;

    /// <summary>
    /// Reads the integrator database's item ids and context properties.
    /// </summary>
    public static class IntegratorDBUtility
    {
        /// <summary>
        /// Gets the item id ("recordType|internalId") stored for the option, or "" when none is.
        /// </summary>
        public static string GetMrpIdByOptionId(string optionId)
        {
            using (var cmd = new DataCommand("SELECT MrpID FROM dbo.OptionMrpId WHERE OptionID = @optionId").AddParameter("optionId", optionId))
            using (var dr = Data.GetDataReader(cmd))
            {
                // No matching row and a NULL column both give the empty string.
                return dr.Read() && !dr.IsDBNull(0) ? dr.GetString(0) : string.Empty;
            }
        }

        public static int GetContextPropCount(string entityName)
        {
            using (var cmd = new DataCommand("SELECT COUNT(*) FROM dbo.ContextPropField WHERE EntityName = @entityName").AddParameter("entityName", entityName))
            using (var dr = Data.GetDataReader(cmd))
            {
                dr.Read();
                // COUNT(*) always returns one row as a PostgreSQL bigint, so it is read as Int64
                // and narrowed to int.
                return (int)dr.GetInt64(0);
            }
        }

        public static IEnumerable<string> GetContextPropFields(string entityName)
        {
            // Rows are copied into a list before the reader closes, so callers can enumerate the
            // result with no connection open; no matching rows give an empty list.
            var fields = new List<string>();
            using (var cmd = new DataCommand("SELECT FieldName FROM dbo.ContextPropField WHERE EntityName = @entityName ORDER BY FieldName").AddParameter("entityName", entityName))
            using (var dr = Data.GetDataReader(cmd))
            {
                while (dr.Read())
                {
                    fields.Add(dr.GetString(0));
                }
            }

            return fields;
        }
    }
}
