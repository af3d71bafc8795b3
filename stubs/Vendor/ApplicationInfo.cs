// Stand-in for the vendor association-management API: application set-up interfaces (codes, subcodes, countries, states, currencies, organization units, questions)
using System;
using TIMSS.API.Core;

namespace TIMSS.API.ApplicationInfo
{
    public interface IApplicationCodes : IBusinessObjectCollection
    {
        new IApplicationCode this[int index] { get; }
    }

    public interface IApplicationCode : IBusinessObject
    {
        string SubsystemString { get; set; }
        string Type { get; set; }
        string Code { get; set; }
        string Description { get; set; }
        string HelpText { get; set; }
        string UserInstruction { get; set; }
        string Option1 { get; set; }
        string Option3 { get; set; }
        string Option5 { get; set; }
        int DisplayOrder { get; set; }
        bool ActiveFlag { get; set; }
        bool AvailableToWebFlag { get; set; }
    }

    public interface IApplicationSubcodes : IBusinessObjectCollection
    {
        new IApplicationSubcode this[int index] { get; }
    }

    public interface IApplicationSubcode : IBusinessObject
    {
        string Subsystem { get; set; }
        string Type { get; set; }
        string Code { get; set; }
        string Subcode { get; set; }
        string Description { get; set; }
        string Option1 { get; set; }
        string Option2 { get; set; }
        string Option3 { get; set; }
        bool ActiveFlag { get; set; }
        bool AvailableToWebFlag { get; set; }
    }

    public interface IApplicationCountries : IBusinessObjectCollection
    {
        new IApplicationCountry this[int index] { get; }
    }

    public interface IApplicationCountry : IBusinessObject
    {
        string CountryCode { get; set; }
        string CountryDescription { get; set; }
        string PhoneCountryCode { get; set; }
        bool ActiveFlag { get; set; }
    }

    public interface IApplicationStates : IBusinessObjectCollection
    {
        new IApplicationState this[int index] { get; }
    }

    public interface IApplicationState : IBusinessObject
    {
        string CountryCode { get; set; }
        string StateCode { get; set; }
        string StateDescription { get; set; }
    }

    public interface IApplicationCurrency : IBusinessObject
    {
        string CurrencySymbol { get; set; }
    }

    public interface IApplicationOrganization : IBusinessObject
    {
        string CurrencyCodeString { get; set; }
    }

    public interface IApplicationOrganizationUnits : IBusinessObjectCollection
    {
        new IApplicationOrganizationUnit this[int index] { get; }
    }

    public interface IApplicationOrganizationUnit : IBusinessObject
    {
        string WebDomesticShipViaString { get; set; }
        string WebForeignShipViaString { get; set; }
        TIMSS.API.OrderInfo.IOrderDomesticShipCountries OrderDomesticShipCountries { get; }
        /// <summary>Server operation: opens (or finds) the unit's current e-commerce batch and returns it.</summary>
        TIMSS.API.AccountingInfo.IARBatches SetCurrentECommerceBatch();
    }

    public interface IApplicationQuestions : IBusinessObjectCollection
    {
        new IApplicationQuestion this[int index] { get; }
    }

    public interface IApplicationQuestion : IBusinessObject
    {
        string QuestionProduct { get; set; }
    }

    public interface IApplicationQuestionAnswers : IBusinessObjectCollection
    {
        new IApplicationQuestionAnswer this[int index] { get; }
        new IApplicationQuestionAnswer CreateNew();
    }

    public interface IApplicationQuestionAnswer : IBusinessObject
    {
        long ApplicationQuestionId { get; set; }
        string ApplicationQuestionCode { get; set; }
        string QuestionText { get; set; }
        long QuestionResponseSeq { get; set; }
        DateTime AnswerDate { get; set; }
        string AnswerSubcode { get; set; }
        string AnswerText { get; set; }
        DateTime CustomerResponseDate { get; set; }
        string MasterCustomerId { get; set; }
        int SubCustomerId { get; set; }
        string OrderNumber { get; set; }
        decimal OrderLineNumber { get; set; }
        long ProductId { get; set; }
    }
}
