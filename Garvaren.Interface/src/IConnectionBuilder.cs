/*
 * Declares the DB_Type choices, a builder contract that returns System.Data.Common base types, and
 * ColumnInfo, the two-string record that GetColumns returns in a List.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace Garvaren.Interface
{
    /// <summary>
    /// None is the first member, so it is the default value 0.
    /// </summary>
    public enum DB_Type
    {
        None,
        Sql,
        Access,
        Excel
    }

    public interface IConnectionBuilder
    {
        string ConnectionString { get; }
        string DataSource { get; }
        void Clear();
        DbCommand GetCommand();
        DbDataAdapter GetAdapter();
        DbConnection GetConnection();
        List<ColumnInfo> GetColumns(string tableName);
        bool IsLive(bool silent);
        Type ConvertFromDatabaseType(string dbType);
        IList GetColumnValues(string tableName, string columnName, string dbType);
    }

    public class ColumnInfo
    {
        public string COLUMN_NAME { get; set; }
        public string DATA_TYPE { get; set; }
    }
}
