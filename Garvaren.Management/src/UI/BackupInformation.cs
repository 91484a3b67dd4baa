/*
 * Holds one backup's file name, name, identifier and date as public fields; the constructor parses
 * the identifier text into a Guid, which throws on malformed text.
 */
using System;

namespace Garvaren.Management.UI
{
    public class BackupInformation
    {
        public string m_fileName;
        public string m_ceName;
        public Guid m_ceIndentifier;
        public DateTime m_backupDate;

        public BackupInformation(string fileName, string ceName, string indentifierString, DateTime backupDate)
        {
            m_fileName = fileName;
            m_ceName = ceName;
            m_ceIndentifier = new Guid(indentifierString);
            m_backupDate = backupDate;
        }
    }
}
