/*
 * Holds one user's name, password and permission level and writes them as a "user" section through
 * the Serializer.
 */
using Brarimex.Utilities;

namespace LorneZo.Configuration
{
    public class UserConfig : ISerializer
    {
        string m_userName;
        string m_password;
        PermissionLevel m_permissionLevel;

        public string UserName { get { return m_userName; } set { m_userName = value; } }
        public string Password { get { return m_password; } set { m_password = value; } }
        public PermissionLevel PermissionLevel { get { return m_permissionLevel; } set { m_permissionLevel = value; } }

        /// <summary>
        /// An empty user with Operator rights, the same values Load falls back to for missing keys.
        /// </summary>
        public UserConfig()
        {
            m_userName = "";
            m_password = "";
            m_permissionLevel = PermissionLevel.Operator;
        }
        public UserConfig(string username, string password, PermissionLevel permissionLevel)
        {
            m_userName = username;
            m_password = password;
            m_permissionLevel = permissionLevel;
        }

        public void Save(Serializer serializer)
        {
            // Save opens its own user section, but Load reads the keys directly, so Load must be
            // called with the serializer already positioned inside a user element.
            serializer.BeginSection("user");
            serializer.Write("userName", m_userName);
            serializer.Write("password", m_password);
            serializer.Write("permissionLevel", m_permissionLevel.ToString());
            serializer.EndSection();
        }

        public void Load(Serializer serializer)
        {
            m_userName = serializer.Read("userName", "");
            m_password = serializer.Read("password", "");
            // The permission level round-trips by its enum name, with Operator as the fallback.
            m_permissionLevel = (PermissionLevel)serializer.Read("permissionLevel", PermissionLevel.Operator, typeof(PermissionLevel));
        }
    }
}
