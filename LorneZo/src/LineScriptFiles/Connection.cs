/*
 * Turns a provider name into a new, unopened connection: the SQL Server client is built directly,
 * while the OLE DB connection type is looked up by name and created by reflection.
 */
using System;
using System.Data;

namespace LorneZo.LineScriptFiles
{
    public class Connection
    {
        /// <summary>
        /// Creates an unopened database connection.
        /// </summary>
        /// <param name="providerName">Currently supports "System.Data.SqlClient" and "System.Data.OleDb"</param>
        public static IDbConnection CreateConnection(string providerName)
        {
            if (providerName == "System.Data.SqlClient")
            {
                return new System.Data.SqlClient.SqlConnection();
            }
            else if (providerName == "System.Data.OleDb")
            {
                // The OLE DB type is looked up in the assembly that defines DbConnection; if that
                // assembly lacks it, GetType gives null and control falls through to the final
                // return.
                Type conn = typeof(System.Data.Common.DbConnection).Assembly.GetType("System.Data.OleDb.OleDbConnection");
                if (conn != null)
                {
                    return Activator.CreateInstance(conn) as System.Data.Common.DbConnection;
                }
            }

            // Null means the name matched neither provider or the OLE DB type was not found, so
            // callers must check for it.
            return null;
        }
    }
}
