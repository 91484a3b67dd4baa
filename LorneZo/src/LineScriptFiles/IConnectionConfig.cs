using System.Data;
using Brarimex.Utilities;

namespace LorneZo.LineScriptFiles
{
    /// <summary>
    /// A database connection named in a line script: its connection string and the command and
    /// adapter types of its provider.
    /// </summary>
    public interface IConnectionConfig : ISerializer
    {
        string ConnectionString { get; }
        IDbCommand GetCommand();
        IDbDataAdapter GetAdapter();
    }
}
