using System;
using System.Collections.Generic;

namespace Renlerio.NetSuite.Core
{
    /// <summary>
    /// Value kinds a record property may hold; Unknown covers anything not mapped.
    /// </summary>
    public enum NsPropType
    {
        DateTime, String, Boolean, Double, Long, Enum, NsFieldRef, NsRecordRef, NsMultiFieldRef, NsObject, Unknown
    };

    public enum NsMetaPropType
    {
        Standard, CustomField, CustomOption
    };

    /// <summary>
    /// Member names are spelled to match the API's record type names, so renaming one changes the
    /// name it maps to.
    /// </summary>
    public enum NsRecordType
    {
        account,
        accountingPeriod,
        appDefinition,
        appPackage,
        assemblyBuild,
        assemblyUnbuild,
        assemblyItem,
        bin,
        binTransfer,
        binWorksheet,
        budget,
        budgetCategory,
        calendarEvent,
        campaign,
        campaignAudience,
        campaignCategory,
        campaignChannel,
        campaignFamily,
        campaignOffer,
        campaignResponse,
        campaignSearchEngine,
        campaignSubscription,
        campaignVertical,
        cashRefund,
        cashSale,
        check,
        classification,
        contact,
        contactCategory,
        contactRole,
        costCategory,
        creditMemo,
        crmCustomField,
        currency,
        customList,
        customRecord,
        customRecordCustomField,
        customRecordType,
        customer,
        customerCategory,
        customerDeposit,
        customerMessage,
        customerPayment,
        customerRefund,
        customerStatus,
        depositApplication,
        department,
        descriptionItem,
        discountItem,
        downloadItem,
        employee,
        entityCustomField,
        entityGroup,
        estimate,
        /// <summary>
        /// Name of the custom configuration record type, kept in the same form as the standard
        /// names.
        /// </summary>
        exp_config,
        expenseCategory,
        expenseReport,
        file,
        folder,
        giftCertificate,
        giftCertificateItem,
        interCompanyJournalEntry,
        interCompanyTransferOrder,
        inventoryAdjustment,
        inventoryItem,
        inventoryNumber,
        inventoryTransfer,
        invoice,
        itemCustomField,
        itemDemandPlan,
        itemFulfillment,
        itemGroup,
        itemNumberCustomField,
        itemOptionCustomField,
        issue,
        job,
        jobStatus,
        jobType,
        itemReceipt,
        journalEntry,
        kitItem,
        leadSource,
        location,
        lotNumberedInventoryItem,
        lotNumberedAssemblyItem,
        markupItem,
        message,
        nexus,
        nonInventoryPurchaseItem,
        nonInventoryResaleItem,
        nonInventorySaleItem,
        note,
        noteType,
        opportunity,
        otherChargePurchaseItem,
        otherChargeResaleItem,
        otherChargeSaleItem,
        otherCustomField,
        otherNameCategory,
        partner,
        partnerCategory,
        paymentItem,
        paymentMethod,
        phoneCall,
        priceLevel,
        pricingGroup,
        projectTask,
        promotionCode,
        purchaseOrder,
        returnAuthorization,
        revRecSchedule,
        revRecTemplate,
        salesOrder,
        salesRole,
        salesTaxItem,
        serializedInventoryItem,
        serializedAssemblyItem,
        servicePurchaseItem,
        serviceResaleItem,
        serviceSaleItem,
        solution,
        siteCategory,
        state,
        subsidiary,
        subtotalItem,
        supportCase,
        supportCaseIssue,
        supportCaseOrigin,
        supportCasePriority,
        supportCaseStatus,
        supportCaseType,
        task,
        taxGroup,
        taxType,
        term,
        timeBill,
        topic,
        transferOrder,
        transactionBodyCustomField,
        transactionColumnCustomField,
        unitsType,
        vendor,
        vendorCategory,
        vendorBill,
        vendorCredit,
        vendorPayment,
        vendorReturnAuthorization,
        winLossReason,
        workOrder,

        /// <summary>
        /// Custom and manufacturing record types outside the standard alphabetical run.
        /// </summary>
        shoppingCartExtItem,
        manufacturingRouting,
        manufacturingRoutingRoutingStep,
        manufacturingCostTemplate,

        // Record types supporting custom fields on line items, e.g. manufacturingWorkOrder.itemList[*]
        estimateItem,
        /// <summary>
        /// Line item types, used so custom fields on sublist lines can be addressed like record
        /// fields.
        /// </summary>
        opportunityItem,
        salesOrderItem,
        workOrderItem,
    }

    /// <summary>
    /// Defines the interface for a NetSuite proxy client. Proxy classes are meant to be
    /// unique per NetSuite API version, and are encapsulated in separate class library
    /// implementations. The well defined interface makes it easy for the main plugin
    /// code to get a handle on a newly connected proxy without getting data and type
    /// coupled to any NetSuite API.
    /// </summary>
    public interface INsServiceProxy : IDisposable
    {
        /// <summary>
        /// The last credential used to call the SetCredentials() function.
        /// </summary>
        NsServiceCredential Credential { get; }

        /// <summary>
        /// Counts users marked by the custom user field defined in Globals.
        /// </summary>
        int GetRenlerioUserCount();

        /// <summary>
        /// Lists references that GetList can then load one by one.
        /// </summary>
        IEnumerable<NsListOrRecordRef> GetListReferences();
        
        NsList GetList(NsListOrRecordRef listRef);

        // ---------------
        // Common Functions
        // ---------------
        /// <summary>
        /// Set the NetSuite authentication credential. Can be used to change the active
        /// credentials without changing proxy connection state.
        /// </summary>
        void SetCredentials(NsServiceCredential credential);

        // ---------------
        // Configuration Persistence Functions
        // ---------------
        /// <summary>
        /// Gets the internal ID of the configuration associated with the target record.
        /// </summary>
        /// <returns>The internal ID of the configuration.</returns>
        string GetConfigInternalId(NsRecord record);

        /// <summary>
        /// Gets the configuration from a NetSuite record, e.g. from a sales order item,
        /// from one of our new custom records.
        /// </summary>
        /// <returns>The line item configuration XML string, or null if none is found.</returns>
        string GetConfig(NsRecordRef record);

        /// <summary>
        /// Gets the configuration from a NetSuite record, e.g. from a sales order item,
        /// from one of our new custom records. See also GetConfig(NsRecordRef).
        /// </summary>
        /// <returns>The line item configuration XML string, or null if none is found.</returns>
        string GetConfig(NsRecordRef record, out string configInternalId);

        /// <summary>
        /// Saves a configuration to a NetSuite record. As discussed at the function definition,
        /// you must include the configInternalId unless the configXml is from a HistoryRecord
        /// in which case you should pass that which you get from your HistoryRecord.
        /// </summary>
        /// <returns>The internal NetSuite ID of the reference to the created or updated configuration.</returns>
        string SaveConfig(string configXml, string configInternalId, NsRecordRef parentRecordRef);

        /// <summary>
        /// Updates the provided record's Config reference property to use the provided config ID.
        /// The property we're targeting is the record property defined by Globals.CustomBodyConfig
        /// and the config ID property defined by Globals.CustomRecordConfigIdField.
        /// </summary>
        void UpdateConfigReference(NsRecord record, string configId);

        /// <summary>
        /// Removes the provided record's Config reference property.
        /// The property we're targeting is the record property defined by Globals.CustomBodyConfig.
        /// </summary>
        void RemoveConfigReference(NsRecord record);

        // ---------------
        // Record Inspection/Retrieval/Saving Functions
        // ---------------
        /// <summary>
        /// Gets the internal type id for the specified custom record type. Implementations
        /// can decide to cache the id value so that future accesses don't require a round
        /// trip to NetSuite. However, they are encouraged to never cache failed attempts.
        /// Cached values may remain for the lifetime of the proxy connection.
        /// </summary>
        /// <param name="recordTypeName">The name of the custom record type, e.g. "customrecordexp_config".</param>
        /// <returns>The internal type id value, or "" if not found.</returns>
        string GetCustomRecordTypeId(string recordTypeName);

        /// <summary>
        /// If the record reference contains at least all the mandatory fields for the type,
        /// will return that record. This call, unlike LoadReference, is guaranteed to return
        /// all supported mandatory properties for the record.
        /// </summary>
        NsRecord Load(NsBaseRef baseRef);

        /// <summary>
        /// Gets a NSRecord for an inventory item given the item id.
        /// </summary>
        NsRecord GetItem(string itemId);

        /// <summary>
        /// Get all items non-paged. Implementations should return all items, which is
        /// not optimal for items (which are not page-sized). 
        /// </summary>
        NsObject[] GetItems();

        /// <summary>
        /// Get all items leveraging the given filters.
        /// </summary>
        /// <param name="filters"> Can't be null. Multiple filters are combined via 'And'. </param>
        NsObject[] GetItems(IEnumerable<NsSearchFilter> filters);

        /// <summary>
        /// Get all items via paged results. Pageindex does not need to be zero-based. Use
        /// pageindex of 1 to get the first page. searchId can be null at first call to
        /// initiate stateful search; always pass existing searchId on subsequent calls 
        /// while navigating the paged results. 
        /// </summary>
        NsObject[] GetItemsPage(int pageSize, int pageIndex, ref string searchId);

        /// <summary>
        /// Get all items via paged results leveraging filters. Pageindex does not need to be zero-based. Use
        /// pageindex of 1 to get the first page. searchId can be null at first call to
        /// initiate stateful search; always pass existing searchId on subsequent calls 
        /// while navigating the paged results. 
        /// </summary>
        NsObject[] GetItemsPage(int pageSize, int pageIndex, ref string searchId, IEnumerable<NsSearchFilter> filters);

        /// <summary>
        /// Appears we can do either internal or external IDs. That is to
        /// say you can use the asInt flag on the first value and it
        /// doesn't seem to be an either/or like the issue with multiple
        /// props. This is handy because I can write this once to 
        /// work with any NetSuite type, so long as we make sure our
        /// Inventory object is seeded with default contructor and
        /// populated with our variables.
        /// </summary>
        NsObject[] GetItemsByItemId(IEnumerable<string> itemIds);

        /// <summary>
        /// See also GetItemsByItemId(IEnumerable<string>).
        /// </summary>
        NsObject[] GetItemsByInternalId(IEnumerable<string> internalIds);

        /// <summary>
        /// Saves a record. If the internal id is specified, calls update. If not,
        /// calls add.
        /// </summary>
        /// <param name="record">The record to Save. This function does not check
        /// the validity of the record.</param>
        /// <returns>The reference returned by the save operation.</returns>
        NsRecordRef Save(NsRecord record);

        /// <summary>
        /// Deletes the referenced record; it takes a base reference, so it accepts both record and
        /// list references.
        /// </summary>
        void Delete(NsBaseRef record);

        /// <summary>
        /// Describes the properties, standard and custom, of one record type.
        /// </summary>
        NsMetaDataRecord GetPropertyMetaData(NsRecordType nsRecordType);

        /// <summary>
        /// Builds a sublist line stamped with this product's line number, nested line number and
        /// record id columns for the named list property.
        /// </summary>
        NsProperty CreateLineItem(NsRecordType nsRecordType, NsRecordRef nsRecordRef, long expLineNumber,
            string expNestedLineNumber, string expRecordId, string propertyName);

        /// <summary>
        /// Builds a sublist line for the referenced item and quantity, named by line (for example
        /// "[1]"), for work order components, assembly members and routing steps.
        /// </summary>
        NsProperty CreateLineItem(NsRecordType nsRecordType, NsRecordRef nsRecordRef, double quantity, string line = null);

        NsRecord CreateRecord(NsRecordType recordType);

        /// <summary>
        /// Returns ids of transactions linked to the given record; the record type is passed as a
        /// string, not NsRecordType.
        /// </summary>
        IEnumerable<string> GetLinkedTransactions(string internalId, string recordType);
        IEnumerable<NsRoleRef> GetAvailableUserRoles();
        /// <summary>
        /// Checks that single sign-on works with the current credential.
        /// </summary>
        void ValidateSso();
        string GetNetSuiteUrl();
        NsObject[] GetItemsByExternalId(IEnumerable<string> externalIds);
        /// <summary>
        /// Finds the manufacturing routing for an item by name; its id feeds
        /// ApplyManufacturingRoutingToWorkOrder.
        /// </summary>
        string GetRouteIdByItemInternalIdAndName(string itemInternalId, string name);
        void ApplyManufacturingRoutingToWorkOrder(string workOrderId, string routeId);

        /// <summary>
        /// Allows executing NetSuite actions after the proxy has been instantiated.
        /// </summary>
        /// <param name="action">Action delegate.</param>
        void ExecuteAction(Action action);

        /// <summary>
        /// Allows executing NetSuite functions after the proxy has been instantiated.
        /// </summary>
        /// <typeparam name="T">Return type of the function.</typeparam>
        /// <param name="function">Function delegate.</param>
        /// <returns>Return value of the function.</returns>
        T ExecuteFunc<T>(Func<T> function);

        /// <summary>
        /// Used to force the proxy to refresh the token and SSO credential.
        /// Usually used to make sure credentials do not timeout across requests.
        /// After refresh, the <see cref="Credential"/> property will return the
        /// refreshed credentials.
        /// </summary>
        /// <param name="credential">Credential containing an un-expired token.</param>
        void RefreshToken(NsServiceCredential credential);
    }
}
