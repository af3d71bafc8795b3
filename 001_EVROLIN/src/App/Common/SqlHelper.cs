using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace App.Common
{
    /// <summary>
    /// The shop database connection (connection string "ShopDB" from settings) and parameter
    /// helpers. The connection is created here and opened by the caller.
    /// </summary>
    public class SqlHelper
    {
        public SqlConnection objConnection;

        public SqlHelper()
        {
            objConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["ShopDB"].ConnectionString);
        }

        public SqlParameter SetParametersIn(string name, string value, SqlDbType type)
        {
            return new SqlParameter(name, type) { Direction = ParameterDirection.Input, Value = value };
        }

        public SqlParameter SetParametersOut(string name, string value, SqlDbType type)
        {
            return new SqlParameter(name, type) { Direction = ParameterDirection.Output, Value = value };
        }
    }
}
