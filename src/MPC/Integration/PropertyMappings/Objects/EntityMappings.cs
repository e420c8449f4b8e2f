namespace Renlerio.MPC.Common.Integration.PropertyMappings.Objects
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Renlerio.Common.Utility;

    /// <summary>
    /// What a mapped property does when the configuration does not hold it.
    /// </summary>
    public enum MissingBehavior
    {
        /// <summary>The mapping's DefaultValue is used.</summary>
        Default,
        Skip,
        Throw
    }

    /// <summary>
    /// The mappings of one entity type, with the collection and reference entities below it.
    /// </summary>
    public class EntityMappings
    {
        public EntityMappings(string entityType, XElement mappingsElem, bool withChildEntities)
        {
            Entity = new MappedReferenceEntity(entityType, mappingsElem);
            CollectionEntities = withChildEntities
                ? mappingsElem.Elements("collection").Select(e => new MappedReferenceEntity(e.GetAttrValue("type"), e)).ToList()
                : new List<MappedReferenceEntity>();
            ReferenceEntities = withChildEntities ? Entity.ReferenceEntities : new List<MappedReferenceEntity>();
        }

        public MappedReferenceEntity Entity { get; }

        public List<MappedReferenceEntity> CollectionEntities { get; }

        public List<MappedReferenceEntity> ReferenceEntities { get; }
    }

    /// <summary>
    /// An entity's mapped properties, and the entities it references in turn.
    /// </summary>
    public class MappedReferenceEntity
    {
        public MappedReferenceEntity(string type, XElement entityElem)
        {
            Type = type;
            Mappings = entityElem.Elements("map").Select(e => new MappedOutboundProp(e)).ToList();
            ReferenceEntities = entityElem.Elements("reference").Select(e => new MappedReferenceEntity(e.GetAttrValue("type"), e)).ToList();
        }

        public string Type { get; }

        public List<MappedOutboundProp> Mappings { get; }

        public List<MappedReferenceEntity> ReferenceEntities { get; }
    }

    /// <summary>
    /// One outbound mapping, read from a "map" element's attributes: prop, target, header, default,
    /// missing and ref ("hostType|internalId|valueTypeId").
    /// </summary>
    public class MappedOutboundProp
    {
        public MappedOutboundProp(XElement mapElem)
        {
            PropID = mapElem.GetAttrValue("prop");
            TargetAttributeName = mapElem.GetAttrValue("target");
            HostHeaderName = mapElem.GetAttrValue("header");
            DefaultValue = mapElem.GetAttrValue("default");
            MissingBehavior = (MissingBehavior)System.Enum.Parse(typeof(MissingBehavior), mapElem.GetAttrValue("missing", "Default"), true);
            RefEntityName = mapElem.GetAttrValue("ref");
        }

        public string PropID { get; }

        public string TargetAttributeName { get; }

        public string HostHeaderName { get; }

        public string DefaultValue { get; }

        public MissingBehavior MissingBehavior { get; }

        public string RefEntityName { get; }
    }
}
