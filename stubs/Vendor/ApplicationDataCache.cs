// Stand-in for the vendor association-management API: the cached set-up data (codes, organization units, currencies, address and phone structures)
using System;
using TIMSS.API.ApplicationInfo;
using TIMSS.API.Core;
using TIMSS.API.CustomerInfo;
using TIMSS.Enumerations;

namespace TIMSS.API.CachedApplicationData
{
    /// <summary>Read-through lookups over the stand-in's stored collections, filtered by the
    /// properties their arguments name.</summary>
    public static class ApplicationDataCache
    {
        public static IApplicationOrganizationUnits ApplicationOrganizationUnits
        {
            get { return (IApplicationOrganizationUnits)Load(NamespaceEnum.ApplicationInfo, "ApplicationOrganizationUnits"); }
        }

        public static Lookup<IApplicationOrganization> ApplicationOrganization
        {
            get { return new Lookup<IApplicationOrganization>(get_ApplicationOrganization); }
        }

        public static Lookup<IApplicationCurrency> Currency
        {
            get { return new Lookup<IApplicationCurrency>(get_Currency); }
        }

        public static IApplicationOrganizationUnits get_ApplicationOrganizationUnits(string organizationId, string organizationUnitId)
        {
            return (IApplicationOrganizationUnits)Load(NamespaceEnum.ApplicationInfo, "ApplicationOrganizationUnits", "OrganizationId", organizationId, "OrganizationUnitId", organizationUnitId);
        }

        public static IApplicationOrganization get_ApplicationOrganization(string organizationId)
        {
            return (IApplicationOrganization)First(Load(NamespaceEnum.ApplicationInfo, "ApplicationOrganizations", "OrganizationId", organizationId));
        }

        public static IApplicationCurrency get_Currency(string currencyCode)
        {
            return (IApplicationCurrency)First(Load(NamespaceEnum.ApplicationInfo, "ApplicationCurrencies", "CurrencyCode", currencyCode));
        }

        public static IApplicationCodes get_ApplicationCodes(string subsystem, string type)
        {
            return (IApplicationCodes)Load(NamespaceEnum.ApplicationInfo, "ApplicationCodes", "Subsystem", subsystem, "Type", type);
        }

        public static IApplicationCodes ApplicationCodes(string subsystem, string type)
        {
            return get_ApplicationCodes(subsystem, type);
        }

        public static IApplicationCode get_ApplicationCode(string subsystem, string type, string code)
        {
            return (IApplicationCode)First(Load(NamespaceEnum.ApplicationInfo, "ApplicationCodes", "Subsystem", subsystem, "Type", type, "Code", code));
        }

        public static IApplicationSubcodes get_ApplicationSubCodes(string subsystem, string type, string code)
        {
            return (IApplicationSubcodes)Load(NamespaceEnum.ApplicationInfo, "ApplicationSubcodes", "Subsystem", subsystem, "Type", type, "Code", code);
        }

        public static ICustomerAddressStructures get_CustomerAddressStructures(string countryCode)
        {
            return (ICustomerAddressStructures)Load(NamespaceEnum.CustomerInfo, "CustomerAddressStructures", "CountryCode", countryCode);
        }

        public static ICustomerAddressStructures CustomerAddressStructures(string countryCode)
        {
            return get_CustomerAddressStructures(countryCode);
        }

        public static ICustomerPhoneStructures get_PhoneStructures(string countryCode)
        {
            return (ICustomerPhoneStructures)Load(NamespaceEnum.CustomerInfo, "CustomerPhoneStructures", "CountryCode", countryCode);
        }

        /// <summary>Fills the named collection with the rows whose properties equal the given
        /// (property, value) pairs.</summary>
        private static IBusinessObjectCollection Load(NamespaceEnum ns, string collectionName, params string[] filter)
        {
            IBusinessObjectCollection collection = Global.GetCollection(null, null, ns, collectionName);
            for (int i = 0; i < filter.Length; i += 2)
                collection.Filter.Add(filter[i], filter[i + 1]);
            collection.Fill();
            return collection;
        }

        private static IBusinessObject First(IBusinessObjectCollection collection)
        {
            return collection.Count > 0 ? collection[0] : null;
        }

        /// <summary>Lookup by key, for the cache's indexed properties.</summary>
        public sealed class Lookup<T>
        {
            private readonly Func<string, T> get;

            internal Lookup(Func<string, T> get)
            {
                this.get = get;
            }

            public T this[string key]
            {
                get { return get(key); }
            }
        }
    }
}
