/*
 * Plain data shapes that carry order entry, order summary, address layout, e-check and product
 * pricing values between callers, plus a seat-information provider that hands back fixed
 * credentials. The alias here lets the Badges lists name the badge type from the other namespace
 * without importing all of it. Order requests form a tree: a top-level request holds sub-products
 * and additional lines, and each of those can hold the other kind again. No class here checks or
 * computes anything; only MessageResult's constructors and the seat provider's getters contain
 * logic.
 */
using OrderEntryParametersForBadges = EVROLIN.Data.OrderEntryParametersForBadges;

namespace Shopping.Data.DataObjects
{
    /// <summary>
    /// Result of an operation: success or failure is signalled through Status, which the chosen
    /// constructor sets; mcid and scid travel alongside it.
    /// </summary>
    public class MessageResult
    {
        /// <summary>
        /// The parameterless form means success, so a caller that only needs to set mcid and scid
        /// gets Status true.
        /// </summary>
        public MessageResult() { this.Status = true; }
        /// <summary>
        /// Any use of this form marks failure, even when errorMessage is null or empty, because
        /// Status is set to false before the message is stored.
        /// </summary>
        public MessageResult(string errorMessage) { this.Status = false; this.ErrorMessage = errorMessage; }

        public bool Status { get; set; }
        public string ErrorMessage { get; set; }
        public string mcid { get; set; }
        public int scid { get; set; }
    }

    /// <summary>
    /// One entry of a selectable list; every member, SELECTED included, is a string, so callers
    /// compare text rather than test a bool.
    /// </summary>
    public class SELECTOPTION
    {
        public string VALUE { get; set; }
        public string PROPERTY { get; set; }
        public string TEXT { get; set; }
        public string SELECTED { get; set; }
    }

    /// <summary>
    /// Layout for an address form: each field has a caption, a string required flag and an int
    /// maximum length, and only country and state also carry option lists.
    /// </summary>
    public class AddressStructure
    {
        public string COUNTRYCAPTION { get; set; }
        public System.Collections.Generic.List<SELECTOPTION> COUNTRYOPTIONS { get; set; }
        public string COUNTRYREQUIRED { get; set; }
        public string ADDRESS1CAPTION { get; set; }
        public string ADDRESS1REQUIRED { get; set; }
        /// <summary>
        /// Maximum lengths are ints, so an unset one reads as 0.
        /// </summary>
        public int ADDRESS1MAXLENGTH { get; set; }
        public string ADDRESS2CAPTION { get; set; }
        public string ADDRESS2REQUIRED { get; set; }
        public int ADDRESS2MAXLENGTH { get; set; }
        public string ADDRESS3CAPTION { get; set; }
        public string ADDRESS3REQUIRED { get; set; }
        public int ADDRESS3MAXLENGTH { get; set; }
        public string ADDRESS4CAPTION { get; set; }
        public string ADDRESS4REQUIRED { get; set; }
        public int ADDRESS4MAXLENGTH { get; set; }
        public string CITYCAPTION { get; set; }
        public string CITYREQUIRED { get; set; }
        public int CITYMAXLENGTH { get; set; }
        public string STATECAPTION { get; set; }
        public System.Collections.Generic.List<SELECTOPTION> STATEOPTIONS { get; set; }
        public string STATEREQUIRED { get; set; }
        public int STATEMAXLENGTH { get; set; }
        public string POSTALCODECAPTION { get; set; }
        public string POSTALCODEREQUIRED { get; set; }
        public int POSTALCODEMAXLENGTH { get; set; }
    }

    /// <summary>
    /// Top-level order request; SubProducts and AdditionalLines nest further requests, so code
    /// walking it must handle arbitrary depth and null lists.
    /// </summary>
    public class OrderEntryParameters
    {
        public string MasterCustomerId { get; set; }
        public int SubCustomerId { get; set; }
        /// <summary>
        /// ProductId is a long here, while AdditionalOrderLineParameters uses int, so an id above
        /// 2,147,483,647 fits here but not in an additional line.
        /// </summary>
        public long ProductId { get; set; }
        public string ProductTypeCode { get; set; }
        public string OrderMethodCode { get; set; }
        public string MarketCode { get; set; }
        public bool BillMeLater { get; set; }
        public System.Collections.Generic.List<OrderEntryParametersForBadges> Badges { get; set; }
        public System.Collections.Generic.List<SubProductOrderEntryParameters> SubProducts { get; set; }
        public System.Collections.Generic.List<AdditionalOrderLineParameters> AdditionalLines { get; set; }
        public string UserType { get; set; }
    }


    public class SubProductOrderEntryParameters
    {
        public long ProductId { get; set; }
        public System.Collections.Generic.List<AdditionalOrderLineParameters> AdditionalLines { get; set; }
    }

    /// <summary>
    /// One extra order line with separate bill-to and ship-to customer pairs; its own Badges and
    /// SubProducts let a line carry nested items.
    /// </summary>
    public class AdditionalOrderLineParameters
    {
        public string BillMasterCustomerId { get; set; }
        public int BillSubCustomerId { get; set; }
        public string ShipMasterCustomerId { get; set; }
        public int ShipSubCustomerId { get; set; }
        public int ProductId { get; set; }
        public int SubProductId { get; set; }
        /// <summary>
        /// Quantity and NoOfUnits are separate ints; nothing here ties one to the other.
        /// </summary>
        public int Quantity { get; set; }
        public string RateStructure { get; set; }
        public string RateCode { get; set; }
        public string Subsystem { get; set; }
        public string ProductTypeCode { get; set; }
        public bool IsDirectPriceUpdate { get; set; }
        public decimal UnitPrice { get; set; }
        public string MarketCode { get; set; }
        public int NoOfUnits { get; set; }
        public string PayFrequency { get; set; }
        public System.Collections.Generic.List<OrderEntryParametersForBadges> Badges { get; set; }
        public System.Collections.Generic.List<SubProductOrderEntryParameters> SubProducts { get; set; }
    }

    /// <summary>
    /// E-check payment details, all kept as strings, including the date of birth, so no format or
    /// range is enforced by this type.
    /// </summary>
    public class EcheckParameters
    {
        public bool IsEcheck { get; set; }
        public string MasterCustomerId { get; set; }
        public int SubCustomerId { get; set; }
        public string AccountName { get; set; }
        public string ECheckType { get; set; }
        public string RoutingNumber { get; set; }
        public string AccountNumber { get; set; }
        public string CheckNumber { get; set; }
        public string IDType { get; set; }
        public string DriversLicense { get; set; }
        public string DriversLicenseState { get; set; }
        public string FederalTaxId { get; set; }
        public string DateOfBirth { get; set; }
        public string AccountType { get; set; }
    }
    /// <summary>
    /// Receipt code, description and type for one accepted card option.
    /// </summary>
    public class ValidCreditCardParameters
    {
        public string ReceiptCode { get; set; }
        public string ReceiptDescription { get; set; }
        public string ReceiptType { get; set; }
    }

    /// <summary>
    /// Summary of a whole order: the totals are decimals held side by side, and Details carries one
    /// entry per order line.
    /// </summary>
    public class EntireOrderSummaryParameters
    {
        public string BillMasterCustomerId { get; set; }
        public int BillSubCustomerId { get; set; }
        public string ShipMasterCustomerId { get; set; }
        public int ShipSubCustomerId { get; set; }
        public string MarketCode { get; set; }
        public decimal TotalOrderAmount { get; set; }
        public decimal TotalAmountPaid { get; set; }
        public decimal TotalAmountDue { get; set; }
        public decimal DeferredAmount { get; set; }
        public string RateStructure { get; set; }
        public string OrderNumber { get; set; }
        public System.Collections.Generic.List<OrderDetailSummaryParameters> Details { get; set; }
    }


    /// <summary>
    /// One summarized order line; Quantity is a long here but an int in
    /// AdditionalOrderLineParameters, and EventDate stays a string.
    /// </summary>
    public class OrderDetailSummaryParameters
    {
        public string ShipMasterCustomerId { get; set; }
        public int ShipSubCustomerId { get; set; }
        public long ProductId { get; set; }
        public string ParentProduct { get; set; }
        public string ProductCode { get; set; }
        public long Quantity { get; set; }
        public string ProductDescription { get; set; }
        public string EventDate { get; set; }
        public string Subsystem { get; set; }
        public string ProductTypeCode { get; set; }
        public decimal UnitPrice { get; set; }
        public string MarketCode { get; set; }
        public string PayFrequency { get; set; }
        public string RateCode { get; set; }
        public string RateStructure { get; set; }
        public System.Collections.Generic.List<OrderEntryParametersForBadges> Badges { get; set; }
        public int OrderLineNumber { get; set; }
    }

    /// <summary>
    /// One address field's layout for a country, ordered by LineNumber, with RequiredFlag and
    /// LabelFlag as real bools unlike AddressStructure.
    /// </summary>
    public class CustomerAddressStructure
    {
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public string CountryCode { get; set; }
        public int MaxLength { get; set; }
        public int LineNumber { get; set; }
        public bool RequiredFlag { get; set; }
        public bool LabelFlag { get; set; }
    }

    /// <summary>
    /// Length bounds for one phone field.
    /// </summary>
    public class CustomerPhoneStructure
    {
        public string FieldName { get; set; }
        public int MaxLength { get; set; }
        public int MinLength { get; set; }
    }

    /// <summary>
    /// Product details with three price tiers, list, member and the caller's own, each paired with
    /// its rate structure and rate code.
    /// </summary>
    public class ProductParameters
    {
        public long ProductID { get; set; }

        public string ProductCode { get; set; }

        public string ParentProduct { get; set; }

        public string ProductTypeCode { get; set; }

        public string ProductName { get; set; }

        public bool MembersOnly { get; set; }

        public bool IsMasterProduct { get; set; }

        public string ShortDescription { get; set; }

        public string LongDescription { get; set; }

        public decimal ListPrice { get; set; }

        public string ListRateStructure { get; set; }

        public string ListRateCode { get; set; }

        public decimal MemberPrice { get; set; }

        public string MemberRateStructure { get; set; }

        public string MemberRateCode { get; set; }

        public string SubSystem { get; set; }

        public bool IsRenewable { get; set; }

        public string YourRateStructure { get; set; }

        public string YourRateCode { get; set; }

        public decimal YourPrice { get; set; }

        public string ProductClass { get; set; }

        public string Level1 { get; set; }
    }

    /// <summary>
    /// A single price together with the rate structure and rate code it was taken from.
    /// </summary>
    public class PriceObject
    {
        public string RateStructure { get; set; }

        public string RateCode { get; set; }

        public decimal Price { get; set; }
    }

    /// <summary>
    /// Satisfies the seat-information interface by returning the seat information and password
    /// given to the constructor, the same values on every call; with no access modifier it is
    /// internal to its assembly.
    /// </summary>
    class StaticSeatInformationProvider : TIMSS.Client.Implementation.Security.Authentication.ISeatInformationProvider
    {
        /// <summary>
        /// Both fields are assigned only in the constructor and nothing here changes them
        /// afterwards.
        /// </summary>
        TIMSS.Security.Network.SeatInformation _seatInformation;
        string _password;

        public StaticSeatInformationProvider(TIMSS.Security.Network.SeatInformation seatInformation, string password)
        {
            _seatInformation = seatInformation;
            _password = password;
        }

        public string GetPassword()
        {
            return _password;
        }

        public TIMSS.Security.Network.SeatInformation GetSeatInformation()
        {
            return _seatInformation;
        }
    }

}
