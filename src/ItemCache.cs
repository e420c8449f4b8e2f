/*
 * Keeps a process-wide, case-insensitive map from item ids to "recordType|internalId" strings and
 * makes sure the NetSuite items a configuration needs exist before they are referenced.
 * VerifyItemsExist drives the bulk path: it resolves the required placeholder item, batch-resolves
 * sales lines by external id, then verifies assemblies, BOM materials and finally the remaining
 * sales lines, each set serially or through concurrent tasks depending on
 * MaxConcurrentConnectionsPerSession. Every verification goes through VerifyExists, which tries
 * the memory cache, a known internal id and the integrator database before asking the web service
 * and, when settings allow, creating the record. Within this class every read and write of the map
 * takes _itemsLocker, and the first value stored for an id is kept. ExpireItems clears the map and
 * the two lazily resolved required-item references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.SessionState;
using Renlerio.Common;
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration;
using Renlerio.MPC.Common.Integration.NetSuite.Configuration;
using Renlerio.NetSuite.Core.Entities;

namespace Renlerio.NetSuite.Core
{
    public static class ItemCache
    {
        #region properties and fields

        private const string _salesLineUsage = "L";
        private const string _materialLineUsage = "M";
        
        /// <summary>
        /// Field names used both as keys of the mapped-property dictionaries and as NetSuite record
        /// fields; the bulk methods add a default under one of these keys only when the mapping
        /// lacks it, so mapped values always take precedence.
        /// </summary>
        private const string _salesDescPropName = "salesDescription";
        private const string _purchaseDescPropName = "purchaseDescription";
        private const string _assemblyDescPropName = "description";        
        private const string _itemIdName = "itemId";
        private const string _externalIdPropName = "externalId";

        /// <summary>
        /// Held only for short dictionary operations and never around web service or database
        /// calls, so another thread can add an id between a miss and a later insert.
        /// </summary>
        private static readonly object _itemsLocker = new object();
        /// <summary>
        /// Maps an item id, ignoring case, to an MRP id such as "assemblyItem|77" built by
        /// buildMRPId; entries are added only while UseItemCacheEnabled is on.
        /// </summary>
        private static CaseInsensitiveDictionary<string> _items = new CaseInsensitiveDictionary<string>();

        /// <summary>
        /// Filled on the first lookup that finds the id in the cache; while the id is not cached
        /// they stay null and the next call repeats the verification. ExpireItems resets them.
        /// </summary>
        private static NsRecordRef _requiredItemRef;
        private static NsRecordRef _workorderRequiredItemRef;

        /// <summary>
        /// Returns the shared dictionary itself, not a snapshot; code in this class reads it only
        /// while holding _itemsLocker.
        /// </summary>
        public static CaseInsensitiveDictionary<string> Items
        {
            get { return _items; }            
        }

        #endregion

        #region required Item methods

        /// <summary>
        /// Returns null when no required item is configured. Otherwise the first call verifies it
        /// as a nonInventorySaleItem with only its itemId mapped; isRuntimeCheckItem makes FindItem
        /// search even when RetrieveProductIdsEnabled is off and makes VerifyExists throw instead
        /// of creating the item when it is not found.
        /// </summary>
        public static NsRecordRef GetRequiredItemRef(INsServiceProxy client)
        {
            if (string.IsNullOrEmpty(NetSuiteSettings.RequiredItem))
            {
                return null;
            }
            if (_requiredItemRef == null)
            {
                var mappedProperties = new CaseInsensitiveDictionary<NsMappedProperty>();
                var itemIdProperty = new NsMappedProperty
                {
                    FieldName = _itemIdName,
                    Value = NetSuiteSettings.RequiredItem
                };
                mappedProperties.Add(_itemIdName, itemIdProperty);
                var itemCacheInfo = new ItemCacheInfo(mappedProperties, NsRecordType.nonInventorySaleItem);
                VerifyExists(client, NetSuiteSettings.RequiredItem, itemCacheInfo, isRuntimeCheckItem:true);             
                // The reference is read back from the cache, so with UseItemCacheEnabled off
                // GetNsRecordRef returns null, the field stays null and every call verifies again.
                _requiredItemRef = GetNsRecordRef(NetSuiteSettings.RequiredItem);
            }
            return _requiredItemRef;
        }

        /// <summary>
        /// Takes the text before the first '|' of the reference's internal id; GetNsRecordRef has
        /// already dropped the record type, so a cached "nonInventorySaleItem|42" gives "42".
        /// Returns an empty string when there is no reference.
        /// </summary>
        public static string GetRequiredItemInternalId(INsServiceProxy client)
        {
            var requiredItemRef = GetRequiredItemRef(client);
            if (requiredItemRef != null)
            {
                var requiredItemMRPId = requiredItemRef.InternalId;
                return requiredItemMRPId.Split(new[] { "|" }, StringSplitOptions.None)[0];
            }
            return string.Empty;
        }

        /// <summary>
        /// Same lazy verification as GetRequiredItemRef, applied to WorkorderRequiredItem and
        /// cached in its own field.
        /// </summary>
        public static NsRecordRef GetWorkorderRequiredItemRef(INsServiceProxy client)
        {
            if (_workorderRequiredItemRef == null)
            {
                var mappedProperties = new CaseInsensitiveDictionary<NsMappedProperty>();
                var itemIdProperty = new NsMappedProperty
                {
                    FieldName = _itemIdName,
                    Value = NetSuiteSettings.WorkorderRequiredItem
                };
                mappedProperties.Add(_itemIdName, itemIdProperty);
                var itemCacheInfo = new ItemCacheInfo(mappedProperties, NsRecordType.nonInventorySaleItem);
                VerifyExists(client, NetSuiteSettings.WorkorderRequiredItem, itemCacheInfo, isRuntimeCheckItem: true);
                _workorderRequiredItemRef = GetNsRecordRef(NetSuiteSettings.WorkorderRequiredItem);
            }
            return _workorderRequiredItemRef;
        }

        public static string GetWorkorderRequiredItemInternalId(INsServiceProxy client)
        {
            // Splits the same way as GetRequiredItemInternalId, so a reference with internal id
            // "42" gives "42".
            var requiredItemRef = GetWorkorderRequiredItemRef(client);
            if (requiredItemRef != null)
            {
                var requiredItemMRPId = requiredItemRef.InternalId;
                return requiredItemMRPId.Split(new[] { "|" }, StringSplitOptions.None)[0];
            }
            return string.Empty;
        }

        #endregion

        #region cache management methods

        /// <summary>
        /// Ensures itemId resolves to an MRP id and caches it. Lookups run in order: memory cache,
        /// the internal id on itemCacheInfo, the integrator database, then FindItem through the web
        /// service. A record is created only when all of these miss, only for non-runtime items and
        /// only with CreateMissingProductsEnabled; otherwise an ApplicationException names the
        /// item. A given assemblyItemMemberList becomes a created assembly's memberList.
        /// </summary>
        internal static void VerifyExists(INsServiceProxy client, string itemId, ItemCacheInfo itemCacheInfo, bool isRuntimeCheckItem = false, NsObject assemblyItemMemberList = null)
        {
            //check the cache first (or check the IntegratorData DB first and then web services)
            var cachedInternalId = FindCachedInternalId(itemId, itemCacheInfo);
            if (string.IsNullOrEmpty(cachedInternalId))
            {
                //Find or create the item
                var newRef = FindItem(client, itemId, itemCacheInfo, isRuntimeCheckItem);
                // Null here means the cache, the database and the service all missed, or the item
                // carries an external id that FindItem does not search by.
                if (newRef == null)
                {
                    if (isRuntimeCheckItem)
                    {
                        throw new ApplicationException(string.Format("Cannot determine required item product '{0}', NetSuite internal id could not be identified.", itemId));
                    }
                    if (!NetSuiteSettings.CreateMissingProductsEnabled)
                    {
                        throw new ApplicationException(string.Format("Product '{0}' does not exist, NetSuite internal id could not be identified.", itemId));
                    }
                    // The member list and description fields are settled before the mapped
                    // properties are applied to the new record.
                    var newProduct = client.CreateRecord(itemCacheInfo.ItemType);
                    switch (itemCacheInfo.ItemType)
                    {
                        case NsRecordType.assemblyItem:
                        case NsRecordType.lotNumberedAssemblyItem:
                        case NsRecordType.serializedAssemblyItem:
                            // Without a caller-supplied list, a new assembly gets a member list
                            // holding only the required item at quantity 0, with replaceAll set to
                            // true.
                            if (assemblyItemMemberList == null)
                            {
                                var requiredItem = client.CreateLineItem(NsRecordType.assemblyItem, GetRequiredItemRef(client), quantity: 0);
                                var requiredItemList = new NsObject();
                                requiredItemList.Add(requiredItem);
                                var memberList = new NsProperty(NsPropType.NsObject, "itemMember", requiredItemList);
                                var replaceAllProperty = new NsProperty(NsPropType.Boolean, "replaceAll", true);
                                var memberListObj = new NsObject();
                                memberListObj.Add(memberList);
                                memberListObj.Add(replaceAllProperty);
                                newProduct.Properties["memberList"].Value = memberListObj;
                            }
                            else
                            {
                                newProduct.Properties["memberList"].Value = assemblyItemMemberList;
                            }      
                            break;
                        // A service item record may lack a purchase or sales description field;
                        // those mappings are removed from the caller's itemCacheInfo so
                        // SetMappedProperties only sets fields the record has.
                        case NsRecordType.servicePurchaseItem:
                        case NsRecordType.serviceResaleItem:
                        case NsRecordType.serviceSaleItem:
                            if (!newProduct.Properties.ContainsKey(_purchaseDescPropName))
                            {
                                itemCacheInfo.MappedProperties.Remove(_purchaseDescPropName);
                            }
                            if (!newProduct.Properties.ContainsKey(_salesDescPropName))
                            {
                                itemCacheInfo.MappedProperties.Remove(_salesDescPropName);
                            }
                            break;
                    }
                    MappedPropertyHelper.SetMappedProperties(newProduct, itemCacheInfo.MappedProperties, client.Credential.Identifier.Version);                    
                    // Checked again just before saving because another task may have cached this
                    // id while the record was built; the method then returns without saving and
                    // without setting Created.
                    if (isCached(itemId))
                    {
                        //someone beat us to saving this, no need to save it twice
                        return;
                    }
                    newRef = client.Save(newProduct);
                    // Created lets verifyAssemblyItemsExist build routes only for assemblies saved
                    // here.
                    itemCacheInfo.Created = true;
                }
                // newRef comes from FindItem or from the save; getMRPId turns it into the type|id
                // form.
                cachedInternalId = getMRPId(newRef);
            }
            // Also reached on a cache or database hit; AddToCache ignores ids already present.
            AddToCache(itemId, cachedInternalId);
        }

        /// <summary>
        /// Throws when retrieving ids is disabled, unless this is a runtime check item. An item
        /// with an ExternalId is not searched and yields null, which sends VerifyExists to its
        /// create path; otherwise the item is fetched by itemId and cached when found.
        /// </summary>
        private static NsRecordRef FindItem(INsServiceProxy client, string itemId, ItemCacheInfo itemCacheInfo, bool isRuntimeCheckItem = false)
        {
            if (!NetSuiteSettings.RetrieveProductIdsEnabled && !isRuntimeCheckItem)
            {
                throw new ApplicationException(string.Format("Cannot determine internal id for product '{0}', You may need to perform a product sync.", itemId));
            }
            if (string.IsNullOrEmpty(itemCacheInfo.ExternalId))
            {
                var foundItem = client.GetItem(itemId);
                if (foundItem != null)
                {
                    var newRef = foundItem.RecordRef as NsRecordRef;
                    var cachedInternalId = getMRPId(newRef);
                    AddToCache(itemId, cachedInternalId);
                    return newRef;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a memory hit directly. Otherwise builds a value from itemCacheInfo.InternalId
        /// with the untrimmed ItemType name, so InternalId "77" on an assemblyItem gives
        /// "assemblyItem|77", or else asks the integrator database by item id. A value found either
        /// way is cached; an empty string means not found.
        /// </summary>
        private static string FindCachedInternalId(string itemId, ItemCacheInfo itemCacheInfo)
        {
            lock (_itemsLocker)
            {
                if (_items.ContainsKey(itemId))
                {
                    return _items[itemId];
                }
            }
            var cachedInternalId = string.Empty;
            if (!string.IsNullOrEmpty(itemCacheInfo.InternalId))
            {
                //if we have an internal id, we dont need to worry about external ids
                cachedInternalId = buildMRPId(itemCacheInfo.ItemType.ToString(), itemCacheInfo.InternalId);
            }
            if (string.IsNullOrEmpty(cachedInternalId))
            {
                cachedInternalId = IntegratorDBUtility.GetMrpIdByOptionId(itemId);
                // A database answer without a '|' is not in type|id form and is discarded, so the
                // item falls through to the service lookup.
                if (!cachedInternalId.Contains('|'))
                {
                    cachedInternalId = string.Empty;
                }
            }
            if (!string.IsNullOrEmpty(cachedInternalId))
            {
                AddToCache(itemId, cachedInternalId);
            }
            return cachedInternalId;
        }

        /// <summary>
        /// Does nothing while UseItemCacheEnabled is off, so callers that read back from the cache
        /// then get nothing; the first value for an id wins and later ones are dropped.
        /// </summary>
        private static void AddToCache(string itemId, string mrpId)
        {
            if (NetSuiteSettings.UseItemCacheEnabled)
            {
                lock (_itemsLocker)
                {
                    if (_items.ContainsKey(itemId))
                    {
                        //someone beat us to adding this, no need to save it twice                        
                        return;
                    }
                    _items.Add(itemId, mrpId);
                }
            }
        }

        /// <summary>
        /// Rebuilds a reference from the cached value: "assemblyItem|77" splits into two parts and
        /// gives internal id "77"; a value without '|' is used whole. The record type of the
        /// returned reference is NsRecordType.account either way. An unknown id, or a value with
        /// more than one '|', gives null.
        /// </summary>
        public static NsRecordRef GetNsRecordRef(string id)
        {
            lock (_itemsLocker)
            {
                if (Items.ContainsKey(id))
                {
                    var parts = Items[id].Split('|');
                    var type = NsRecordType.account;
                    if (parts.Length == 1)
                    {
                        return new NsRecordRef(type, parts[0]);
                    }
                    if (parts.Length == 2)
                    {
                        return new NsRecordRef(type, parts[1]);
                    }
                }
            }
            return null;
        }

        #region helper methods

        /// <summary>
        /// Reads the process-wide cache under its lock, as other tasks and sessions write to it.
        /// </summary>
        private static bool isCached(string itemId)
        {
            lock (_itemsLocker)
            {
                return _items.ContainsKey(itemId);
            }
        }

        /// <summary>
        /// Leading and trailing underscores are trimmed from the record type name before joining,
        /// so an enum name written _x is stored as x.
        /// </summary>
        private static string getMRPId(NsRecordRef item)
        {            
            return buildMRPId(item.RecordType.ToString().Trim(new[] { '_' }), item.InternalId);
        }

        /// <summary>
        /// Joins as type|id, e.g. ("assemblyItem", "77") gives "assemblyItem|77"; GetNsRecordRef
        /// and the required-item methods split on the same '|'.
        /// </summary>
        private static string buildMRPId(string recordType, string internalId)
        {
            return string.Format("{0}|{1}", recordType, internalId);
        }
        #endregion

        #endregion        

        #region flatten and initialize bulk methods

        /// <summary>
        /// Depth-first, parent before children: work order A whose components hold work orders B
        /// (which holds C) and D yields A, B, C, D. Components without a WorkOrderInfo are skipped,
        /// and repeated work orders are not removed.
        /// </summary>
        public static IEnumerable<WorkOrderInfo> getFlattenedWorkOrders(IEnumerable<WorkOrderInfo> infos)
        {
            var workOrderInfos = new List<WorkOrderInfo>();
            foreach (var info in infos)
            {
                workOrderInfos.Add(info);
                var workOrders = info.Components
                    .Select(c => c.WorkOrderInfo)
                    .Where(c => c != null);
                workOrderInfos.AddRange(getFlattenedWorkOrders(workOrders));
            }
            return workOrderInfos;
        }

        /// <summary>
        /// Order matters: the required item is resolved first so assemblies created without a
        /// member list can use it, sales-line external ids are batch-resolved into the cache before
        /// any per-item lookup, and the assemblies collected here become the exclusion list so
        /// sales lines with the same ids are not verified again.
        /// </summary>
        public static void VerifyItemsExist(INsServiceProxy client, NSConfiguration configuration, HttpSessionState sessionState, BomRouteWorker bomRouteWorker, bool verifyBomItems = true)
        {
            GetRequiredItemRef(client);

            var assemblyInfos = new CaseInsensitiveDictionary<ItemCacheInfo>();

            lookupInternalIdsByExternalIds(client, configuration.SalesLineInfos);

            // With no work orders the exclusion list stays empty and every sales line is
            // considered.
            if (configuration.WorkOrderInfos.Any())
            {
                assemblyInfos = verifyAssemblyItemsExist(client, configuration.WorkOrderInfos, sessionState, bomRouteWorker, verifyBomItems);
            }
            // Flattening brings in nested sub-assembly work orders, so materials from every level
            // are collected.
            var flattenedWorkOrders = getFlattenedWorkOrders(configuration.WorkOrderInfos).ToArray();
            if (verifyBomItems)
            {
                if (flattenedWorkOrders.Any(woi => woi.Components.Any()))
                {
                    // Only components whose ProductType is inventoryItem count as materials; the
                    // pairing with the work order is dropped again and only the component is kept.
                    var materialComponents = flattenedWorkOrders
                        .SelectMany(woi => woi.Components, (woi, c) => new { woi, c })
                        .Where(c => c.c.ProductType == NsRecordType.inventoryItem)
                        .Select(c => c.c);
                    verifyMaterialItemsExist(client, materialComponents, configuration.SeriesId, sessionState);
                }

            }

            verifyItemsExist(client, configuration.SalesLineInfos, configuration.SeriesId, assemblyInfos, sessionState);
        }

        /// <summary>
        /// Collects external ids of sales lines whose option id is not cached and which carry an
        /// external id but no internal id, then resolves them in one service call. Results are
        /// stored under the ItemId the service reports, not under the line's option id; nothing is
        /// stored while UseItemCacheEnabled is off, and empty ItemIds are skipped.
        /// </summary>
        private static void lookupInternalIdsByExternalIds(INsServiceProxy client, IEnumerable<SalesLineInfo> salesLineInfos)
        {
            var externalIds = new List<string>();
            foreach (var salesLineInfo in salesLineInfos)
            {
                var itemId = salesLineInfo.SourceConfigOption.UsedOptionId;
                var externalId = salesLineInfo.ExternalId;
                var internalId = salesLineInfo.InternalId;
                if (!isCached(itemId) && !string.IsNullOrEmpty(externalId) && string.IsNullOrEmpty(internalId))
                {
                    externalIds.Add(externalId);
                }
            }
            if (externalIds.Any())
            {
                var items = client.GetItemsByExternalId(externalIds);
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        var mrpId = buildMRPId(item["ItemType"].Value.ToString(), item["UnformattedInternalId"].Value.ToString());
                        var itemId = item["ItemId"].Value.ToString();
                        if (NetSuiteSettings.UseItemCacheEnabled)
                        {
                            lock (_itemsLocker)
                            {
                                if (!string.IsNullOrEmpty(itemId) && !_items.ContainsKey(itemId))
                                {
                                    _items.Add(itemId, mrpId);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursively collects an ItemCacheInfo for each component carrying a WorkOrderInfo,
        /// including sub-assemblies at any depth; when an item id repeats, ignoring case, the first
        /// info found is kept.
        /// </summary>
        private static CaseInsensitiveDictionary<ItemCacheInfo> getAllAssemblyCacheInfos(IEnumerable<WorkOrderLineInfo> workOrderLineInfos)
        {
            var assemblyInfos = new CaseInsensitiveDictionary<ItemCacheInfo>();
            foreach (var woli in workOrderLineInfos)
            {
                var workOrderInfo = woli.WorkOrderInfo;
                if (workOrderInfo != null)
                {
                    var assemblyInfo = getAssemblyCacheInfoFromWorkOrderInfo(workOrderInfo);
                    var itemId = workOrderInfo.ItemId;
                    if (!assemblyInfos.ContainsKey(itemId))
                    {
                        assemblyInfos.Add(itemId, assemblyInfo);
                    }
                    var subComponentAssemblyInfos = getAllAssemblyCacheInfos(workOrderInfo.Components);
                    foreach (var key in subComponentAssemblyInfos.Keys)
                    {
                        if (!assemblyInfos.ContainsKey(key))
                        {
                            assemblyInfos.Add(key, subComponentAssemblyInfos[key]);
                        }
                    }
                }
            }
            return assemblyInfos;
        }

        /// <summary>
        /// Gathers top-level assemblies and, with verifyBomItems, every nested sub-assembly, then
        /// either verifies and creates them (Singly) or only resolves them (any other behavior).
        /// The returned map holds every gathered assembly whether or not it was found.
        /// </summary>
        private static CaseInsensitiveDictionary<ItemCacheInfo> verifyAssemblyItemsExist(INsServiceProxy client, IEnumerable<WorkOrderInfo> workOrderInfos, HttpSessionState sessionState, BomRouteWorker bomRouteWorker, bool verifyBomItems = true)
        {
            var assemblyInfos = new CaseInsensitiveDictionary<ItemCacheInfo>();
            foreach (var workOrderInfo in workOrderInfos)
            {
                var assemblyInfo = getAssemblyCacheInfoFromWorkOrderInfo(workOrderInfo);
                var itemId = workOrderInfo.ItemId;
                if (!assemblyInfos.ContainsKey(itemId))
                {
                    assemblyInfos.Add(itemId, assemblyInfo);
                }
                // Without verifyBomItems, nested sub-assemblies are neither verified here nor
                // excluded from sales line verification.
                if (verifyBomItems)
                {
                    var subComponentAssemblyInfos = getAllAssemblyCacheInfos(workOrderInfo.Components);
                    foreach (var key in subComponentAssemblyInfos.Keys)
                    {
                        if (!assemblyInfos.ContainsKey(key))
                        {
                            assemblyInfos.Add(key, subComponentAssemblyInfos[key]);
                        }
                    }
                }                
            }

            // Under Singly each assembly goes through VerifyExists, which may create it, and
            // routes are then built according to RouteCreateBehavior.
            if (NetSuiteSettings.CreateDefaultAssembliesBehavior == CreateDefaultAssembliesBehavior.Singly)
            {
                if (NetSuiteSettings.MaxConcurrentConnectionsPerSession <= 1)
                {
                    //run linear, 
                    //use multiple connections, but there isnt any need in overcomplicating things
                    foreach (var assemblyInfo in assemblyInfos)
                    {
                        VerifyExists(client, assemblyInfo.Key, assemblyInfo.Value);
                    }
                }
                else
                {
                    //run parallel
                    verifyItemsConcurrently(client, assemblyInfos, sessionState);
                }
                // Independently builds routes only for assemblies this pass created; Singly below
                // builds them for every gathered assembly. Matching to
                // bomRouteWorker.WorkOrderInfos is exact string equality on ItemId, and each match
                // gets its own CreateRoutes call.
                if (NetSuiteSettings.RouteCreateBehavior == RouteCreateBehavior.Independently)
                {
                    foreach (var kvp in assemblyInfos)
                    {
                        if (kvp.Value.Created)
                        {
                            foreach (var woi in bomRouteWorker.WorkOrderInfos)
                            {
                                if (woi.ItemId == kvp.Key)
                                {
                                    RouteWorker.CreateRoutes(client, woi, bomRouteWorker.LocationId);
                                }
                            }
                        }
                    }
                }
                else if (NetSuiteSettings.RouteCreateBehavior == RouteCreateBehavior.Singly)
                {
                    foreach (var kvp in assemblyInfos)
                    {
                        foreach (var woi in bomRouteWorker.WorkOrderInfos)
                        {
                            if (woi.ItemId == kvp.Key)
                            {
                                RouteWorker.CreateRoutes(client, woi, bomRouteWorker.LocationId);
                            }
                        }
                    }
                }
            }
            else
            {
                //check to see if the value is cached, if its not cached, look the item up
                foreach (var assemblyInfo in assemblyInfos)
                {
                    // No creation here: an id missing from the cache and database goes to
                    // FindItem, which caches it if found, throws when retrieving ids is disabled,
                    // and otherwise leaves it unresolved.
                    if (string.IsNullOrEmpty(FindCachedInternalId(assemblyInfo.Key, assemblyInfo.Value)))
                    {
                        FindItem(client, assemblyInfo.Key, assemblyInfo.Value);
                    }
                }
            }
            return assemblyInfos;
        }

        /// <summary>
        /// Starts from the properties mapped for the assembly's config element and fills in itemId,
        /// description and externalId from the work order only where the mapping lacks them.
        /// ExternalId on the info is set here only from the work order's value, and InternalId is
        /// copied when present so FindCachedInternalId can skip the service.
        /// </summary>
        private static ItemCacheInfo getAssemblyCacheInfoFromWorkOrderInfo(WorkOrderInfo workOrderInfo)
        {
            var mappedProperties = MappedPropertyHelper.GetMappedPropertiesFromConfigElement(workOrderInfo.SeriesIdentifier, workOrderInfo.SourceConfigAssembly, NsRecordType.inventoryItem);
            var assemblyInfo = new ItemCacheInfo(mappedProperties, workOrderInfo.ProductType);

            if (!mappedProperties.ContainsKey(_itemIdName))
            {
                var assemblyPropId = new NsMappedProperty
                {
                    FieldName = _itemIdName,
                    Value = workOrderInfo.ItemId
                };
                mappedProperties.Add(_itemIdName, assemblyPropId);
            }

            if (!mappedProperties.ContainsKey(_assemblyDescPropName))
            {
                var assemblyPropDesc = new NsMappedProperty
                {
                    FieldName = _assemblyDescPropName,
                    Value = workOrderInfo.Description
                };
                mappedProperties.Add(_assemblyDescPropName, assemblyPropDesc);
            }

            if (!mappedProperties.ContainsKey(_externalIdPropName))
            {
                var assemblyPropExternalId = workOrderInfo.ExternalId;
                if (assemblyPropExternalId != null)
                {
                    var assemblyPropExId = new NsMappedProperty
                    {
                        FieldName = _externalIdPropName,
                        Value = assemblyPropExternalId
                    };
                    assemblyInfo.ExternalId = assemblyPropExternalId;
                    mappedProperties.Add(_externalIdPropName, assemblyPropExId);
                }
            }
            var assemblyInternalId = workOrderInfo.InternalId;
            if (!string.IsNullOrEmpty(assemblyInternalId))
            {
                assemblyInfo.InternalId = assemblyInternalId;
            }
            return assemblyInfo;
        }

        /// <summary>
        /// Builds one ItemCacheInfo per distinct UsedItemId, defaulting both descriptions to the
        /// component name and itemId to UsedItemId where the mapping lacks them; the first
        /// component for an id wins. The entries are then verified, and created when missing.
        /// </summary>
        private static void verifyMaterialItemsExist(INsServiceProxy client, IEnumerable<WorkOrderLineInfo> components, SeriesIdentifier seriesId, HttpSessionState sessionState)
        {
            var materialInfos = new CaseInsensitiveDictionary<ItemCacheInfo>();
            foreach (var component in components)
            {
                var mappedProperties = MappedPropertyHelper.GetMappedPropertiesFromConfigElement(seriesId, component.SourceConfigElement, NsRecordType.inventoryItem);
                var materialInfo = new ItemCacheInfo(mappedProperties, component.ProductType);
                if (!mappedProperties.ContainsKey(_salesDescPropName))
                {
                    var materialProp = new NsMappedProperty
                    {
                        FieldName = _salesDescPropName,
                        Value = component.Name
                    };
                    mappedProperties.Add(_salesDescPropName, materialProp);
                }
                if (!mappedProperties.ContainsKey(_purchaseDescPropName))
                {
                    var materialProp = new NsMappedProperty
                    {
                        FieldName = _purchaseDescPropName,
                        Value = component.Name
                    };
                    mappedProperties.Add(_purchaseDescPropName, materialProp);
                }

                if (!mappedProperties.ContainsKey(_itemIdName))
                {
                    var materialProp = new NsMappedProperty()
                    {
                        FieldName = _itemIdName,
                        Value = component.UsedItemId
                    };
                    mappedProperties.Add(_itemIdName, materialProp);
                }

                if (!mappedProperties.ContainsKey(_externalIdPropName))
                {
                    var itemPropExternalId = component.ExternalId;
                    if (itemPropExternalId != null)
                    {
                        var newOptionProp = new NsMappedProperty
                        {
                            FieldName = _externalIdPropName,
                            Value = itemPropExternalId
                        };
                        materialInfo.ExternalId = itemPropExternalId;
                        mappedProperties.Add(_externalIdPropName, newOptionProp);
                    }
                }
                var componentInternalId = component.InternalId;
                if (!string.IsNullOrEmpty(componentInternalId))
                {
                    materialInfo.InternalId = componentInternalId;
                }


                // The dictionary key, which VerifyExists uses as the cache id, is UsedItemId even
                // when the mapping supplies a different itemId value.
                var materialId = component.UsedItemId;
                if (!materialInfos.ContainsKey(materialId))
                {
                    materialInfos.Add(materialId, materialInfo);
                }
            }
            // A limit of one connection or less keeps verification on the calling thread; above
            // that, one task is started per entry.
            if (NetSuiteSettings.MaxConcurrentConnectionsPerSession <= 1)
            {
                //run linear, 
                //use multiple connections, but there isnt any need in overcomplicating things
                foreach (var materialInfo in materialInfos)
                {
                    VerifyExists(client, materialInfo.Key, materialInfo.Value);
                }
            }
            else
            {
                //run parallel
                verifyItemsConcurrently(client, materialInfos, sessionState);
            }
        }

        /// <summary>
        /// Verifies sales line items. Lines that carry an internal id are never verified, nor are
        /// ids already collected or present in exclusionList, which holds the assemblies from
        /// verifyAssemblyItemsExist.
        /// </summary>
        private static void verifyItemsExist(INsServiceProxy client, IEnumerable<SalesLineInfo> salesLineInfos, SeriesIdentifier seriesId, CaseInsensitiveDictionary<ItemCacheInfo> exclusionList, HttpSessionState sessionState)
        {
            var salesLineInfoCollection = new CaseInsensitiveDictionary<ItemCacheInfo>();
            foreach (var salesLineInfo in salesLineInfos)
            {
                var itemId = string.Empty;
                var mappedProperties = MappedPropertyHelper.GetMappedPropertiesFromConfigElement(seriesId, salesLineInfo.SourceConfigOption, NsRecordType.inventoryItem);
                var itemInfo = new ItemCacheInfo(mappedProperties, salesLineInfo.ProductType);
                if (!mappedProperties.ContainsKey(_salesDescPropName))
                {
                    var newOptionProp = new NsMappedProperty
                    {
                        FieldName = _salesDescPropName,
                        Value = salesLineInfo.SourceConfigOption.UsedOptionDesc
                    };
                    mappedProperties.Add(_salesDescPropName, newOptionProp);
                }
                if (!mappedProperties.ContainsKey(_purchaseDescPropName))
                {
                    var newOptionProp = new NsMappedProperty
                    {
                        FieldName = _purchaseDescPropName,
                        Value = salesLineInfo.SourceConfigOption.UsedOptionDesc
                    };
                    mappedProperties.Add(_purchaseDescPropName, newOptionProp);
                }
                
                // A mapped itemId takes priority and becomes the cache key; only when it is absent
                // is UsedOptionId used and added to the mapping. Option id "OPT-1" mapped to
                // itemId "SKU-9" is verified and cached as "SKU-9".
                NsMappedProperty mappedProp = null;
                mappedProperties.TryGetValue(_itemIdName, out mappedProp);
                if (mappedProp == null)
                {
                    itemId = salesLineInfo.SourceConfigOption.UsedOptionId;
                    mappedProp = new NsMappedProperty
                    {
                        FieldName = _itemIdName,
                        Value = itemId
                    };
                    mappedProperties.Add(_itemIdName, mappedProp);
                }
                else
                {
                    itemId = mappedProp.Value;
                }

                if (!mappedProperties.ContainsKey(_externalIdPropName))
                {
                    var itemPropExternalId = salesLineInfo.ExternalId;
                    if (itemPropExternalId != null)
                    {
                        var newOptionProp = new NsMappedProperty
                        {
                            FieldName = _externalIdPropName,
                            Value = itemPropExternalId
                        };
                        itemInfo.ExternalId = itemPropExternalId;
                        mappedProperties.Add(_externalIdPropName, newOptionProp);
                    }
                }
                var salesLineInfoInternalId = salesLineInfo.InternalId;
                if (!string.IsNullOrEmpty(salesLineInfoInternalId))
                {
                    itemInfo.InternalId = salesLineInfoInternalId;
                }
                // The internal id copied onto itemInfo above does not lead to verification,
                // because lines with an internal id are left out here.
                if (!salesLineInfoCollection.ContainsKey(itemId) && !exclusionList.ContainsKey(itemId) && string.IsNullOrEmpty(salesLineInfoInternalId))
                {
                    salesLineInfoCollection.Add(itemId, itemInfo);
                }                
            }
            if (NetSuiteSettings.MaxConcurrentConnectionsPerSession <= 1)
            {
                //run linear, 
                //use multiple connections, but there isnt any need in overcomplicating things
                foreach (var itemIdEntry in salesLineInfoCollection)
                {
                    VerifyExists(client, itemIdEntry.Key, itemIdEntry.Value);
                }
            }
            else
            {
                //run parallel
                verifyItemsConcurrently(client, salesLineInfoCollection, sessionState);
            }
        }

        /// <summary>
        /// Makes the assembly's default BOM match the work order's components. A cached assembly
        /// under Indirectly gets a locally built record carrying its internal id and an empty
        /// member list; otherwise, when the work order has no external id, the item is fetched from
        /// the service. A record obtained either way is updated in place; with no record, the
        /// assembly goes through VerifyExists with the components as its member list.
        /// </summary>
        public static void VerifyDefaultAssembly(INsServiceProxy client, WorkOrderInfo workOrderInfo, string locationId)
        {
            NsRecord itemRecord = null;
            // Use direct update of assembly here as opposed to the item cache method below
            if (isCached(workOrderInfo.ItemId) && NetSuiteSettings.CreateDefaultAssembliesBehavior == CreateDefaultAssembliesBehavior.Indirectly)
            {
                // Built locally rather than fetched; its empty itemMember list makes the count
                // checks below fall through to the rebuild.
                itemRecord = client.CreateRecord(workOrderInfo.ProductType);
                var recordRef = GetNsRecordRef(workOrderInfo.ItemId);
                itemRecord.SetString("internalId", recordRef.InternalId);
                var itemMemberList = new NsObject();
                var memberList = new NsProperty(NsPropType.NsObject, "itemMember", itemMemberList);
                var replaceAllProperty = new NsProperty(NsPropType.Boolean, "replaceAll", true);
                var memberListObj = new NsObject();
                memberListObj.Add(memberList);
                memberListObj.Add(replaceAllProperty);
                itemRecord.Properties["memberList"].Value = memberListObj;
            }
            else if (string.IsNullOrEmpty(workOrderInfo.ExternalId))
            {
                // A fetched record is cached so GetNsRecordRef can resolve it later.
                itemRecord = client.GetItem(workOrderInfo.ItemId);
                if (itemRecord != null && itemRecord.RecordRef != null)
                {
                    var entryRef = itemRecord.RecordRef as NsRecordRef;
                    AddToCache(workOrderInfo.ItemId, getMRPId(entryRef));
                }
            }

            if (itemRecord != null)
            {
                //always update the description to avoid differences between BOM descriptions and assembly descriptions
                itemRecord.SetString(_assemblyDescPropName, workOrderInfo.Description);

                //pricing matrix is pretty much always going to be calculated incorrectly ... dont provide it
                itemRecord.Properties["pricingMatrix"] = null;

                // Under Indirectly existing members are cleared; otherwise only a list consisting
                // solely of the required placeholder is cleared, compared by internal id against
                // _requiredItemRef, which must already be resolved. A list with real members is
                // left as it is and the record is not saved.
                var memberListObj = itemRecord.GetNsObject("memberList");
                if (memberListObj != null)
                {
                    var itemMemberList = memberListObj.GetNsObject("itemMember");
                    if (itemMemberList != null)
                    {
                        //if you are still here, and you are placing more items into the list, clear out the list
                        //because you found the default assembly
                        if (itemMemberList.Properties.Count != 0 && NetSuiteSettings.CreateDefaultAssembliesBehavior == CreateDefaultAssembliesBehavior.Indirectly)
                        {
                            itemMemberList.Properties.Clear();
                        }
                        //if the default assembly contains only 1 entry that is a required item, clear it
                        else if (itemMemberList.Properties.Count == 1)
                        {
                            // The single entry's item reference is compared; its quantity plays no
                            // part.
                            var requiredItem = itemMemberList[0].NsObjectValue;
                            if (requiredItem != null)
                            {
                                if (_requiredItemRef != null && requiredItem.GetNsRecordRef("item").InternalId == _requiredItemRef.InternalId)
                                {
                                    itemMemberList.Properties.Clear();
                                }
                            }
                            
                        }

                        //because we were able to clear the bom for whatever reason, lets update it as the default bom for this assembly
                        if (itemMemberList.Properties.Count == 0)
                        {
                            // Each component's work order line contributes its item, quantity and
                            // a memberDescr taken from its description property, named [0], [1]
                            // and so on in component order. A missing item is filled from the
                            // cache, which gives null for an uncached UsedItemId.
                            var index = 0;
                            foreach (var woli in workOrderInfo.Components)
                            {
                                var memberObj = woli.WorkOrderLine.NsObjectValue;
                                var memberitem = memberObj.Properties["item"];
                                if (memberitem.Value == null)
                                {
                                    memberObj.Properties["item"].Value = GetNsRecordRef(woli.UsedItemId);
                                    memberitem = memberObj.Properties["item"];
                                }
                                var memberQuantity = memberObj.Properties["quantity"];
                                var memberDescr = new NsProperty(NsPropType.String, "memberDescr", memberObj.Properties[_assemblyDescPropName].Value.ToString());
                                var innerObject = new CaseInsensitiveDictionary<NsProperty>();
                                innerObject.Add(memberitem.Name, memberitem);
                                innerObject.Add(memberQuantity.Name, memberQuantity);
                                innerObject.Add(memberDescr.Name, memberDescr);
                                var entryObj = new NsObject(innerObject);
                                var entry = new NsProperty(NsPropType.NsObject, string.Format("[{0}]", index), entryObj);
                                itemMemberList.Add(entry);
                                index++;
                            }
                            // Saved only when the components produced at least one member.
                            if (itemMemberList.Properties.Count > 0)
                            {
                                client.Save(itemRecord);
                            }
                        }
                    }
                }
                // In this branch only Singly builds routes; in the create branch below
                // Independently does too.
                if (NetSuiteSettings.RouteCreateBehavior == RouteCreateBehavior.Singly)
                {
                    RouteWorker.CreateRoutes(client, workOrderInfo, locationId);
                }
            }
            else
            {
                // No record was obtained, so the member list built from the components goes to
                // VerifyExists, which applies it only if it has to create the assembly; an
                // assembly found in the cache, database or service keeps its existing members.
                var index = 0;
                var itemMemberList = new NsObject();
                foreach (var woli in workOrderInfo.Components)
                {
                    var memberObj = woli.WorkOrderLine.NsObjectValue;
                    var memberitem = memberObj.Properties["item"];
                    if (memberitem.Value == null)
                    {
                        memberObj.Properties["item"].Value = GetNsRecordRef(woli.UsedItemId);
                        memberitem = memberObj.Properties["item"];
                    }
                    var memberQuantity = memberObj.Properties["quantity"];
                    var memberDescr = new NsProperty(NsPropType.String, "memberDescr", memberObj.Properties[_assemblyDescPropName].Value.ToString());
                    var innerObject = new CaseInsensitiveDictionary<NsProperty>();
                    innerObject.Add(memberitem.Name, memberitem);
                    innerObject.Add(memberQuantity.Name, memberQuantity);
                    innerObject.Add(memberDescr.Name, memberDescr);
                    var entryObj = new NsObject(innerObject);
                    var entry = new NsProperty(NsPropType.NsObject, string.Format("[{0}]", index), entryObj);
                    itemMemberList.Add(entry);
                    index++;
                }
                var memberList = new NsProperty(NsPropType.NsObject, "itemMember", itemMemberList);
                var replaceAllProperty = new NsProperty(NsPropType.Boolean, "replaceAll", true);
                var memberListObj = new NsObject();
                memberListObj.Add(memberList);
                memberListObj.Add(replaceAllProperty);
                var assemblyInfo = getAssemblyCacheInfoFromWorkOrderInfo(workOrderInfo);
                VerifyExists(client, workOrderInfo.ItemId, assemblyInfo, assemblyItemMemberList:memberListObj);
                if (NetSuiteSettings.RouteCreateBehavior == RouteCreateBehavior.Singly || NetSuiteSettings.RouteCreateBehavior == RouteCreateBehavior.Independently)
                {                    
                    RouteWorker.CreateRoutes(client, workOrderInfo, locationId);
                }
            }
        }

        /// <summary>
        /// Starts one task per entry, each running VerifyExists inside
        /// SessionLimitedAccessManager.ExecuteAction with the session state, and blocks until all
        /// finish. Task.WaitAll rethrows failures as an AggregateException once every task has
        /// ended; an empty dictionary returns at once. The tasks share the client and the static
        /// cache.
        /// </summary>
        private static void verifyItemsConcurrently(INsServiceProxy client, CaseInsensitiveDictionary<ItemCacheInfo> itemCacheInfos, HttpSessionState sessionState)
        {
            var itemTasks = new System.Threading.Tasks.Task[itemCacheInfos.Count()];
            var itemTaskFactory = new System.Threading.Tasks.TaskFactory();
            var i = 0;
            foreach (var itemCacheInfo in itemCacheInfos)
            {
                itemTasks[i] = itemTaskFactory.StartNew(() =>
                {
                    SessionLimitedAccessManager.ExecuteAction(() =>
                          {
                              VerifyExists(client, itemCacheInfo.Key, itemCacheInfo.Value);
                          }, sessionState);
                }
                );
                i++;
            }
            System.Threading.Tasks.Task.WaitAll(itemTasks);
        }

        /// <summary>
        /// Forces fresh resolution: the next required-item calls verify again and every id is
        /// looked up anew. The two references are cleared outside the lock.
        /// </summary>
        public static void ExpireItems()
        {
            _requiredItemRef = null;
            _workorderRequiredItemRef = null;
            lock (_itemsLocker)
            {
                _items.Clear();
            }
        }

        #endregion
    }
}
