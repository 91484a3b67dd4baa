/*
 * Gives preview access to one database table named by a connection record through a single shared
 * instance. That instance holds the connection builder, the table name, a map from column name to
 * database type name, and a per-column cache of values. SetConnection must run first: it clears
 * all state, checks the connection is live and loads the column names and types, which the
 * lookups, the indexer and the column queries read. A column's values are fetched in full on its
 * first lookup and kept until the next SetConnection or Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections;
using System.Data.Common;
using Garvaren.Interface;
using Brarimex.Messaging;
using Garvaren.Interface.Enums;
using Garvaren.Management.UI;
using Garvaren.Management.Properties;
using System.Windows.Forms;

namespace Garvaren.Management
{
    public class PreviewDBHelper : IPreviewDB
    {
        /// <summary>
        /// Keyed by column name and filled only by Lookup and LookupToString, so the indexer below
        /// throws KeyNotFoundException for a column not yet looked up.
        /// </summary>
        private Dictionary<string, GenericCollection> _cache;
        /// <summary>
        /// Result of the last live check; IsLive with refresh false returns it without contacting
        /// the database.
        /// </summary>
        private bool _live;
        /// <summary>
        /// Filled by SetConnection; the lookups, ContainsColumn, GetColumns and GetColumnType read
        /// the database type name of a column from here.
        /// </summary>
        private Dictionary<string, string> _columns;

        public IConnectionBuilder Builder { get; private set; }

        public string TableName { get; private set; }

        private static PreviewDBHelper _instance;
        public static PreviewDBHelper Current
        {
            get
            {
                // The shared instance is created on first access of Current.
                if (_instance == null)
                {
                    _instance = new PreviewDBHelper();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Only SetConnection and Reset lock on this object; the lookup methods do not.
        /// </summary>
        private object _syncRoot = new Object();
        private PreviewDBHelper()
        {
            _cache = new Dictionary<string, GenericCollection>();
            _columns = new Dictionary<string, string>();
        }

        public bool SetConnection(DBCon dbcon)
        {
            bool ret = false;
            lock (_syncRoot)
            {
                // State is cleared before the new builder is made, so a failed check leaves no
                // columns and a not-live flag behind.
                _live = false;
                _columns.Clear();
                _cache.Clear();
                Builder = ConnectionBuilderFactory.GetBuilder(dbcon.DBType, dbcon.ConnectionString);
                TableName = dbcon.TableName;

                if (IsLive(true, true))
                {
                    try
                    {
                        var columns = Builder.GetColumns(TableName);
                        if (columns != null)
                        {
                            foreach (var i in columns)
                            {
                                _columns.Add(i.COLUMN_NAME, i.DATA_TYPE);
                            }
                            // True whenever the builder returns a column list, even an empty one.
                            ret = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception gives false, including a duplicate column name rejected by
                        // Add; columns added before the failure stay in _columns.
                        ret = false;
                    }
                }
            }
            return ret ;
        }

        public void Reset()
        {
            lock (_syncRoot)
            {
                _live = false;
                _columns.Clear();
                _cache.Clear();
                // Builder must already be set by SetConnection, otherwise this dereferences null.
                Builder.Clear();
                TableName = "";
            }
        }

        public bool IsLive(bool refresh, bool silent)
        {
            if (refresh)
            {
                // Both a connection string and a table name are needed before the builder is
                // asked.
                if (!string.IsNullOrEmpty(Builder.ConnectionString) && !string.IsNullOrEmpty(TableName))
                {
                    _live = Builder.IsLive(silent);
                }
                else
                {
                    _live = false;
                }
            }

            return _live;
        }

        /// <summary>
        /// Splits on either slash; "srv\inst" gives "srv", while "srv" with no slash comes back
        /// unchanged.
        /// </summary>
        public static string GetServerName(string str)
        {
            string[] splittedElements = str.Split(new char[] { '/', '\\' });
            if (splittedElements.Length < 2)
            {
                return str;
            }

            return splittedElements[0];
        }

        /// <summary>
        /// "srv/inst" gives "inst", "a/b/c" gives "b", and a string with no slash gives "".
        /// </summary>
        public static string GetInstanceName(string str)
        {
            string[] splittedElements = str.Split(new char[] { '/', '\\' });
            if (splittedElements.Length < 2)
            {
                return "";
            }

            return splittedElements[1];
        }

        /// <summary>
        /// A cache hit returns the stored value as is; a miss fetches the whole column, caches it
        /// as a typed collection and returns the row from the fetched list. A null list caches
        /// nothing, so the next call fetches again.
        /// </summary>
        public object Lookup(string columnName, int rowIndex)
        {
            if (_cache.ContainsKey(columnName))
            {
                return _cache[columnName][rowIndex];
            }

            IList list = Builder.GetColumnValues(TableName, columnName, _columns[columnName]);

            if (list == null)
            {
                return null;
            }

            Type type = Builder.ConvertFromDatabaseType(_columns[columnName]);
            _cache[columnName] = new GenericCollection(type);
            _cache[columnName].SetCollection(list);

            return list[rowIndex];
        }

        public string LookupToString(string columnName, int rowIndex)
        {
            if (_cache.ContainsKey(columnName))
            {
                // This cached branch tests only for null, unlike the fresh-fetch branch below,
                // which also maps DBNull to "".
                if (_cache[columnName][rowIndex] == null)
                {
                    return "";
                }
                return _cache[columnName][rowIndex].ToString();
            }


            IList list = Builder.GetColumnValues(TableName, columnName, _columns[columnName]);

            if (list == null)
            {
                return "";
            }

            Type type = Builder.ConvertFromDatabaseType(_columns[columnName]);
            _cache[columnName] = new GenericCollection(type);			
            _cache[columnName].SetCollection(list);

			if (list[rowIndex] == null || (list[rowIndex]).Equals(DBNull.Value))
			{
				return "";
			}
			return (list[rowIndex]).ToString();
        }

        public IList this[string columnName]
        {
            get { return _cache[columnName].Collection; }
        }

        /// <summary>
        /// Returns the row count, or 0 after a DbException; other exceptions propagate to the
        /// caller.
        /// </summary>
        public int GetMaxRecordCount()
        {
            try
            {
                using (IDbConnection con = Builder.GetConnection())
                {
                    con.Open();
                    DbCommand command = Builder.GetCommand();
                    command.Connection = (DbConnection)con;
                    // Closing brackets in the table name are doubled, so "a]b" becomes "[a]]b]".
                    command.CommandText = string.Format("SELECT COUNT(*) FROM [{0}]", (TableName ?? "").Replace("]", "]]"));
                    command.CommandType = CommandType.Text;
                    // The unboxing cast needs the provider to return an Int32 for COUNT(*); any
                    // other boxed type throws InvalidCastException, which is not caught here.
                    int maxRecordCount = (int)command.ExecuteScalar();
                    con.Close();
                    return maxRecordCount;
                }
            }
            catch (DbException e)
            {
                EventManager.FireEvent(Guid.Empty, new LogMessageToGUIEvent(GUILogType.LOG_LEVEL_ERROR, "Database", e.Message));

                // Answering Yes deletes the current database connection through the manager;
                // either way 0 is returned.
                if (GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_DB_REMOVE_CONNECTION, Resources.IDS_DB_ERROR, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    GarvarenManager.Current.DeleteDatabaseConnection();
                }

                return 0;
            }
        }

        /// <summary>
        /// Checks if there is a column for the given variable.
        /// The column´s name has to be the same as the variables name,
        /// and it also must contain data of the same.
        /// </summary>
        public bool ContainsColumn(IVariable var)
        {
            if (!_columns.ContainsKey(var.Name))
            {
                return false;
            }

            Type t = Builder.ConvertFromDatabaseType(_columns[var.Name]);

            // Decimal columns pass for both Integer and Alphanumeric variables, and any variable
            // type not listed fails.
            switch (var.Type)
            {
                case VariableType.Integer:
                    if ((t != typeof(int)) &&
                        (t != typeof(short)) &&
                        (t != typeof(long)) &&
                        (t != typeof(decimal)))
                    {
                        return false;
                    }
                    break;
                case VariableType.Real:
                    if ((t != typeof(double)) &&
                        (t != typeof(float)))
                    {
                        return false;
                    }
                    break;
                case VariableType.Alphanumeric:
                    if ((t != typeof(string)) &&
                        (t != typeof(decimal)))
                    {
                        return false;
                    }
                    break;
                default:
                    return false;
            }

            return true;
        }

        public List<string> Columns
        {
            get
            {
                // Returns a new list, so callers changing it do not affect the loaded columns.
                return _columns.Keys.ToList();
            }
        }

        public List<string> GetColumns(Type type)
        {
            // Compares each converted type exactly, so asking for typeof(int) leaves out short and
            // long columns.
            return (from kvp in _columns
                    where Builder.ConvertFromDatabaseType(kvp.Value) == type
                    select kvp.Key).ToList();
        }

        public Type GetColumnType(string columnName)
        {
            // Throws KeyNotFoundException for a column not loaded by SetConnection.
            return Builder.ConvertFromDatabaseType(_columns[columnName]);
        }
    }

    /// <summary>
    /// An exception type that carries a message and optionally an inner exception through the three
    /// standard constructors.
    /// </summary>
    public class DatabaseErrorException : Exception
    {
        public DatabaseErrorException()
            : base()
        {
        }

        public DatabaseErrorException(string message)
            : base(message)
        {
        }
        public DatabaseErrorException(string message, Exception inner)
            : base(message, inner)
        {
        }

    }
}
