using System.Linq;
using TIMSS.API.ApplicationInfo;
using TIMSS.API.CustomerInfo;
using TIMSS.Enumerations;

namespace Tests
{
    /// <summary>Puts rows into the vendor API stand-in through the same calls the data layers use.</summary>
    public static class Data
    {
        /// <summary>Runs SQL on the SQLite stand-in with the values bound as @p0, @p1, ...</summary>
        public static void Sql(string sql, params object[] values)
        {
            Stubs.SqlEngine.Execute(sql, values.Select((v, i) => new { v, i }).ToDictionary(x => "p" + x.i, x => x.v));
        }

        public static T Collection<T>(string name) => (T)TIMSS.Global.GetCollection("ATA", "ATA", NamespaceEnum.ApplicationInfo, name);

        public static void AppCode(string subsystem, string type, string code, string description, bool web = true, string option1 = null)
        {
            var codes = Collection<IApplicationCodes>("ApplicationCodes");
            var c = (IApplicationCode)codes.AddNew();
            c.SubsystemString = subsystem; c.Type = type; c.Code = code; c.Description = description; c.Option1 = option1;
            c.ActiveFlag = true; c.AvailableToWebFlag = web;
            codes.Save();
        }

        public static void SubCode(string subsystem, string type, string code, string subcode, string description, string option1 = null)
        {
            var codes = Collection<IApplicationSubcodes>("ApplicationSubcodes");
            var s = (IApplicationSubcode)codes.AddNew();
            s.Subsystem = subsystem; s.Type = type; s.Code = code; s.Subcode = subcode; s.Description = description; s.Option1 = option1;
            s.ActiveFlag = s.AvailableToWebFlag = true;
            codes.Save();
        }

        /// <summary>The code lists that the customer jobs set: address, communication, phone and relationship types, the
        /// address status GOOD, the class INDIV and status ACTIVE of a new customer, the relationship codes of chapters, employers and referrals, and the country USA.</summary>
        public static void CustomerCodes()
        {
            foreach (string code in new[] { "ADDRESS_TYPE HOME", "ADDRESS_TYPE WORK", "ADDRESS_TYPE BLANK", "ADDRESS_STATUS GOOD", "COMM_TYPE PHONE", "COMM_TYPE EMAIL", "COMM_LOCATION HOME",
                "COMM_LOCATION WORK", "COMM_LOCATION BUSINESS", "PHONE_TYPE MOBILE", "PHONE_TYPE HOME", "PREFERRED_COMM_METHOD EMAIL", "CUSTOMER_CLASS INDIV", "CUSTOMER_STATUS ACTIVE", "RELATIONSHIP_TYPE CHAPTER", "RELATIONSHIP_TYPE EMPLOYMENT", "RELATIONSHIP_TYPE MGAM" })
                AppCode("CUS", code.Split(' ')[0], code.Split(' ')[1], code.Split(' ')[1]);
            var relationships = Collection<ICustomerRelationshipCodes>("CustomerRelationshipCodes");
            foreach (string code in new[] { "CHAPTER MEMBER Member", "CHAPTER CHAPTER Chapter", "EMPLOYMENT EMPLOYEE Employee", "EMPLOYMENT EMPLOYER Employer", "MGAM MNOMINEE1 Nominee", "MGAM MNOMINATOR Nominator" })
            {
                var r = (ICustomerRelationshipCode)relationships.AddNew();
                r.RelationshipType = code.Split(' ')[0]; r.RelationshipCode = code.Split(' ')[1]; r.RelationshipCodeDescription = code.Split(' ')[2]; r.ActiveFlag = true;
            }
            relationships.Save();
            var countries = Collection<IApplicationCountries>("ApplicationCountries");
            var usa = (IApplicationCountry)countries.AddNew();
            usa.CountryCode = "USA"; usa.CountryDescription = "United States"; usa.ActiveFlag = true;
            countries.Save();
        }
    }
}
