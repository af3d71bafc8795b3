using System;
using System.Collections.Generic;
using Shopping.Data.DataObjects;

namespace EVROLIN.Data
{
    /// <summary>
    /// One membership, group or subscription line of an order, with its cycle dates.
    /// </summary>
    public class OrderDetailInfo
    {
        public string OrderNumber { get; set; }
        /// <summary>
        /// Held as a decimal, while SavedBadgeParameters.OrderLineNumber is an int, so matching
        /// badges to order lines needs an explicit conversion.
        /// </summary>
        public decimal OrderLineNumber { get; set; }
        public long ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ParentProductCode { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// DateTime is a value type, so a line with no cycle dates holds DateTime.MinValue rather
        /// than null. Check for that before comparing cycle ranges.
        /// </summary>
        public DateTime CycleBeginDate { get; set; }
        public DateTime CycleEndDate { get; set; }
        public string RateStructure { get; set; }
        public string RateCode { get; set; }
        public string ProductTypeCodeString { get; set; }
        public string ProductType { get; set; }
        public string Subsystem { get; set; }
        public string pLevel1 { get; set; }
        public string pLevel2 { get; set; }
        /// <summary>
        /// optDate is also non-nullable and reads as DateTime.MinValue when never set.
        /// </summary>
        public DateTime optDate { get; set; }
    }

    public class Company
    {
        public int Id { get; set; }
        public string companyMasterCustomerID { get; set; }
        public string CompanyName { get; set; }
    }

    /// <summary>
    /// Captions and maximum lengths of a country's phone fields, with the country choices.
    /// </summary>
    public class PhoneStructure
    {
        public string PHONE_AREA_CODE { get; set; }
        /// <summary>
        /// The maximum lengths default to 0 when a structure is built without them.
        /// </summary>
        public int PHONE_AREA_CODE_MAXLENGTH { get; set; }
        public string PHONE_NUMBER { get; set; }
        public int PHONE_NUMBER_MAXLENGTH { get; set; }
        public string PHONE_EXTENSION { get; set; }
        public int PHONE_EXTENSION_MAXLENGTH { get; set; }
        public string PHONECOUNTRY { get; set; }
        /// <summary>
        /// This list has no initializer, so it stays null until assigned. Set it before adding
        /// options or iterating.
        /// </summary>
        public List<SELECTOPTION> COUNTRYOPTIONS { get; set; }
    }

    /// <summary>
    /// The lines of a vCard; each holds its own tag text.
    /// </summary>
    public class VCardC
    {
        public string beginTag { get; set; }
        public string version { get; set; }
        public string vclass { get; set; }
        public string prodid { get; set; }
        public string revision_date { get; set; }
        public string last_name { get; set; }
        public string first_name { get; set; }
        public string additional_name { get; set; }
        public string name_prefix { get; set; }
        public string name_suffix { get; set; }
        public string display_name { get; set; }
        public string FN { get; set; }
        public string N { get; set; }
        public string nickname { get; set; }
        public string jobtitle { get; set; }
        public string business_tel { get; set; }
        public string business2_tel { get; set; }
        public string businessfax_tel { get; set; }
        public string home_tel { get; set; }
        public string home2_tel { get; set; }
        public string homefax_tel { get; set; }
        public string other_tel { get; set; }
        public string otherfax_tel { get; set; }
        public string mobile_tel { get; set; }
        public string pager_tel { get; set; }
        public string email { get; set; }
        public string email2 { get; set; }
        public string email3 { get; set; }
        public string url { get; set; }
        public string IM { get; set; }
        public string home_address { get; set; }
        public string work_address { get; set; }
        public string other_address { get; set; }
        public string role { get; set; }
        public string note { get; set; }
        public string tz { get; set; }
        public string endTag { get; set; }
    }
}
