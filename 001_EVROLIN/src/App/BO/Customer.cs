using System;

namespace App.BO
{
    /// <summary>
    /// The signed-in customer as the shop keeps it in session ("CustomerDetails").
    /// </summary>
    public class Customer
    {
        public string MasterCustomerId { get; set; }
        public int SubCustomerId { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string LabelName { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string DOB { get; set; }
        public string BirthYear { get; set; }
        public string Race { get; set; }
        public string Gender { get; set; }
        public string JobTitle { get; set; }
        public string JobFunction { get; set; }
        public string CurrencyCodeString { get; set; }
        public string CustomerClassCodeString { get; set; }
        public bool IsMember { get; set; }
        public long PrimaryAddressId { get; set; }
    }

    public class CustomerOutputParameters
    {
        public string MasterCustomerId { get; set; }
        public int SubCustomerId { get; set; }
        public string UserName { get; set; }
        public string RecordType { get; set; }
        public string Email { get; set; }
        public string PrimaryPhone { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string LabelName { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string Company { get; set; }
        public string Title { get; set; }
        public string JobFunction { get; set; }
        public string Affiliate { get; set; }
        public string CUSTOMERCLASS { get; set; }
        public string CustomerClass { get; set; }
        public string CustomerClassCode { get; set; }
        public string CurrencyCode { get; set; }
        public string RelatedMasterCustomerId { get; set; }
        public string Race { get; set; }
        public string Gender { get; set; }
        public DateTime BirthDate { get; set; }
        public string BirthYear { get; set; }
        public string BillingAddress { get; set; }
        public string BillingAddress1 { get; set; }
        public string BillingAddress2 { get; set; }
        public string BillingCity { get; set; }
        public string BillingState { get; set; }
        public string BillingPostalcode { get; set; }
        public string BillingCountryCode { get; set; }
        public long PrimaryAddressId { get; set; }
        public bool isActive { get; set; }
        public bool IsEmployeeRelationExist { get; set; }
    }

    public class Identity
    {
        public string MasterCustomerId { get; set; }
        public int SubCustomerId { get; set; }
    }

    public static class Enums
    {
        /// <summary>
        /// Stored in session as "CustomerIsMember"; readers take 1 for a member.
        /// </summary>
        public enum CustomerType
        {
            IsMember = 1,
            IsNonMember = 2
        }
    }
}
