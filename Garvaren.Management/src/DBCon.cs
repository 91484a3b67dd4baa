/*
 * Carries the connection string, table name and database type for one database connection, with a
 * validity check and an equality test.
 */
using System;
using Garvaren.Interface;

namespace Garvaren.Management
{
    public class DBCon : IEquatable<DBCon>
    {
        public string ConnectionString { get; set; }

        public string TableName { get; set; }

        public DB_Type DBType { get; set; }

        public bool IsValid()
        {
            return !String.IsNullOrEmpty(ConnectionString) && !String.IsNullOrEmpty(TableName);
        }

        /// <summary>
        /// DBType takes no part in equality.
        /// </summary>
        public bool Equals(DBCon other)
        {
            return (other != null) && (ConnectionString == other.ConnectionString) && (TableName == other.TableName);
        }
    }

}
