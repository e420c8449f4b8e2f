-- Integrator database (PostgreSQL). Load it as the integrator role, whose search_path starts
-- with dbo: the given registry SQL names CT_CatProp without its schema.
CREATE SCHEMA IF NOT EXISTS dbo;

-- Header properties per publish set; each Ns*FieldName column names the NetSuite field a
-- property maps to on that record type, and its Is*Missing flag marks a field that was
-- unresolved when published.
CREATE TABLE IF NOT EXISTS dbo.CT_HeaderProp (
    PublishSetID integer NOT NULL,
    FieldName text NOT NULL,
    NsOrderFieldName text,
    IsNsOrderFieldMissing boolean NOT NULL DEFAULT false,
    NsQuoteFieldName text,
    IsNsQuoteFieldMissing boolean NOT NULL DEFAULT false,
    NsOpportunityFieldName text,
    IsNsOpportunityFieldMissing boolean NOT NULL DEFAULT false,
    NSRoutingFieldName text,
    IsNSRoutingFieldMissing boolean NOT NULL DEFAULT false,
    NsItemFieldName text,
    IsNsItemFieldMissing boolean NOT NULL DEFAULT false,
    HostEntityType text,
    PRIMARY KEY (PublishSetID, FieldName)
);

-- Header properties used by a series.
CREATE TABLE IF NOT EXISTS dbo.CT_SeriesHeaderProp (
    PublishSetID integer NOT NULL,
    SeriesID text NOT NULL,
    FieldName text NOT NULL,
    PRIMARY KEY (PublishSetID, SeriesID, FieldName)
);

-- Line (option) properties per publish set, with the same field/missing column pairs;
-- HostEntityType holds "hostType|internalId|valueTypeId".
CREATE TABLE IF NOT EXISTS dbo.CT_CRMProp (
    PublishSetID integer NOT NULL,
    PropID text NOT NULL,
    NsOrderFieldName text,
    IsNsOrderFieldMissing boolean NOT NULL DEFAULT false,
    NsQuoteFieldName text,
    IsNsQuoteFieldMissing boolean NOT NULL DEFAULT false,
    NsOpportunityFieldName text,
    IsNsOpportunityFieldMissing boolean NOT NULL DEFAULT false,
    NSProdOrderFieldName text,
    IsNSProdOrderFieldMissing boolean NOT NULL DEFAULT false,
    NsComponentFieldName text,
    IsNsComponentFieldMissing boolean NOT NULL DEFAULT false,
    NSRoutingFieldName text,
    IsNSRoutingFieldMissing boolean NOT NULL DEFAULT false,
    NsItemFieldName text,
    IsNsItemFieldMissing boolean NOT NULL DEFAULT false,
    HostEntityType text,
    IsMetaProperty integer NOT NULL DEFAULT 0,
    PRIMARY KEY (PublishSetID, PropID)
);

-- Properties used by a category of the publish set.
CREATE TABLE IF NOT EXISTS dbo.CT_CatProp (
    PublishSetID integer NOT NULL,
    PropID text NOT NULL,
    PRIMARY KEY (PublishSetID, PropID)
);

-- NetSuite item per configurator option id, as "recordType|internalId".
CREATE TABLE IF NOT EXISTS dbo.OptionMrpId (
    OptionID text PRIMARY KEY,
    MrpID text NOT NULL
);

-- Context property fields per entity.
CREATE TABLE IF NOT EXISTS dbo.ContextPropField (
    EntityName text NOT NULL,
    FieldName text NOT NULL,
    PRIMARY KEY (EntityName, FieldName)
);

-- One property mapping document (XML) per direction, host, series and entity type.
CREATE TABLE IF NOT EXISTS dbo.EntityMapping (
    Direction text NOT NULL,
    Host text NOT NULL,
    SeriesID text NOT NULL,
    EntityType text NOT NULL,
    MappingXml text NOT NULL,
    PRIMARY KEY (Direction, Host, SeriesID, EntityType)
);
