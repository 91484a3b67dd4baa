/*
 * Read-only contract over column-and-row data: values by column name and row index, a whole column
 * as IList through the indexer, and the IConnectionBuilder behind it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Garvaren.Interface
{
    public interface IPreviewDB
    {
        string LookupToString(string columnName, int rowIndex);
        object Lookup(string columnName, int rowIndex);
        IList this[string columnName] { get; }
        int GetMaxRecordCount();
        bool IsLive(bool refresh, bool silent);
        bool ContainsColumn(IVariable var);
        IConnectionBuilder Builder { get; }
    }
}
