/*
 * Declares the manager contract and the PreviewDBConnectDelegate that types its event. Initialize
 * receives an IGarvarenGUI and an int oem, and other members are named for jobs, variable lookup
 * by Guid or by name, compiling text that holds variables, embedded databases, license data and a
 * preview database exposed through IPreviewDB. Variables come back as IVariable, and line
 * configurations as ISerializer from Brarimex.Utilities.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Brarimex.Utilities;
using Garvaren.Interface.Enums;
using System.Drawing;


namespace Garvaren.Interface
{
    /// <summary>
    /// Handler signature for PreviewDBConnectEvent: a success flag plus a string.
    /// </summary>
    public delegate void PreviewDBConnectDelegate(bool success, string s);
    public interface IGarvarenManager
    {
        Form GetSetupForm();
        void Initialize(IGarvarenGUI garvarenGUI, int oem);
        bool CreateView(int parent);
        ISerializer GetSelectedLineConfig();
        string OpenJob();
        ISerializer GetSelectedGarvarenCEUI();
        string SaveJobAs(bool jobSave);
        string ObjectTemplateSearch();
        bool VariableManagement(string jobPath, bool disableGlobalVar);
        void ManageCustomShapes();
        /// <summary>
        /// variableConflictsResolved is passed by ref, so the caller's value goes in and may be
        /// overwritten.
        /// </summary>
        void LoadJobVariables(string jobFolder, ref bool variableConflictsResolved);
        void ClearJobVariables();
        void SaveVariables(string jobFolder);
        List<IVariable> GetVariables(VariableType type);
        IVariable GetVariable(Guid variableId);
        IVariable GetVariable(string variableName);
        string GetIconSelection();
        List<IVariable> GetVariableList(string data);
        /// <summary>
        /// Returns bool and hands the compiled text back through ref compiledData; options is a
        /// ushort, the underlying type of FieldOptions, so for example
        /// (ushort)(removeLeadingWhitespace | removeBlankLines) passes 17.
        /// </summary>
        bool CompileVariables(string data, Int32 pageNumber, ref string compiledData, bool previewMode, ushort options);
        void PrepareForCompile();
        string ReplaceGuidWithName(string data);
        string ReplaceNameWithGuid(string data);
        IVariable SelectVariable(string jobFolder, bool disableGlobalVar);
        IVariable SelectSubString(string jobFolder);
        string SelectFieldName(Point pt, string display, string tag);
        int GetVariableStaticLineNumber(string variableGuid);
        bool SaveEmbeddedDefinitionFile(string definitionFilename, string dataFilename, string schemaFilename, string description, int recordCount);
        string SelectEmbeddedDatabase();
        void ManageEmbeddedDatabases();
        bool VerifyEmbeddedDatabase(string databaseName);
        /// <summary>
        /// description is passed by ref, so the caller's string goes in and may be replaced.
        /// </summary>
        bool DisplayDatabaseDescriptionDialog(ref string description);
        void ImportLicenseData();
        void ExportLicenseData();
        bool IsXPEmbedded();
        bool SetDatabaseConnection(DB_Type dbType);
        bool PreviewDBExists(bool force);
        /// <summary>
        /// Returns void, so it hands back no result itself.
        /// </summary>
        void PreviewDBExistsAsync();
        int GetPreviewDBRecordCount();
        IPreviewDB GetPreviewDB { get; }
        bool PreviewDBConnectionExists { get; }
        void DeleteDatabaseConnection();
        int ShowFindRecordForm();
        event PreviewDBConnectDelegate PreviewDBConnectEvent;

        string GetJobsPath();
        string SelectVoiceCode(string size, string gtin, string lotcode, string date, string jobFolder);
    }

}
