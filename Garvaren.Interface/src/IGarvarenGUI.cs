/*
 * Contract extending IOemSettings, so implementers also supply its product, folder and
 * splash-image properties. GetJobInfo returns four values through ref parameters, and
 * GetJobDatabaseInfo returns a string while also setting UsesDatabase through ref.
 */
using Brarimex.Utilities;

namespace Garvaren.Interface
{
    public interface IGarvarenGUI : IOemSettings
    {
        string GetCurrentJobName();
        void GetJobInfo(string jobPath, ref int verticalResolution, ref int horizontalResolution, ref double jobWidth, ref int printDensity);
        string GetJobDatabaseInfo(string jobPath, ref bool UsesDatabase);
        void SaveAlphaCodesBinFile(string alphaCodesFile);
        string GetResourceName();
        ISerializer GetJobPropertiesToExport();
        bool CreateDatabaseForExport(string databaseFile, string schemaFile, string destDatabasePath, int startRecordNumber, int endRecordNumber);
        bool IsEmbeddedMode();
    }
}
