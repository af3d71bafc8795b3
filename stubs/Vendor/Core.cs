// Stand-in for the vendor association-management API: the core interfaces
// that every business object and collection of the stand-in shares. All of them are served by one
// generic object, VendorProxy (Proxy.cs), which keeps properties in a bag and collections in an
// in-memory store.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace TIMSS.API.Core
{
    public interface IBusinessObject
    {
        string Guid { get; }
        Validation.IIssuesCollection ValidationIssues { get; }
        bool Validate();
        bool IsValid();
        IRowValues SourceRow { get; }
        IChildCollections Children { get; }
    }

    /// <summary>Column values of an object's row, read and written by column name.</summary>
    public interface IRowValues
    {
        object this[string column] { get; set; }
    }

    public interface IChildCollections
    {
        IBusinessObjectCollection this[string name] { get; }
    }

    public interface IBusinessObjectCollection : IEnumerable
    {
        IFilter Filter { get; }
        int Count { get; }
        bool IsFilled { get; set; }
        Validation.IIssuesCollection ValidationIssues { get; }
        IBusinessObject this[int index] { get; }
        IBusinessObject AddNew();
        IBusinessObject CreateNew();
        void Add(IBusinessObject item);
        void Remove(IBusinessObject item);
        void RemoveAt(int index);
        void RemoveAll();
        void Clear();
        void ClearAll();
        void Fill();
        void Fill(bool ignoreContext);
        bool EnableIncrementalDataLoad { get; set; }
        bool Save();
        bool Validate();
        bool IsValid();
        void Sort(string propertyName);
        void Sort(string propertyName, ListSortDirection direction);
        void Sort(string[] propertyNames);
        void Sort(TIMSS.ISortPropertyInfo[] properties);
        ISortProperties SortProperties { get; }
        IBusinessObject FindObject(string propertyName, object value);
    }

    public interface IFilter
    {
        void Add(string propertyName, string value);
        void Add(string propertyName, TIMSS.Enumerations.QueryOperatorEnum queryOperator, string value);
        void Add(TIMSS.API.Core.IFilterItem item);
    }

    public interface IFilterItem
    {
        string Value { get; set; }
    }

    public interface ISortProperties
    {
        void Add(string propertyName);
        void Add(string propertyName, TIMSS.Enumerations.SortDirection direction);
    }
}

namespace TIMSS.API.Core.Validation
{
    public interface IIssuesCollection : IEnumerable<IIssue>
    {
        int Count { get; }
        IIssue this[int index] { get; }
    }

    public interface IIssue
    {
        string Key { get; }
        string Message { get; }
        string FriendlyMessage { get; }
        string Caption { get; }
        bool Responded { get; }
        bool ResponseRequired { get; }
        TIMSS.Enumerations.IssueSeverityEnum Severity { get; }
        IIssueResponses Responses { get; }
    }

    public interface IIssueResponses : IEnumerable
    {
        int Count { get; }
        IIssueResponse this[int index] { get; }
        IIssueResponse SelectedResponse { get; set; }
    }

    public interface IIssueResponse
    {
        string Description { get; }
        string Value { get; }
        StandardResponseEnum StandardResponseValue { get; }
    }
}

namespace TIMSS.Enumerations
{
    public enum IssueSeverityEnum { Information, Warning, Error }
}
