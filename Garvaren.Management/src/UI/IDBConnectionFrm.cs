/*
 * A read-only contract that exposes a connection string and a table name, with no setters.
 */
namespace Garvaren.Management.UI
{
    public interface IDBConnectionFrm
    {
        string ConnectionString
        {
            get;
        }
        string TableName
        {
            get;
        }
    }
}
