/*
 * Keeps the list of users in memory and loads or saves it as a file whose root is tips.ui.users.
 * Find and Exists compare names exactly and take the first match. AddUser does not check for
 * duplicates, so a repeated name is hidden behind the earlier entry. Save writes each user through
 * UserConfig.Save inside a users section, which is the same shape Load reads back as its
 * collection.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using LorneZo.Configuration;
using Brarimex.Utilities;
using System.IO;
using System.Xml;
using System.Collections;

namespace LorneZo.Configuration
{
    public class UserManager
    {
        List<UserConfig> m_users;

        public List<UserConfig> Users { get { return m_users; } }

        public UserManager()
        {
            m_users = new List<UserConfig>();
        }

        public void AddUser(string username, string password, PermissionLevel permissionLevel)
        {
            UserConfig user = new UserConfig(username, password, permissionLevel);
            m_users.Add(user);
        }

        public bool RemoveUser(string username)
        {
            // If no user matches, Find returns null and Remove reports false, unless the list
            // holds a null entry.
            UserConfig user = Find(username);
            return m_users.Remove(user);
        }

        public void UpdateUser(string oldUsername, string newUsename, string password, PermissionLevel level)
        {
            // The old name must exist: otherwise Find returns null and the assignments below throw
            // NullReferenceException. Only the first user with that name is changed.
            UserConfig user = Find(oldUsername);
            user.UserName = newUsename;
            user.Password = password;
            user.PermissionLevel = level;
        }

        public UserConfig Find(string username)
        {
            UserConfig config = null;
            foreach (UserConfig user in m_users)
            {
                // An ordinal, case-sensitive comparison, so "Admin" and "admin" are different
                // users.
                if (user.UserName == username)
                {
                    config = user;
                    break;
                }
            }
            return config;
        }
        
        public bool Exists(string username)
        {
            bool exists = false;
            foreach (UserConfig user in m_users)
            {
                if (user.UserName == username)
                {
                    exists = true;
                    break;
                }
            }
            return exists;
        }

        public void Load(string usersFilePath)
        {
            try
            {
                // The read happens before the clear, so a file that fails to parse leaves the
                // current users in place.
                Serializer serializer = new Serializer(usersFilePath, "tips.ui.users", false);
                ArrayList users = serializer.ReadCollection("users", "user", typeof(UserConfig));
                m_users.Clear();
                foreach (UserConfig config in users)
                {
                    m_users.Add(config);
                }
            }
            catch (System.Xml.XmlException e)
            {
                // Only XML errors are caught here and passed to TryToSaveInvalidFile; any other
                // exception reaches the caller.
                Miscellaneous.TryToSaveInvalidFile(usersFilePath, e, "Users");
            }
        }

        public void Save(string usersFilePath)
        {
            try
            {
                string folder = Path.GetDirectoryName(usersFilePath);
                // The folder is created first so the serializer can write a file into a directory
                // that does not exist yet.
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                Serializer serializer = new Serializer(usersFilePath, "tips.ui.users", true);
                serializer.BeginSection("users");
                foreach (UserConfig config in m_users)
                {
                    config.Save(serializer);
                }
                serializer.EndSection();
                serializer.Save();
            }
            catch (Exception e)
            {
                // Failures are shown to the user and swallowed, so the caller cannot tell that the
                // save failed.
                FenleZo.UI.CE.CustomMessageBox.Show(string.Format(Properties.Resources.UsersSaveError, e.Message));
            }
        }
    }
}
