namespace Renlerio.MPC.Common.Integration.PropertyMappings
{
    using System;
    using System.Xml.Linq;
    using Renlerio.Common.DataAccess;
    using Renlerio.MPC.Common.Integration.PropertyMappings.Objects;

    [Flags]
    public enum MappingDirectionFlags
    {
        Outbound = 1
    }

    public enum MappingKind
    {
        /// <summary>Only the entity's own mappings, without its collection and reference entities.</summary>
        TopLevel
    }

    /// <summary>
    /// Loads property mappings from the integrator database, which holds one mapping document per
    /// direction, host, series and entity type.
    /// </summary>
    public static class EntityMappingsUtil
    {
        /// <summary>
        /// Gets the mappings of the entity type, or null when none are stored. A document is a
        /// "mappings" element holding "map" elements, "collection" elements and (nested)
        /// "reference" elements, each entity element with a "type" attribute.
        /// </summary>
        public static EntityMappings LoadMappings(MappingDirectionFlags direction, string host, string seriesId, string entityType, MappingKind? kind = null)
        {
            const string sql = "SELECT MappingXml FROM dbo.EntityMapping WHERE Direction = @direction AND Host = @host AND SeriesID = @seriesId AND EntityType = @entityType";
            using (var cmd = new DataCommand(sql).AddParameter("direction", direction.ToString()).AddParameter("host", host)
                .AddParameter("seriesId", seriesId).AddParameter("entityType", entityType))
            using (var dr = Data.GetDataReader(cmd))
            {
                if (!dr.Read())
                {
                    return null;
                }

                return new EntityMappings(entityType, XElement.Parse(dr.GetString(0)), kind != MappingKind.TopLevel);
            }
        }
    }
}
