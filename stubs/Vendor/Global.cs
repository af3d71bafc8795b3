// Stand-in for the vendor association-management API: the static entry points (start-up, collections by
// name, SQL requests, financial batches), the enumerations, filter/sort/issue-response classes and the
// small server helpers the data layers call. Collections are VendorProxy objects over VendorStore. Nothing
// works before the start-up (PersonifyInitializer.Initialize with a seat): GetCollection and App refuse.
using System;
using System.Collections.Generic;
using System.Data;
using TIMSS.API.Core;
using TIMSS.Enumerations;
using VendorStandIn;

namespace TIMSS
{
    public static class Global
    {
        public static IBusinessObjectCollection GetCollection(string organizationId, string organizationUnitId, NamespaceEnum ns, string collectionName)
        {
            PersonifyInitializer.Check();
            return VendorProxy.New<IBusinessObjectCollection>(collectionName);
        }

        public static IBusinessObjectCollection GetCollectionReadOnly(string organizationId, string organizationUnitId, NamespaceEnum ns, string collectionName)
        {
            return GetCollection(organizationId, organizationUnitId, ns, collectionName);
        }

        static readonly Application app = new Application();

        public static Application App
        {
            get
            {
                PersonifyInitializer.Check();
                return app;
            }
        }

        public static DateTime ServerDateTime { get { return DateTime.Now; } }

        public static readonly FinancialBatchList FinancialBatches = new FinancialBatchList();

        /// <summary>The vendor database's SQL: a request's T-SQL text (rewritten by TSql) or stored procedure (the file
        /// sql/&lt;name&gt;.sql, parameters bound by name) runs on SqlEngine, on the tables that hold the collections' rows
        /// (Tables); its result sets come back as a DataSet.</summary>
        public sealed class Application
        {
            public DateTime ServerDateTime { get { return DateTime.Now; } }

            /// <summary>Runs the request's SQL text; an error in it throws, as from the server.</summary>
            public TIMSS.Interfaces.IResultSet GetData(TIMSS.DataAccess.SimpleRequest request)
            {
                string sql = Stubs.TSql.Rewrite(request.Sql);
                return new TIMSS.SqlObjects.QueryResult(Tables.Around(() => Stubs.SqlEngine.Execute(sql), sql));
            }

            public TIMSS.SqlObjects.IQueryResult Execute(TIMSS.SqlObjects.IQueryRequest request)
            {
                return Execute(((TIMSS.SqlObjects.QueryRequest)request).Request);
            }

            /// <summary>Runs the procedure; a failure gives Success false (its message in Error).</summary>
            public TIMSS.SqlObjects.IQueryResult Execute(TIMSS.SqlObjects.IStoredProcedureRequest request)
            {
                var parameters = new Dictionary<string, object>();
                foreach (var p in request.InvocationParameters) parameters[p.Name.TrimStart('@')] = p.Value;
                try
                {
                    string name = ((TIMSS.SqlObjects.StoredProcedureRequest)request).Name;
                    return new TIMSS.SqlObjects.QueryResult(Tables.Around(() => Stubs.SqlEngine.RunProcedure(name, parameters), Stubs.SqlEngine.Procedure(name)));
                }
                catch (Exception ex)
                {
                    return new TIMSS.SqlObjects.QueryResult(null) { Error = ex.Message };
                }
            }
        }

        /// <summary>The open financial batches: stored "FinancialBatches" rows (OrganizationId, OrganizationUnitId, BatchId).</summary>
        public sealed class FinancialBatchList
        {
            public bool Exists(string organizationId, string organizationUnitId)
            {
                return this[organizationId, organizationUnitId] != null;
            }

            public IFinancialBatch this[string organizationId, string organizationUnitId]
            {
                get
                {
                    IBusinessObjectCollection batches = GetCollection(organizationId, organizationUnitId, NamespaceEnum.AccountingInfo, "FinancialBatches");
                    batches.Filter.Add("OrganizationId", organizationId);
                    batches.Filter.Add("OrganizationUnitId", organizationUnitId);
                    batches.Fill();
                    return batches.Count > 0 ? (IFinancialBatch)batches[0] : null;
                }
            }
        }
    }

    public interface IFinancialBatch : IBusinessObject
    {
        string BatchId { get; }
    }

    public static class PersonifyInitializer
    {
        public static bool Initialized;
        public static string ConfigPath;
        public static TIMSS.Client.Implementation.Security.Authentication.ISeatInformationProvider Seat;

        public static void Initialize(string configPath, TIMSS.Client.Implementation.Security.Authentication.ISeatInformationProvider seat)
        {
            ConfigPath = configPath;
            Seat = seat;
            Initialized = seat != null && seat.GetSeatInformation() != null && !string.IsNullOrEmpty(seat.GetSeatInformation().Login);
        }

        /// <summary>The API's refusal before the start-up.</summary>
        internal static void Check()
        {
            if (!Initialized) throw new InvalidOperationException("The API has not been initialized: call PersonifyInitializer.Initialize with a seat first.");
        }
    }

    public interface ISortPropertyInfo
    {
        string PropertyName { get; set; }
        SortDirection SortDirection { get; set; }
    }

    public class SortPropertyInfo : ISortPropertyInfo
    {
        public string PropertyName { get; set; }
        public SortDirection SortDirection { get; set; }
    }
}

namespace TIMSS.Enumerations
{
    public enum NamespaceEnum
    {
        Accounting, AccountingInfo, ApplicationInfo, CustomerInfo, CustomerInfoNamespace, Customers, GeneralSystemInfo, MembershipInfo,
        OMApplication, OMOrder, Order, OrderEntry, OrderInfo, OrderInfoNamespace, Orders, ProductInfo, UserCustomerInfo, WebInfo
    }

    public enum QueryOperatorEnum { Equals, Equal, EqualTo, NotEqualTo, IsEmpty, Is, Like, In, Contains }

    public enum SortDirection { Ascending, Descending }
}

namespace TIMSS.API.Core
{
    /// <summary>A raw SQL filter condition.</summary>
    public class FilterItem : IFilterItem
    {
        public FilterItem(string condition)
        {
            Value = condition;
        }

        public string Value { get; set; }
    }
}

namespace TIMSS.API.Core.Validation
{
    public enum StandardResponseEnum { OverrideIssue, YesAll, YesToAll, YES, Ok, No, AcceptIssue, OKDotDot, UseBillToForShipToDotDot }

    public class IssueResponse : IIssueResponse
    {
        public IssueResponse(StandardResponseEnum response)
        {
            StandardResponseValue = response;
            Value = Description = response.ToString();
        }

        public IssueResponse(string value)
        {
            Value = Description = value;
            StandardResponseEnum response;
            if (Enum.TryParse(value, true, out response)) StandardResponseValue = response;
        }

        public string Description { get; set; }
        public string Value { get; set; }
        public StandardResponseEnum StandardResponseValue { get; set; }
    }
}

namespace TIMSS.DataAccess
{
    public class SimpleRequest
    {
        public SimpleRequest(string name, string sql, object parameters = null)
        {
            Name = name;
            Sql = sql;
        }

        public string Name;
        public string Sql;
    }
}

namespace TIMSS.Interfaces
{
    public interface IResultSet
    {
        DataSet Unpack();
    }
}

namespace TIMSS.SqlObjects
{
    public interface IQueryRequest
    {
    }

    public interface IStoredProcedureRequest
    {
        List<StoredProcedureParameterItem> InvocationParameters { get; }
    }

    public interface IQueryResult
    {
        bool Success { get; }
        DataSet DataSet { get; }
    }

    /// <summary>A call's result sets as a DataSet (tables Table, Table1, ...); no result when the call failed.</summary>
    public class QueryResult : IQueryResult, TIMSS.Interfaces.IResultSet
    {
        public QueryResult(Stubs.SqlResult result)
        {
            if (result == null) return;
            DataSet = new DataSet();
            for (int i = 0; i < result.Tables.Count; i++)
            {
                result.Tables[i].TableName = i == 0 ? "Table" : "Table" + i;
                DataSet.Tables.Add(result.Tables[i]);
            }
        }

        public bool Success { get { return DataSet != null; } }
        public DataSet DataSet { get; }
        public string Error;

        public DataSet Unpack()
        {
            return DataSet;
        }
    }

    public class StoredProcedureRequest : IStoredProcedureRequest
    {
        public StoredProcedureRequest(string name)
        {
            Name = name;
        }

        public string Name;
        public List<StoredProcedureParameterItem> InvocationParameters { get; } = new List<StoredProcedureParameterItem>();
    }

    public class StoredProcedureParameterItem
    {
        public StoredProcedureParameterItem(string name, object value, ParameterDirection direction = ParameterDirection.Input)
        {
            Name = name;
            Value = value;
            Direction = direction;
        }

        public string Name;
        public object Value;
        public ParameterDirection Direction;
    }

    public class QueryRequest : IQueryRequest
    {
        public QueryRequest(IStoredProcedureRequest request, object parameters = null)
        {
            Request = request;
        }

        public IStoredProcedureRequest Request;
    }
}

namespace TIMSS.Common
{
    public static class Functions
    {
        public static string QuoteString(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }
    }
}

namespace TIMSS.Security.Network
{
    public class SeatInformation
    {
        public string AssociationName { get; set; }
        public string EnvironmentName { get; set; }
        public string AppTypeName { get; set; }
        public string VersionName { get; set; }
        public string DatabaseName { get; set; }
        public string Login { get; set; }
    }
}

namespace TIMSS.Client.Implementation.Security.Authentication
{
    public interface ISeatInformationProvider
    {
        string GetPassword();
        TIMSS.Security.Network.SeatInformation GetSeatInformation();
    }
}

namespace TIMSS.Server.BusinessMessages.FileUploadDownload
{
    public enum UploadResourceType { ECatalogDCD }
}

namespace TIMSS.ThirdPartyInterfaces
{
    public static class FileOperation
    {
        /// <summary>The stored file's bytes: "DownloadFiles" rows (FileName, ProductId, Content).</summary>
        public static byte[] DownLoadFile(TIMSS.Server.BusinessMessages.FileUploadDownload.UploadResourceType resourceType, string fileName, string productId)
        {
            IBusinessObjectCollection files = Global.GetCollection(null, null, NamespaceEnum.ProductInfo, "DownloadFiles");
            files.Filter.Add("FileName", fileName);
            files.Filter.Add("ProductId", productId);
            files.Fill();
            return files.Count > 0 ? (byte[])files[0].SourceRow["Content"] : null;
        }
    }
}
