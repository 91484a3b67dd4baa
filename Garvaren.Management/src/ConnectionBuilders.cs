/*
 * Builds provider-specific database access for previewing job data: a factory picks a SqlClient or
 * OleDb builder by database type, and the shared base class makes connections, commands and
 * adapters from the chosen provider factory. Callers get columns through GetColumns, whose
 * DATA_TYPE strings are meant to be passed back to the same builder's ConvertFromDatabaseType.
 * This works because each subclass reads and maps the type format its own provider reports. Every
 * database operation opens and disposes its own connection, so no connection state is kept between
 * calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;
using Garvaren.Interface;

namespace Garvaren.Management
{
    /// <summary>
    /// Gives the connection builder for a preview database type: SQL Server through SqlClient,
    /// Access and Excel through OleDb. Never returns null.
    /// </summary>
    public static class ConnectionBuilderFactory
    {
        /// <summary>
        /// Only DB_Type.Sql chooses SqlClient; every other value, Excel included, falls through to
        /// OleDb, so a new database type lands on OleDb unless it is added here.
        /// </summary>
        public static IConnectionBuilder GetBuilder(DB_Type dbType, string connectionString)
        {
            if (dbType == DB_Type.Sql)
            {
                return new SqlConnectionBuilder(connectionString);
            }
            return new OleDbConnectionBuilder(connectionString);
        }
    }

    /// <summary>
    /// What both builders share: connections, commands and adapters of one provider, the live
    /// check and the values of one column.
    /// </summary>
    public abstract class ConnectionBuilder : IConnectionBuilder
    {
        /// <summary>
        /// Set once by the subclass constructor and used for every connection, command and adapter,
        /// so all objects from one builder belong to the same provider.
        /// </summary>
        private DbProviderFactory m_factory;

        protected ConnectionBuilder(DbProviderFactory factory, string connectionString)
        {
            m_factory = factory;
            // A null string is stored as "", so DataSource and GetConnection always parse or
            // assign a non-null value.
            ConnectionString = connectionString ?? "";
        }

        public string ConnectionString { get; private set; }

        public abstract string DataSource { get; }

        /// <summary>
        /// After this, GetConnection hands out connections with an empty string, whose Open throws,
        /// so IsLive then reports false.
        /// </summary>
        public void Clear()
        {
            ConnectionString = "";
        }

        public DbCommand GetCommand()
        {
            return m_factory.CreateCommand();
        }

        public DbDataAdapter GetAdapter()
        {
            return m_factory.CreateDataAdapter();
        }

        /// <summary>
        /// Each call returns a new, unopened connection carrying the current string; the caller
        /// owns it and must dispose it.
        /// </summary>
        public DbConnection GetConnection()
        {
            DbConnection connection = m_factory.CreateConnection();
            connection.ConnectionString = ConnectionString;
            return connection;
        }

        public abstract List<ColumnInfo> GetColumns(string tableName);

        /// <summary>
        /// Any failure while creating or opening the connection becomes a false result. When silent
        /// is false, the exception text is also shown in a message box titled with the product
        /// name. The probe connection is disposed either way.
        /// </summary>
        public bool IsLive(bool silent)
        {
            try
            {
                using (DbConnection connection = GetConnection())
                {
                    connection.Open();
                    return connection.State == ConnectionState.Open;
                }
            }
            catch (Exception e)
            {
                if (!silent)
                {
                    MessageBox.Show(e.Message, GarvarenEnvironment.Current.ProductName);
                }
                return false;
            }
        }

        public abstract Type ConvertFromDatabaseType(string dbType);

        /// <summary>
        /// Opens its own connection and reads the whole column in table order, so an empty table
        /// gives an empty list. Database nulls come back as DBNull.Value items.
        /// </summary>
        public IList GetColumnValues(string tableName, string columnName, string dbType)
        {
            ArrayList values = new ArrayList();
            using (DbConnection connection = GetConnection())
            {
                connection.Open();
                DbCommand command = GetCommand();
                command.Connection = connection;
                // Brackets quote both names and a "]" inside a name is doubled, so column "a]b" of
                // table "Jobs" becomes SELECT [a]]b] FROM [Jobs].
                command.CommandText = string.Format("SELECT [{0}] FROM [{1}]", columnName.Replace("]", "]]"), tableName.Replace("]", "]]"));
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        values.Add(reader.GetValue(0));
                    }
                }
            }
            return values;
        }
    }

    /// <summary>
    /// SQL Server preview database. Column types are SQL Server type names, e.g. "nvarchar".
    /// </summary>
    public class SqlConnectionBuilder : ConnectionBuilder
    {
        public SqlConnectionBuilder(string connectionString)
            : base(SqlClientFactory.Instance, connectionString)
        {
        }

        public override string DataSource
        {
            // Parsed from ConnectionString on each read; an empty string gives an empty data
            // source.
            get { return new SqlConnectionStringBuilder(ConnectionString).DataSource; }
        }

        public override List<ColumnInfo> GetColumns(string tableName)
        {
            List<ColumnInfo> columns = new List<ColumnInfo>();
            using (DbConnection connection = GetConnection())
            {
                connection.Open();
                // The four restrictions are catalog, owner, table and column, so only the table
                // name at index 2 filters the schema rows.
                DataTable schema = connection.GetSchema("Columns", new string[] { null, null, tableName, null });
                // Sorting by ORDINAL_POSITION returns the columns in their table order rather than
                // in the order the schema happens to list them.
                foreach (DataRow row in schema.Select("", "ORDINAL_POSITION"))
                {
                    columns.Add(new ColumnInfo { COLUMN_NAME = row["COLUMN_NAME"].ToString(), DATA_TYPE = row["DATA_TYPE"].ToString() });
                }
            }
            return columns;
        }

        /// <summary>
        /// Takes SQL Server type names as GetColumns gives them, matched without regard to case:
        /// "Money" gives decimal, while "nvarchar" or any name not listed gives string.
        /// </summary>
        public override Type ConvertFromDatabaseType(string dbType)
        {
            switch (dbType.ToLowerInvariant())
            {
                case "bigint": return typeof(long);
                case "int": return typeof(int);
                case "smallint": return typeof(short);
                case "tinyint": return typeof(byte);
                case "bit": return typeof(bool);
                case "decimal":
                case "numeric":
                case "money":
                case "smallmoney": return typeof(decimal);
                case "float": return typeof(double);
                case "real": return typeof(float);
                case "date":
                case "datetime":
                case "datetime2":
                case "smalldatetime": return typeof(DateTime);
                case "binary":
                case "varbinary":
                case "image":
                case "timestamp": return typeof(byte[]);
                case "uniqueidentifier": return typeof(Guid);
                default: return typeof(string);
            }
        }
    }

    /// <summary>
    /// Access or Excel preview database. Column types are OleDbType numbers as the OleDb schema
    /// gives them.
    /// </summary>
    public class OleDbConnectionBuilder : ConnectionBuilder
    {
        public OleDbConnectionBuilder(string connectionString)
            : base(OleDbFactory.Instance, connectionString)
        {
        }

        public override string DataSource
        {
            get { return new OleDbConnectionStringBuilder(ConnectionString).DataSource; }
        }

        public override List<ColumnInfo> GetColumns(string tableName)
        {
            List<ColumnInfo> columns = new List<ColumnInfo>();
            using (OleDbConnection connection = (OleDbConnection)GetConnection())
            {
                connection.Open();
                // Uses the OleDb schema rowset, whose DATA_TYPE column holds OleDbType numbers
                // rather than type names.
                DataTable schema = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, tableName, null });
                foreach (DataRow row in schema.Select("", "ORDINAL_POSITION"))
                {
                    columns.Add(new ColumnInfo { COLUMN_NAME = row["COLUMN_NAME"].ToString(), DATA_TYPE = row["DATA_TYPE"].ToString() });
                }
            }
            return columns;
        }

        public override Type ConvertFromDatabaseType(string dbType)
        {
            int type;
            // A type that is not a number, such as "abc", is treated as text instead of throwing.
            // For example, "3" casts to OleDbType.Integer and maps to int.
            if (!int.TryParse(dbType, out type))
            {
                return typeof(string);
            }
            switch ((OleDbType)type)
            {
                case OleDbType.BigInt: return typeof(long);
                case OleDbType.Integer: return typeof(int);
                case OleDbType.SmallInt: return typeof(short);
                case OleDbType.UnsignedTinyInt: return typeof(byte);
                case OleDbType.Boolean: return typeof(bool);
                case OleDbType.Currency:
                case OleDbType.Decimal:
                case OleDbType.Numeric: return typeof(decimal);
                case OleDbType.Double: return typeof(double);
                case OleDbType.Single: return typeof(float);
                case OleDbType.Date:
                case OleDbType.DBDate:
                case OleDbType.DBTimeStamp: return typeof(DateTime);
                case OleDbType.Binary:
                case OleDbType.LongVarBinary: return typeof(byte[]);
                case OleDbType.Guid: return typeof(Guid);
                default: return typeof(string);
            }
        }
    }
}
