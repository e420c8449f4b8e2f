using Renlerio.Common;
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration;
using System.Collections.Generic;

namespace Renlerio.NetSuite.Core
{

    public static class IntegratorCache
    {
        private static readonly object _mappedPropertyLockObj = new object();
        private static readonly object _contextPropertyLockObj = new object();

        /// <summary>
        /// Keys ignore case, so "ABC" and "abc" share one entry.
        /// </summary>
        private static CaseInsensitiveDictionary<NsMappedPropertyRegistry> _mappedProperties;
        private static CaseInsensitiveDictionary<IEnumerable<string>> _contextProperties;

        public static IEnumerable<NsMappedProperty> GetMappedProperties(SeriesIdentifier seriesId, NsRecordType recordType, bool isHeader)
        {
            // The dictionary and its registries are only read and written under the lock, as
            // another thread may add to them or expire them at any time.
            lock (_mappedPropertyLockObj)
            {
                // initialize mapped properties cache if necessary
                if (_mappedProperties == null)
                    _mappedProperties = new CaseInsensitiveDictionary<NsMappedPropertyRegistry>();

                // initialize mapped properties collection if necessary
                if (!_mappedProperties.ContainsKey(seriesId.SeriesId))
                    _mappedProperties.Add(seriesId.SeriesId, new NsMappedPropertyRegistry(seriesId));

                NsMappedPropertyRegistry registry = _mappedProperties[seriesId.SeriesId];
                // The registry is loaded for this record type and header flag on every call, before
                // its properties are enumerated.
                registry.LoadProperties(recordType, isHeader);
                return registry.EnumProperties(recordType, isHeader);
            }
        }

        public static void ExpireMappedProperties()
        {
            lock (_mappedPropertyLockObj)
            {
                // Dropping the whole dictionary makes the next call to GetMappedProperties rebuild
                // it and every series registry from scratch.
                _mappedProperties = null;
            }
        }

        public static IEnumerable<string> GetContextProperties(string entityName)
        {
            // The dictionary is only read and written under the lock, as another thread may add
            // to it or expire it at any time.
            lock (_contextPropertyLockObj)
            {
                // initialize context properties cache if necessary
                if (_contextProperties == null)
                    _contextProperties = new CaseInsensitiveDictionary<IEnumerable<string>>();

                // initialize context properties collection if necessary
                if (!_contextProperties.ContainsKey(entityName))
                {
                    // The database read runs inside the lock, so each entity name is queried
                    // once per cache lifetime even when several threads miss at the same time.
                    IEnumerable<string> props = getContextProperties(entityName);
                    _contextProperties[entityName] = props;
                }

                return _contextProperties[entityName];
            }
        }

        public static void ExpireContextProperties()
        {
            lock (_contextPropertyLockObj)
            {
                _contextProperties = null;
            }
        }

        private static IEnumerable<string> getContextProperties(string entityName)
        {
            // An entity with no context fields gets an empty list rather than null. That empty
            // list is cached too, so the entity is not queried again until the cache is expired.
            if (IntegratorDBUtility.GetContextPropCount(entityName) > 0)
                return IntegratorDBUtility.GetContextPropFields(entityName);

            return new List<string>();
        }
    }



}
