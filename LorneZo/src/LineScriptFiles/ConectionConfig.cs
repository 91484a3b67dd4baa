using System;
using Brarimex.Utilities;
using System.Data;
using System.IO;

namespace LorneZo.LineScriptFiles
{
    // Base class for all ConnectionConfig classes.
    public abstract class ConnectionConfigBase
    {
        /// <summary>
        /// This is the same string used by Connection.CreateConnection function.
        /// </summary>
        public string ProviderName { get; protected set; }
        /// <summary>
        /// Default initialization
        /// </summary>
        protected ConnectionConfigBase() { }
    }

    public class SqlConnectionConfig : ConnectionConfigBase, IConnectionConfig, ISerializer
    {
        public string Server { get; set; }
        public string Database { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        #region ISerializer Members

        public void Save(Serializer serializer)
        {
            throw new NotImplementedException("No writer yet.");
        }

        public void Load(Serializer serializer)
        {
            ProviderName = "System.Data.SqlClient";
            bool autoClose = false;
            // The "sqlConnection" section is optional. Without it, the keys are read at the
            // serializer's current level.
            if (serializer.IsSectionExists("sqlConnection"))
            {
                autoClose = true;
            }

            if (autoClose)
            {
                serializer.BeginSection("sqlConnection");
            }

            // Each missing key yields an empty string, never null.
            Server = serializer.Read("server", "");
            Database = serializer.Read("database", "");
            UserName = serializer.Read("username", "");
            Password = serializer.Read("password", "");

            if (autoClose)
            {
                serializer.EndSection();
            }
        }
        #endregion

        #region IConnectionConfig Members
        /// <summary>
        /// Instance property return the connection string.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // The values are inserted as given. Trusted_Connection=False makes SQL Server
                // authenticate with the user ID and password rather than the Windows account.
                return string.Format("Server={0};Database={1};User ID={2};Password={3};Trusted_Connection=False;",
                                     Server, Database, UserName, Password);
            }
        }

        public override string ToString()
        {
            return string.Format("Server= {0}, Database= {1}", Server, Database);
        }

        /// <summary>
        /// Returns a new command object of this class type. <see cref="SqlCommand"/>
        /// </summary>
        /// <returns>The <see cref="SqlCommand"/> class type command object.</returns>
        public IDbCommand GetCommand()
        {
            return new System.Data.SqlClient.SqlCommand();
        }

        /// <summary>
        /// Returns a new data adapter object. <see cref="SqlDataAdapter"/>
        /// </summary>
        /// <returns>A new instance of <see cref="SqlDataAdapter"/> object.</returns>
        public IDbDataAdapter GetAdapter()
        {
            return new System.Data.SqlClient.SqlDataAdapter();
        }
        #endregion

    }

    /// <summary>
    /// Factory class for retrieving the correct instance of IConnectinConfig object.
    /// <see cref="IConnectionConfig"/>
    /// </summary>
    public class ConnectionConfigFactory
    {
        /// <summary>
        /// Static method retrieves the instance of IConnectionConfig object by using the serializer object's 
        /// type.
        /// </summary>
        /// <param name="serializer">The serializer object containing the object to be de-serialized from</param>
        /// <returns></returns>
        public static IConnectionConfig GetConfig(Serializer serializer)
        {
            IConnectionConfig config = null;

            // The sections are tested in a fixed order: sql, then access, then excel. Only the
            // first one found is used.
            if (serializer.IsSectionExists("sqlConnection"))
            {
                config = new SqlConnectionConfig();
            }
            else if (serializer.IsSectionExists("accessConnection"))
            {
                // The type is created by name, so the factory yields null when the type cannot be
                // resolved.
                config = CreateIfExists("LorneZo.LineScriptFiles.AccessConnectionConfig");
            }
            else if (serializer.IsSectionExists("excelConnection"))
            {
                config = CreateIfExists("LorneZo.LineScriptFiles.ExcelConnectionConfig");
            }

            // Null means no known section exists or the type could not be created. Load is only
            // called on a real instance.
            if (config == null)
            {
                return config;
            }
            config.Load(serializer);
            return config;
        }

        private static IConnectionConfig CreateIfExists(string typeName)
        {
            // A type name without an assembly is looked up only in the calling assembly and
            // mscorlib.
            Type type = Type.GetType(typeName);
            if (type != null)
            {
                return Activator.CreateInstance(type) as IConnectionConfig;
            }
            return null;
        }

        public static bool Support(string typeName)
        {
            return Type.GetType(typeName) != null;
        }
    }

    public class AccessConnectionConfig : ConnectionConfigBase, IConnectionConfig, ISerializer
    {
        public string Database { get; set; }
        public string Password { get; set; }

        #region ISerializer Members

        /// <summary>
        /// Currently the app does not have a use case for saving. This method is a stub.
        /// </summary>
        /// <param name="serializer"></param>
        public void Save(Serializer serializer)
        {
            throw new NotImplementedException("No writer yet.");
        }

        /// <summary>
        /// Load parameters into this class. Empathic on the value ProviderName to be "System.Data.OleDb"
        /// which will be used to construct a connection object useing Connection.CreateConnection function <see cref="Connection"/>
        /// </summary>
        /// <param name="serializer"></param>
        public virtual void Load(Serializer serializer)
        {
            ProviderName = "System.Data.OleDb";
            bool autoClose = false;
            if (serializer.IsSectionExists("accessConnection"))
            {
                autoClose = true;
            }

            if (autoClose)
            {
                serializer.BeginSection("accessConnection");
            }

            Database = serializer.Read("database", "");
            Password = serializer.Read("password", "");

            if (autoClose)
            {
                serializer.EndSection();
            }
        }
        #endregion

        #region IConnectionConfig Members

        /// <summary>
        /// Instance method returns the connection string to be used to open the database.
        /// </summary>
        public virtual string ConnectionString
        {
            get
            {
                // The database path and password are inserted as given. The ACE 12.0 provider must
                // be installed for the connection to open.
                return string.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Jet OLEDB:Database Password={1}",
                                     Database, Password);
            }
        }

        public override string ToString()
        {
            return string.Format("Database= {0}", Database);
        }

        /// <summary>
        /// Creates a new instance of command of type <see cref="OleDbCommand"/>
        /// </summary>
        /// <returns>A new instance of <see cref="OleDbCommand"/> object.</returns>
        public IDbCommand GetCommand()
        {
            return new System.Data.OleDb.OleDbCommand();
        }

        /// <summary>
        /// Creates a new instance of the adapter of type <see cref="OleDbDataAdapter"/>
        /// </summary>
        /// <returns>A new instance of <see cref="OleDbDataAdapter"/> object.</returns>
        public IDbDataAdapter GetAdapter()
        {
            return new System.Data.OleDb.OleDbDataAdapter();
        }

        /// <summary>
        /// Given a database's bit stream extract the image out of the OLE object.
        /// </summary>
        /// <param name="dbbytes">bytes to the binary array representing the OLE object containing the bitmap</param>
        /// <returns>bytes to the entire bitmap. This can be returned directly to stream's and buffers</returns>
        static public byte[] GetImageFromOleObject(byte[] dbbytes)
        {
            // A null input yields an empty array instead of an exception.
            if (dbbytes == null)
            {
                return new byte[0];
            }

            // Search the start of the data for an image signature ("BM" for bitmaps, "ÿØÿ" for jpegs,
            // or the png, gif and tiff signatures) and return everything from that position on.
            string text = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(dbbytes);
            // Only the first 300 characters are searched. A signature that starts later is not
            // found, and the method throws.
            string ss = text.Substring(0, Math.Min(300, text.Length));
            int headerSize = -1;
            // The checks run in a fixed order, so the first matching signature kind wins even if
            // another kind appears earlier in the data.
            if (ss.IndexOf("BM") != -1)
            {
                headerSize = ss.IndexOf("BM");
            }
            else if (ss.IndexOf("ÿØÿ") != -1)
            {
                headerSize = ss.IndexOf("ÿØÿ");
            }
            else if (ss.IndexOf("\x89" + "PNG" + "\r" + "\n" + "\x1a" + "\n") != -1)
            {
                headerSize = ss.IndexOf("\x89" + "PNG" + "\r" + "\n" + "\x1a" + "\n");
            }
            else if (ss.IndexOf("GIF8") != -1)
            {
                headerSize = ss.IndexOf("GIF8");
            }
            else if (ss.IndexOf("II*\0") != -1)
            {
                headerSize = ss.IndexOf("II*\0");
            }
            else
            {
                throw new Exception("Unable to determine header size for the OLE Object");
            }

            if (headerSize == -1)
            {
                throw new Exception("Unable to determine header size for the OLE Object");
            }

            byte[] returnBytes;
            using(var ms = new MemoryStream())
            {
                // Everything from the found position to the end is copied. For example, 100 input
                // bytes with the signature at 20 give 80 output bytes.
                ms.Write(dbbytes, headerSize, dbbytes.Length - headerSize);
                returnBytes = ms.ToArray();
                ms.Close();
            } 
                
            return returnBytes;
            
        }
        #endregion
    }

    public class ExcelConnectionConfig : AccessConnectionConfig
    {
        #region ISerializer Members

        /// <summary>
        /// Maps the serializer's field values into member variables.
        /// </summary>
        /// <param name="serializer">The serializer object tied to a stream </param>
        public override void Load(Serializer serializer)
        {
            // Excel reuses the OleDb provider. Password is never read here, and this class's
            // connection string does not use it.
            ProviderName = "System.Data.OleDb";

            bool autoClose = false;
            if (serializer.IsSectionExists("excelConnection"))
            {
                autoClose = true;
            }

            if (autoClose)
            {
                serializer.BeginSection("excelConnection");
            }

            Database = serializer.Read("database", "");

            if (autoClose)
            {
                serializer.EndSection();
            }
        }
        #endregion

        #region IConnectionConfig Members
        
        /// <summary>
        /// Returns the connection string to be used to open the Excel file.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                // HDR=Yes treats the first row as column names. IMEX=1 makes the Jet provider read
                // mixed-type columns as text.
                return string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=\"Excel 8.0;HDR=Yes;IMEX=1\""
                                     ,Database);
            }
        }
        #endregion

    }


}
