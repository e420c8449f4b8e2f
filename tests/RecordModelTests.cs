/*
 * Checks the in-memory record model: typed get and set on NsObject, the custom field list,
 * flattening of nested objects into slash-joined keys, and change tracking on NsProperty. It also
 * covers conversion of NsMappedProperty to NsProperty per API version, the set-once record on
 * NsContext, and when a service credential is ready to log in. No database or proxy is involved;
 * each test builds its own objects.
 */
using System;
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration.NetSuite;
using Xunit;

namespace Renlerio.NetSuite.Core.Tests
{
    public class RecordModelTests
    {
        [Fact]
        public void NsObjectBase_TypedSettersOnlyWriteExistingPropertiesOfTheirType()
        {
            var obj = new NsObject();
            obj.Add(new NsProperty(NsPropType.String, "memo"));
            // A Long property built with the double 2.5 reads back as 2 through GetLong, so the
            // getter converts the stored object instead of casting it.
            obj.Add(new NsProperty(NsPropType.Long, "quantity", 2.5d));

            // SetLong on a String property is expected to do nothing. SetString with "Memo" should
            // find "memo" regardless of case, and a setter on an absent name should not add a
            // property.
            obj.SetLong("memo", 4);
            obj.SetString("Memo", "rush");
            obj.SetString("missing", "x");

            Assert.Equal("rush", obj.GetString("memo"));
            Assert.Equal(2, obj.GetLong("quantity"));
            Assert.Null(obj["missing"]);
            Assert.Null(obj.GetString("missing"));
            // Typed getters on a property of another type return that type's default, 0 or
            // DateTime.MinValue, instead of throwing.
            Assert.Equal(0, obj.GetDouble("memo"));
            Assert.Equal(DateTime.MinValue, obj.GetDateTime("memo"));
        }

        [Fact]
        public void NsObjectBase_CustomFieldsLiveInTheCustomFieldList()
        {
            var obj = new NsObject();

            // Setting the same custom field twice replaces the value. The field lives inside
            // customFieldList rather than at the top level, as the indexer check below shows.
            obj.SetCustomFieldProperty(new NsProperty(NsPropType.String, "custbody_color", "red"));
            obj.SetCustomFieldProperty(new NsProperty(NsPropType.String, "custbody_color", "blue"));

            Assert.Equal("blue", obj.GetCustomFieldPropertyByName("custbody_color").Value);
            Assert.Null(obj.GetCustomFieldPropertyByName("custbody_size"));
            Assert.Null(obj["custbody_color"]);
            Assert.False(obj["customFieldList"].IsChanged);
        }

        [Fact]
        public void NsRecord_FlatPropertiesJoinNestedKeysWithSlashes()
        {
            var line = new NsObject();
            line.Add(new NsProperty(NsPropType.Long, "line", 1L));
            var lines = new NsObject();
            lines.Add(new NsProperty(NsPropType.NsObject, "[0]", line));
            var itemList = new NsObject();
            itemList.Add(new NsProperty(NsPropType.NsObject, "item", lines));
            var record = new NsRecord(new NsRecordRef(NsRecordType.salesOrder, "8"), null);
            record.Add(new NsProperty(NsPropType.NsObject, "itemList", itemList));

            Assert.Equal(new[] { "itemList", "itemList/item", "itemList/item/[0]", "itemList/item/[0]/line" }, record.FlatProperties.Keys);
            Assert.Same(line, record.FlatProperties["ITEMLIST/item/[0]"].Value);
        }

        [Fact]
        public void NsProperty_TracksChangesToItsValueAndToReferencesEditedInPlace()
        {
            // Editing fieldRef.Value after wrapping it marks the owning property changed, so the
            // property tracks edits made to the reference it holds.
            var fieldRef = new NsFieldValueRef("12", null, typeof(string), "red", NsPropType.String);
            var property = new NsProperty(NsPropType.NsFieldRef, "custbody_color", fieldRef);
            var plain = new NsProperty(NsPropType.String, "memo", "a");
            Assert.False(property.IsChanged);

            fieldRef.Value = "blue";
            // Assigning the same value "a" still counts as a change, so IsChanged records
            // assignments, not differences; MarkAsUnchanged clears it.
            plain.Value = "a";

            Assert.True(property.IsChanged);
            Assert.True(plain.IsChanged);
            plain.MarkAsUnchanged();
            Assert.False(plain.IsChanged);
        }

        /// <summary>
        /// Ns2012_2 keys custom field refs by InternalId and v2016_2 by ScriptId, which takes the
        /// field name; the other value stays null.
        /// </summary>
        [Theory]
        [InlineData(NsVersion.Ns2012_2, "77", null)]
        [InlineData(NsVersion.v2016_2, null, "custbody_color")]
        public void NsProperty_FromNsMappedProperty_KeysCustomFieldsPerVersion(NsVersion version, string internalId, string scriptId)
        {
            var valueRef = (NsFieldValueRef)NsProperty.FromNsMappedProperty(mapped("Long", "77", "5"), version).Value;
            // An NsFieldRef host type gives a list ref whose first entry takes ValueId from Value
            // and TypeId from ValueTypeId, here "40".
            var listProperty = NsProperty.FromNsMappedProperty(mapped("NsFieldRef", "77", "3"), version);

            Assert.Equal((internalId, scriptId, 5L, NsPropType.Long), (valueRef.InternalId, valueRef.ScriptId, valueRef.Value, valueRef.PropType));
            var listRef = (NsFieldListRef)listProperty.Value;
            Assert.Equal((NsPropType.NsFieldRef, internalId, scriptId, "3", "40"), (listProperty.PropType, listRef.InternalId, listRef.ScriptId, listRef.List[0].ValueId, listRef.List[0].TypeId));
        }

        [Fact]
        public void NsProperty_FromNsMappedProperty_ConvertsPlainValuesAndRejectsBadOnes()
        {
            var plain = NsProperty.FromNsMappedProperty(mapped("Double", null, "2.5"), NsVersion.v2016_2);

            Assert.Equal((NsPropType.Double, 2.5d, "custbody_color"), (plain.PropType, plain.Value, plain.Name));
            // A value that cannot be parsed for Long returns null, while an unknown host type name
            // such as "Color" throws ArgumentException.
            Assert.Null(NsProperty.FromNsMappedProperty(mapped("Long", "77", "many"), NsVersion.v2016_2));
            Assert.Throws<ArgumentException>(() => NsProperty.FromNsMappedProperty(mapped("Color", null, "red"), NsVersion.v2016_2));
        }

        [Fact]
        public void NsContext_RecordMayBeSetOnlyOnce()
        {
            var context = new NsContext(new NetSuiteIdentifier(), new NsEntityIdentifier(NsRecordType.salesOrder, "8"));
            context.NsRecord = new NsRecord(new NsRecordRef(NsRecordType.salesOrder, "8"), null);

            // The second assignment throws and leaves the first record, internal id "8", in place.
            Assert.Throws<Exception>(() => context.NsRecord = new NsRecord(new NsRecordRef(NsRecordType.salesOrder, "9"), null));
            Assert.Equal("8", context.NsRecord.RecordRef.InternalId);
        }

        [Fact]
        public void NsServiceCredential_IsLoginReadyOnlyWithAccountEmailPasswordAndRole()
        {
            var identifier = new NetSuiteIdentifier { Account = "TSTDRV1", RoleId = "3" };

            // Ready needs an Account on the identifier plus email, password and role. The
            // one-argument form lacks email and password, a missing Account fails even with all
            // the rest, and a null identifier throws at construction.
            Assert.True(new NsServiceCredential(identifier, "a@example.com", "secret", "3").IsLoginReady);
            Assert.False(new NsServiceCredential(identifier).IsLoginReady);
            Assert.False(new NsServiceCredential(new NetSuiteIdentifier { RoleId = "3" }, "a@example.com", "secret", "3").IsLoginReady);
            Assert.Throws<ArgumentNullException>(() => new NsServiceCredential(null));
        }

        private static NsMappedProperty mapped(string hostType, string internalId, string value)
        {
            return new NsMappedProperty { FieldName = "custbody_color", HostEntityType = hostType, InternalId = internalId, ValueTypeId = "40", Value = value };
        }
    }
}
