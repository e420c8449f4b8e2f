/*
 * Collects string constants shared across the integration: proxy version labels with a proxy type
 * name, record and sublist property names, custom column and body field IDs, and custom record and
 * entity field IDs around configuration storage. They are compile-time consts, so code in other
 * assemblies embeds the values when built and only sees changes after a rebuild.
 */
namespace Renlerio.NetSuite.Core
{
    public static class Globals
    {
        #region ProxyVersions

        /// <summary>
        /// Each label repeats its constant name with the underscore turned into a dot; for example,
        /// ProxyVersion_Ns2013_1 holds Ns2013.1.
        /// </summary>
        public const string ProxyVersion_Ns2012_2 = "Ns2012.2";
        public const string ProxyVersion_Ns2013_1 = "Ns2013.1";
        public const string ProxyVersion_Ns2013_2 = "Ns2013.2";
        public const string ProxyVersion_Ns2014_1 = "Ns2014.1";
        public const string ProxyVersion_Ns2014_2 = "Ns2014.2";
        public const string ProxyVersion_Ns2015_1 = "Ns2015.1";
        public const string ProxyVersion_Ns2015_2 = "Ns2015.2";
        public const string ProxyVersion_Ns2016_1 = "Ns2016.1";
        public const string ProxyVersion_Ns2016_2 = "Ns2016.2";
        public const string ProxyVersion_Ns2017_1 = "Ns2017.1";
        public const string ProxyVersion_Ns2017_2 = "Ns2017.2";
        public const string ProxyVersion_Ns2018_1 = "Ns2018.1";
        public const string ProxyVersion_Ns2018_2 = "Ns2018.2";
        /// <summary>
        /// Assembly-qualified form: the full type name, a comma, then the assembly name, which is
        /// the shape Type.GetType accepts.
        /// </summary>
        public const string ProxyVersionType_Ns = "Renlerio.NetSuite.Core.Sdk.NsServiceProxy, Renlerio.NetSuite.Core.Sdk";

        #endregion // ProxyVersions

        #region SoftCfgConstants

        /// <summary>
        /// Pairs such as itemList and item, or locationList and location, name a list property and
        /// its single entry.
        /// </summary>
        public const string ItemListProperty = "itemList";
        public const string ItemProperty = "item";
        public const string LocationListProperty = "locationList";
        public const string LocationProperty = "location";
        public const string EntityProperty = "entity";
        public const string SourceTransactionIdProperty = "sourceTransactionId";
        public const string SourceTransactionLineProperty = "sourceTransactionLine";
        public const string SpecialOrderProperty = "specialOrder";
        public const string LineProperty = "line";

        #endregion // SoftCfgConstants

        #region ManufacturingWorkOrder Constants

        public const string NameProperty = "name";
        public const string RouteStepListProperty = "routingStepList";
        /// <summary>
        /// The same spelling also appears as a member of NsRecordType.
        /// </summary>
        public const string RouteStepProperty = "manufacturingRoutingRoutingStep";

        #endregion // ManufacturingWorkOrder Constants

        #region Column Definitions

        /// <summary>
        /// IDs starting with custcol are line column fields, while the value under
        /// CustColumnName_CreatedFrom starts with custbody, a transaction body field.
        /// </summary>
        public const string CustColumnName_LineNumber = "custcolexp_linenumber";
        public const string CustColumnName_NestedLineNumber = "custcolexp_nestedlinenumber";
        public const string CustColumnName_RecordId = "custcolexp_recordid";
        public const string CustColumnName_WorkOrder = "custcolexp_workorder";
        public const string CustColumnName_CreatedFrom = "custbodyexp_createdfrom";

        #endregion // Column Definitions

        public const string CustomFieldList = "customFieldList";
        /// <summary>
        /// The Type.FullName form of a CustomFieldRef array: namespace-qualified and with no
        /// assembly part.
        /// </summary>
        public const string CustomFieldRefArrayTypeName = "Renlerio.NetSuite.Core.Sdk.Svc.CustomFieldRef[]";

        public const string CustomBodyConfig = "custbodyexp_config";
        public const string CustomRecordConfig = "customrecordexp_config";
        public const string CustomRecordConfigChunkField = "custrecordexp_configchunk";
        public const string CustomRecordConfigIdField = "custrecordexp_configid";
        public const string CustomRecordConfigTypeField = "custrecordexp_configtype";
        public const string CustomRecordShoppingCartItem = "customrecordexp_shoppingcartitem";
        /// <summary>
        /// These two entity field IDs are all upper case, unlike the lower case custom IDs above.
        /// </summary>
        public const string CustomRenlerioUserField = "CUSTENTITYRENLERIOUSER";
        public const string CustomRenlerioTestUserField = "CUSTENTITYRENLERIOTESTUSER";
    }
}
