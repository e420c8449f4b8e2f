/*
 * Loads and caches, per series, the mapped NetSuite properties for each record type and
 * header-or-line level from the mapping tables. LoadProperties builds the SQL for the pair, reads
 * each row's prop id, field name, missing flag and pipe-delimited type info, and stores the
 * properties in an NsMappedPropertySet under a key such as "estimate-1". Fields flagged as missing
 * are left out and logged together in one message. LoadProperties must run for a pair before
 * EnumProperties, which hands out clones so that callers can set values without altering the
 * cache.
 */
namespace Renlerio.NetSuite.Core
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Renlerio.Common;
    using Renlerio.Common.DataAccess;
    using Renlerio.Common.Diagnostics;
    using Renlerio.Common.Utility;
    using Renlerio.MPC.Common.Integration.PropertyMappings;
    using Renlerio.MPC.Common.Integration.PropertyMappings.Objects;

   public class NsMappedPropertyRegistry
   {
      private readonly SeriesIdentifier _seriesId;
      /// <summary>
      /// Keyed by GetKeyStr, so each record type and level pair is loaded at most once per
      /// registry.
      /// </summary>
      private readonly CaseInsensitiveDictionary<NsMappedPropertySet> _propSets;

      public NsMappedPropertyRegistry(SeriesIdentifier seriesId)
      {
         _seriesId = seriesId;
         _propSets = new CaseInsensitiveDictionary<NsMappedPropertySet>();
      }

      public string GetKeyStr(NsRecordType recordType, bool isHeader)
      {
         // Example: an estimate header gives "estimate-1", and its lines give "estimate-0".
         return $"{recordType.ToString()}-{(isHeader ? 1 : 0)}";
      }

      public void LoadProperties(NsRecordType recordType, bool isHeader)
      {
         // Already loaded for this pair, so the database is not queried again.
         if (_propSets.ContainsKey(GetKeyStr(recordType, isHeader)))
         {
            return;
         }

         NsMappedPropertySet props = new NsMappedPropertySet(recordType, isHeader);
         // The set is registered before the query runs, so later calls with the same pair return
         // at the early exit above.
         _propSets.Add(GetKeyStr(recordType, isHeader), props);
         var custPropRemoved = new DelimitedString("\r\n");
         using (var cmd = new DataCommand(getMappedPropTableQuery(recordType, isHeader, _seriesId)))
         using (var dr = Data.GetDataReader(cmd))
         {
            while (dr.Read())
            {
               // Column order matches the SELECT list: 0 prop id, 1 NetSuite field name, 2 missing
               // flag, 3 HostEntityType type info.
               string fieldName = dr.IsDBNull(1) ? null : dr.GetString(1);
               string customTypeInfo = dr.IsDBNull(3) ? null : dr.GetString(3);
               string hostType = String.Empty;
               string internalId = String.Empty;
               string valueTypeId = String.Empty;
               // The empty-string defaults above are replaced, because getCustomTypeValues first
               // resets all three outputs to null.
               getCustomTypeValues(customTypeInfo, out hostType, out internalId, out valueTypeId);
               // A row flagged as missing is only recorded for the summary log and never becomes a
               // property.
               if (!dr.IsDBNull(2) && dr.GetBoolean(2))
               {
                  custPropRemoved.Append(fieldName);
               }
               else
               {
                  var propId = dr.IsDBNull(0) ? null : dr.GetString(0);
                  // Rows without an identifier cannot be keyed in the set, so they are logged and
                  // skipped.
                  if (propId != null)
                  {
                     Log.WriteDiagIf(DiagLogConfig.ProcessingSwitch, () => $"Registering {recordType} mapped property {propId} -> {fieldName}", "Registering Mapped Prop");
                     var prop = new NsMappedProperty() { Id = propId, FieldName = fieldName, HostEntityType = hostType, InternalId = internalId, ValueTypeId = valueTypeId };
                     props.Add(prop);
                  }
                  else
                  {
                     Log.Write("Skipped the loading of property [" + fieldName + "] because its identifier was NULL.");
                  }
               }
            }
         }

         // One log entry lists all suppressed field names, separated by line breaks.
         if (custPropRemoved.Length > 0)
         {
            Log.Write($"The following NetSuite {recordType.ToString()} fields were unresolved when published and will not be used:\r\n{custPropRemoved}", $"Ax {recordType.ToString()} fields suppressed");
         }
      }

      /// <summary>
      /// Same split as MappedPropertyHelper.setTypeInfo, except that null or empty input leaves all
      /// three outputs null; example: "A|12" gives hostType "A", internalId "12" and valueTypeId
      /// null.
      /// </summary>
      private void getCustomTypeValues(string customTypeInfo, out string hostType, out string internalId, out string valueTypeId)
      {
         hostType = null;
         internalId = null;
         valueTypeId = null;
         if (string.IsNullOrEmpty(customTypeInfo))
         {
            return;
         }
         var parts = customTypeInfo.Split(new string[] { "|" }, StringSplitOptions.None);
         if (parts.Length >= 1)
         {
            hostType = parts[0];
         }
         if (parts.Length >= 2)
         {
            internalId = parts[1];
         }
         if (parts.Length >= 3)
         {
            valueTypeId = parts[2];
         }
      }

      public IEnumerable<NsMappedProperty> EnumProperties(NsRecordType recordType, bool isHeader)
      {
         // Returns clones, so setting Value on a returned property leaves the cached set
         // unchanged.
         return _propSets[GetKeyStr(recordType, isHeader)].CloneProperties();
      }

      private static string getMappedPropTableQuery(NsRecordType recordType, bool isHeader, SeriesIdentifier seriesId)
      {
         string colName;
         string missingFlagColName;
         getMappedPropTableColNames(recordType, isHeader, out colName, out missingFlagColName);
         string sql;
         // Header properties of every type except workOrder are read from the header property
         // tables; work order headers and all line-level properties use the item property query.
         if (isHeader && recordType != NsRecordType.workOrder)
         {
            // Single quotes are doubled so that the series id stays within the N'...' literal.
            var safeSeriesId = seriesId.SeriesId?.Replace("'", "''");
            // The field-name column is selected twice, so for headers the property id equals the
            // NetSuite field name.
            sql = $"SELECT DISTINCT hp.{colName}, hp.{colName}, hp.{missingFlagColName}, hp.HostEntityType FROM dbo.CT_HeaderProp hp INNER JOIN dbo.CT_SeriesHeaderProp shp ON shp.PublishSetID = hp.PublishSetID AND shp.FieldName = hp.FieldName WHERE shp.PublishSetID = {seriesId.PublishSetId} AND shp.SeriesID = N'{safeSeriesId}' AND hp.{colName} IS NOT NULL";
         }
         else
         {
            // Only non-meta properties joined to a category property row and having a field name
            // for this record type are returned; the series id is not used in this branch.
            sql = $"SELECT DISTINCT p.PropID, p.{colName}, p.{missingFlagColName}, p.HostEntityType FROM dbo.CT_CRMProp p INNER JOIN CT_CatProp cp ON p.PublishSetID = cp.PublishSetID AND p.PropID = cp.PropID WHERE p.PublishSetID = {seriesId.PublishSetId} AND p.{colName} IS NOT NULL AND p.IsMetaProperty = 0";
         }

         return sql;
      }

      private static void getMappedPropTableColNames(NsRecordType recordType, bool isHeader, out string colName, out string missingFlagColName)
      {
         // Chooses the field-name column and its missing-flag column by record type; sales orders
         // and shopping cart items share the order columns, and a work order uses different
         // columns for header and lines.
         switch (recordType)
         {
            case NsRecordType.salesOrder:
            case NsRecordType.shoppingCartExtItem:
               colName = "NsOrderFieldName";
               missingFlagColName = "IsNsOrderFieldMissing";
               break;
            case NsRecordType.estimate:
               colName = "NsQuoteFieldName";
               missingFlagColName = "IsNsQuoteFieldMissing";
               break;
            case NsRecordType.opportunity:
               colName = "NsOpportunityFieldName";
               missingFlagColName = "IsNsOpportunityFieldMissing";
               break;
            case NsRecordType.workOrder:
               if (isHeader)
               {
                  colName = "NSProdOrderFieldName";
                  missingFlagColName = "IsNSProdOrderFieldMissing";
               }
               else
               {
                  colName = "NsComponentFieldName";
                  missingFlagColName = "IsNsComponentFieldMissing";
               }
               break;
            case NsRecordType.manufacturingRouting:
               colName = "NSRoutingFieldName";
               missingFlagColName = "IsNSRoutingFieldMissing";
               break;
            case NsRecordType.inventoryItem:
               colName = "NsItemFieldName";
               missingFlagColName = "IsNsItemFieldMissing";
               break;
            default:
               // Any other record type throws, so LoadProperties fails for it after the empty set
               // has already been registered.
               throw new ArgumentException("Unsupported entity type for loading mapped properties: " + recordType.ToString(), nameof(recordType));
         }
      }
   }

   public sealed class NsMappedPropertySet
   {
      public NsRecordType Type { get; private set; }
      public bool IsHeader { get; private set; }

      private readonly CaseInsensitiveDictionary<NsMappedProperty> _props = new CaseInsensitiveDictionary<NsMappedProperty>();

      public NsMappedPropertySet(NsRecordType type, bool isHeader)
      {
         IsHeader = isHeader;
         Type = type;
      }

      public void Add(NsMappedProperty prop)
      {
         // Keyed by Id, so lookups in the set ignore case.
         _props.Add(prop.Id, prop);
      }

      internal IEnumerable<NsMappedProperty> EnumProperties()
      {
         return _props.Values;
      }

      internal IEnumerable<NsMappedProperty> CloneProperties()
      {
         List<NsMappedProperty> props = new List<NsMappedProperty>();
         foreach (var prop in _props.Values)
         {
            // MemberwiseClone gives each caller its own copy of every property.
            props.Add(prop.Clone() as NsMappedProperty);
         }

         return props;
      }
   }
}
