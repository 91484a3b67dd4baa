//------------------------------------------------------------------------------
// Strongly typed access to Properties/Resources.resx, in the form the resource designer
// generates: one property per string.
//------------------------------------------------------------------------------

namespace Garvaren.Management.Properties {
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Garvaren.Management.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string AdditionalInformation {
            get {
                return ResourceManager.GetString("AdditionalInformation", resourceCulture);
            }
        }

        internal static string Alphanumeric {
            get {
                return ResourceManager.GetString("Alphanumeric", resourceCulture);
            }
        }

        internal static string AreYouSure {
            get {
                return ResourceManager.GetString("AreYouSure", resourceCulture);
            }
        }

        internal static string Bitmap {
            get {
                return ResourceManager.GetString("Bitmap", resourceCulture);
            }
        }

        internal static string ConfirmCustomShapeDelete {
            get {
                return ResourceManager.GetString("ConfirmCustomShapeDelete", resourceCulture);
            }
        }

        internal static string CorruptedFriendlyNamesXML {
            get {
                return ResourceManager.GetString("CorruptedFriendlyNamesXML", resourceCulture);
            }
        }

        internal static string DatabaseDoesNotExists {
            get {
                return ResourceManager.GetString("DatabaseDoesNotExists", resourceCulture);
            }
        }

        internal static string DatabaseNoRecordsAvailable {
            get {
                return ResourceManager.GetString("DatabaseNoRecordsAvailable", resourceCulture);
            }
        }

        internal static string DatabaseNotSelected {
            get {
                return ResourceManager.GetString("DatabaseNotSelected", resourceCulture);
            }
        }

        internal static string DownloadingConfiguration {
            get {
                return ResourceManager.GetString("DownloadingConfiguration", resourceCulture);
            }
        }

        internal static string DynamicNames {
            get {
                return ResourceManager.GetString("DynamicNames", resourceCulture);
            }
        }

        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }

        internal static string ExceptionWhileUpdating {
            get {
                return ResourceManager.GetString("ExceptionWhileUpdating", resourceCulture);
            }
        }

        internal static string FailedToConnectToDirector {
            get {
                return ResourceManager.GetString("FailedToConnectToDirector", resourceCulture);
            }
        }

        internal static string Hex {
            get {
                return ResourceManager.GetString("Hex", resourceCulture);
            }
        }

        internal static string IDS_BACKING_UP {
            get {
                return ResourceManager.GetString("IDS_BACKING_UP", resourceCulture);
            }
        }

        internal static string IDS_CE_NOT_CONNECTED {
            get {
                return ResourceManager.GetString("IDS_CE_NOT_CONNECTED", resourceCulture);
            }
        }

        internal static string IDS_CE_NOT_CONNECTED_DRIVE_ONLY {
            get {
                return ResourceManager.GetString("IDS_CE_NOT_CONNECTED_DRIVE_ONLY", resourceCulture);
            }
        }

        internal static string IDS_CE_NOT_CONNECTED_NO_DRIVES {
            get {
                return ResourceManager.GetString("IDS_CE_NOT_CONNECTED_NO_DRIVES", resourceCulture);
            }
        }

        internal static string IDS_CE_PRODUCT_NAME {
            get {
                return ResourceManager.GetString("IDS_CE_PRODUCT_NAME", resourceCulture);
            }
        }

        internal static string IDS_CE_PRODUCT_NAME_HP {
            get {
                return ResourceManager.GetString("IDS_CE_PRODUCT_NAME_HP", resourceCulture);
            }
        }

        internal static string IDS_CONNECTING_TO_DATABASE {
            get {
                return ResourceManager.GetString("IDS_CONNECTING_TO_DATABASE", resourceCulture);
            }
        }

        internal static string IDS_CUSTOM_SHAPE_FILE_FILTER {
            get {
                return ResourceManager.GetString("IDS_CUSTOM_SHAPE_FILE_FILTER", resourceCulture);
            }
        }

        internal static string IDS_CUSTOM_SHAPE_FILE_TITLE {
            get {
                return ResourceManager.GetString("IDS_CUSTOM_SHAPE_FILE_TITLE", resourceCulture);
            }
        }

        internal static string IDS_DATABASE_ERROR {
            get {
                return ResourceManager.GetString("IDS_DATABASE_ERROR", resourceCulture);
            }
        }

        internal static string IDS_DATABASE_EXPORT_ERROR {
            get {
                return ResourceManager.GetString("IDS_DATABASE_EXPORT_ERROR", resourceCulture);
            }
        }

        internal static string IDS_DB_CONNECTION_DELETED {
            get {
                return ResourceManager.GetString("IDS_DB_CONNECTION_DELETED", resourceCulture);
            }
        }

        internal static string IDS_DB_ERROR {
            get {
                return ResourceManager.GetString("IDS_DB_ERROR", resourceCulture);
            }
        }

        internal static string IDS_DB_REMOVE_CONNECTION {
            get {
                return ResourceManager.GetString("IDS_DB_REMOVE_CONNECTION", resourceCulture);
            }
        }

        internal static string IDS_DELETE_CONFIRMATION {
            get {
                return ResourceManager.GetString("IDS_DELETE_CONFIRMATION", resourceCulture);
            }
        }

        internal static string IDS_DELETE_JOB_CONFIRMATION {
            get {
                return ResourceManager.GetString("IDS_DELETE_JOB_CONFIRMATION", resourceCulture);
            }
        }

        internal static string IDS_DELETING_JOB {
            get {
                return ResourceManager.GetString("IDS_DELETING_JOB", resourceCulture);
            }
        }

        internal static string IDS_DISCOVERING_UI {
            get {
                return ResourceManager.GetString("IDS_DISCOVERING_UI", resourceCulture);
            }
        }

        internal static string IDS_DOWNLOADING_CONFIGURATION {
            get {
                return ResourceManager.GetString("IDS_DOWNLOADING_CONFIGURATION", resourceCulture);
            }
        }

        internal static string IDS_ERROR_BACKUP {
            get {
                return ResourceManager.GetString("IDS_ERROR_BACKUP", resourceCulture);
            }
        }

        internal static string IDS_ERROR_DB_ARCHIVE {
            get {
                return ResourceManager.GetString("IDS_ERROR_DB_ARCHIVE", resourceCulture);
            }
        }

        internal static string IDS_ERROR_DB_DELETE {
            get {
                return ResourceManager.GetString("IDS_ERROR_DB_DELETE", resourceCulture);
            }
        }

        internal static string IDS_ERROR_IMPORT {
            get {
                return ResourceManager.GetString("IDS_ERROR_IMPORT", resourceCulture);
            }
        }

        internal static string IDS_ERROR_RESTORE {
            get {
                return ResourceManager.GetString("IDS_ERROR_RESTORE", resourceCulture);
            }
        }

        internal static string IDS_EXPORTING_JOBS {
            get {
                return ResourceManager.GetString("IDS_EXPORTING_JOBS", resourceCulture);
            }
        }

        internal static string IDS_EXPORTING_JOBS_TO {
            get {
                return ResourceManager.GetString("IDS_EXPORTING_JOBS_TO", resourceCulture);
            }
        }

        internal static string IDS_EXPORT_JOB_ERROR {
            get {
                return ResourceManager.GetString("IDS_EXPORT_JOB_ERROR", resourceCulture);
            }
        }

        internal static string IDS_FATAL_EXPORT {
            get {
                return ResourceManager.GetString("IDS_FATAL_EXPORT", resourceCulture);
            }
        }

        internal static string IDS_FILE_OPEN_ERROR {
            get {
                return ResourceManager.GetString("IDS_FILE_OPEN_ERROR", resourceCulture);
            }
        }

        internal static string IDS_FILE_OVERWRITE_CONFIRMATION {
            get {
                return ResourceManager.GetString("IDS_FILE_OVERWRITE_CONFIRMATION", resourceCulture);
            }
        }

        internal static string IDS_FOUND_NEW_UI {
            get {
                return ResourceManager.GetString("IDS_FOUND_NEW_UI", resourceCulture);
            }
        }

        internal static string IDS_GARVAREN_CE_NOT_CONNECTED {
            get {
                return ResourceManager.GetString("IDS_GARVAREN_CE_NOT_CONNECTED", resourceCulture);
            }
        }

        internal static string IDS_GARVAREN_CE_UI_MUST_BE_RUNNING {
            get {
                return ResourceManager.GetString("IDS_GARVAREN_CE_UI_MUST_BE_RUNNING", resourceCulture);
            }
        }

        internal static string IDS_GARVAREN_CE_UI_MUST_BE_SHUTDOWN {
            get {
                return ResourceManager.GetString("IDS_GARVAREN_CE_UI_MUST_BE_SHUTDOWN", resourceCulture);
            }
        }

        internal static string IDS_GARVAREN_CE_UI_UNKNOWN_STATE {
            get {
                return ResourceManager.GetString("IDS_GARVAREN_CE_UI_UNKNOWN_STATE", resourceCulture);
            }
        }

        internal static string IDS_GARVAREN_USB_NOT_CONNECTED {
            get {
                return ResourceManager.GetString("IDS_GARVAREN_USB_NOT_CONNECTED", resourceCulture);
            }
        }

        internal static string IDS_ILLEGAL_CHARACTER_IN_NAME {
            get {
                return ResourceManager.GetString("IDS_ILLEGAL_CHARACTER_IN_NAME", resourceCulture);
            }
        }

        internal static string IDS_IMPORTING_JOBS_FROM {
            get {
                return ResourceManager.GetString("IDS_IMPORTING_JOBS_FROM", resourceCulture);
            }
        }

        internal static string IDS_IMPORT_CONFIRMATION {
            get {
                return ResourceManager.GetString("IDS_IMPORT_CONFIRMATION", resourceCulture);
            }
        }

        internal static string IDS_IMPORT_FROM {
            get {
                return ResourceManager.GetString("IDS_IMPORT_FROM", resourceCulture);
            }
        }

        internal static string IDS_IMPORT_JOB_ERROR {
            get {
                return ResourceManager.GetString("IDS_IMPORT_JOB_ERROR", resourceCulture);
            }
        }

        internal static string IDS_IMPORT_LOGS {
            get {
                return ResourceManager.GetString("IDS_IMPORT_LOGS", resourceCulture);
            }
        }

        internal static string IDS_IMPORT_LOGS_ERROR {
            get {
                return ResourceManager.GetString("IDS_IMPORT_LOGS_ERROR", resourceCulture);
            }
        }

        internal static string IDS_INVALID_CHARACTERS {
            get {
                return ResourceManager.GetString("IDS_INVALID_CHARACTERS", resourceCulture);
            }
        }

        internal static string IDS_IP_ADDRESS {
            get {
                return ResourceManager.GetString("IDS_IP_ADDRESS", resourceCulture);
            }
        }

        internal static string IDS_JOBS_TO_IMPORT {
            get {
                return ResourceManager.GetString("IDS_JOBS_TO_IMPORT", resourceCulture);
            }
        }

        internal static string IDS_LOCATE_CE_DIALOG {
            get {
                return ResourceManager.GetString("IDS_LOCATE_CE_DIALOG", resourceCulture);
            }
        }

        internal static string IDS_LOCATE_CE_MESSAGE {
            get {
                return ResourceManager.GetString("IDS_LOCATE_CE_MESSAGE", resourceCulture);
            }
        }

        internal static string IDS_MAXIMUM_AS_CHARACTER {
            get {
                return ResourceManager.GetString("IDS_MAXIMUM_AS_CHARACTER", resourceCulture);
            }
        }

        internal static string IDS_MAXIMUM_AS_VALUE {
            get {
                return ResourceManager.GetString("IDS_MAXIMUM_AS_VALUE", resourceCulture);
            }
        }

        internal static string IDS_MINIMUM_AS_CHARACTERS {
            get {
                return ResourceManager.GetString("IDS_MINIMUM_AS_CHARACTERS", resourceCulture);
            }
        }

        internal static string IDS_MINIMUM_AS_VALUE {
            get {
                return ResourceManager.GetString("IDS_MINIMUM_AS_VALUE", resourceCulture);
            }
        }

        internal static string IDS_MISSING_EXPORT_LOCATION {
            get {
                return ResourceManager.GetString("IDS_MISSING_EXPORT_LOCATION", resourceCulture);
            }
        }

        internal static string IDS_MISSING_IMPORT_LOCATION {
            get {
                return ResourceManager.GetString("IDS_MISSING_IMPORT_LOCATION", resourceCulture);
            }
        }

        internal static string IDS_MISSING_USB_CONFIGURATION {
            get {
                return ResourceManager.GetString("IDS_MISSING_USB_CONFIGURATION", resourceCulture);
            }
        }

        internal static string IDS_MISSING_USB_LOGS {
            get {
                return ResourceManager.GetString("IDS_MISSING_USB_LOGS", resourceCulture);
            }
        }

        internal static string IDS_NEED_JOB_NAME_ERROR {
            get {
                return ResourceManager.GetString("IDS_NEED_JOB_NAME_ERROR", resourceCulture);
            }
        }

        internal static string IDS_NEED_OBJECT_NAME_ERROR {
            get {
                return ResourceManager.GetString("IDS_NEED_OBJECT_NAME_ERROR", resourceCulture);
            }
        }

        internal static string IDS_OBJECT_EXISTS {
            get {
                return ResourceManager.GetString("IDS_OBJECT_EXISTS", resourceCulture);
            }
        }

        internal static string IDS_PATH_TOO_LONG_ERROR {
            get {
                return ResourceManager.GetString("IDS_PATH_TOO_LONG_ERROR", resourceCulture);
            }
        }

        internal static string IDS_PREPARING_BACKUP_FROM {
            get {
                return ResourceManager.GetString("IDS_PREPARING_BACKUP_FROM", resourceCulture);
            }
        }

        internal static string IDS_PRODUCT_NAME {
            get {
                return ResourceManager.GetString("IDS_PRODUCT_NAME", resourceCulture);
            }
        }

        internal static string IDS_PRODUCT_NAME_HP {
            get {
                return ResourceManager.GetString("IDS_PRODUCT_NAME_HP", resourceCulture);
            }
        }

        internal static string IDS_PROJECT_EXISTS {
            get {
                return ResourceManager.GetString("IDS_PROJECT_EXISTS", resourceCulture);
            }
        }

        internal static string IDS_RECORDS_UNAVAILABLE {
            get {
                return ResourceManager.GetString("IDS_RECORDS_UNAVAILABLE", resourceCulture);
            }
        }

        internal static string IDS_RESERVED_NAME {
            get {
                return ResourceManager.GetString("IDS_RESERVED_NAME", resourceCulture);
            }
        }

        internal static string IDS_RESTORE_OVERWRITE_CONFIRMATION {
            get {
                return ResourceManager.GetString("IDS_RESTORE_OVERWRITE_CONFIRMATION", resourceCulture);
            }
        }

        internal static string IDS_RESTORE_OVERWRITE_CONFIRMATION_DIALOG {
            get {
                return ResourceManager.GetString("IDS_RESTORE_OVERWRITE_CONFIRMATION_DIALOG", resourceCulture);
            }
        }

        internal static string IDS_RESTORING_BACKUP_TO {
            get {
                return ResourceManager.GetString("IDS_RESTORING_BACKUP_TO", resourceCulture);
            }
        }

        internal static string IDS_RETRIEVING_CONFIGURATION {
            get {
                return ResourceManager.GetString("IDS_RETRIEVING_CONFIGURATION", resourceCulture);
            }
        }

        internal static string IDS_RETRIEVING_JOBS {
            get {
                return ResourceManager.GetString("IDS_RETRIEVING_JOBS", resourceCulture);
            }
        }

        internal static string IDS_RETRIEVING_LICENSE {
            get {
                return ResourceManager.GetString("IDS_RETRIEVING_LICENSE", resourceCulture);
            }
        }

        internal static string IDS_SAVE_JOB {
            get {
                return ResourceManager.GetString("IDS_SAVE_JOB", resourceCulture);
            }
        }

        internal static string IDS_SAVE_OBJECT_TEMPLATE {
            get {
                return ResourceManager.GetString("IDS_SAVE_OBJECT_TEMPLATE", resourceCulture);
            }
        }

        internal static string IDS_SELECT_JOBS_TO_IMPORT {
            get {
                return ResourceManager.GetString("IDS_SELECT_JOBS_TO_IMPORT", resourceCulture);
            }
        }

        internal static string IDS_SELECT_UPDATE_FILE {
            get {
                return ResourceManager.GetString("IDS_SELECT_UPDATE_FILE", resourceCulture);
            }
        }

        internal static string IDS_STICKY_FIELD_ERROR {
            get {
                return ResourceManager.GetString("IDS_STICKY_FIELD_ERROR", resourceCulture);
            }
        }

        internal static string IDS_UNABLE_TO_CLEAN_DIRECTORY {
            get {
                return ResourceManager.GetString("IDS_UNABLE_TO_CLEAN_DIRECTORY", resourceCulture);
            }
        }

        internal static string IDS_UNABLE_TO_CLEAN_TEMP_DIRECTORY {
            get {
                return ResourceManager.GetString("IDS_UNABLE_TO_CLEAN_TEMP_DIRECTORY", resourceCulture);
            }
        }

        internal static string IDS_UPDATING_SOFTWARE {
            get {
                return ResourceManager.GetString("IDS_UPDATING_SOFTWARE", resourceCulture);
            }
        }

        internal static string IDS_USB_NOT_CONNECTED {
            get {
                return ResourceManager.GetString("IDS_USB_NOT_CONNECTED", resourceCulture);
            }
        }

        internal static string IDS_VARIABLES_DEFAULT_OUT_OR_RANGE {
            get {
                return ResourceManager.GetString("IDS_VARIABLES_DEFAULT_OUT_OR_RANGE", resourceCulture);
            }
        }

        internal static string IDS_VARIABLES_INVALID_RANGE {
            get {
                return ResourceManager.GetString("IDS_VARIABLES_INVALID_RANGE", resourceCulture);
            }
        }

        internal static string IDS_VARIABLES_NAME_IS_ALREADY_USED {
            get {
                return ResourceManager.GetString("IDS_VARIABLES_NAME_IS_ALREADY_USED", resourceCulture);
            }
        }

        internal static string IDS_VERIFY_ARCHIVE {
            get {
                return ResourceManager.GetString("IDS_VERIFY_ARCHIVE", resourceCulture);
            }
        }

        internal static string IDS_VERIFY_DELETE {
            get {
                return ResourceManager.GetString("IDS_VERIFY_DELETE", resourceCulture);
            }
        }

        internal static string ImportConfigurationException {
            get {
                return ResourceManager.GetString("ImportConfigurationException", resourceCulture);
            }
        }

        internal static string ImportConfigurationTitle {
            get {
                return ResourceManager.GetString("ImportConfigurationTitle", resourceCulture);
            }
        }

        internal static string ImportLogsException {
            get {
                return ResourceManager.GetString("ImportLogsException", resourceCulture);
            }
        }

        internal static string ImportLogsTitle {
            get {
                return ResourceManager.GetString("ImportLogsTitle", resourceCulture);
            }
        }

        internal static string IncorrectJobSchema {
            get {
                return ResourceManager.GetString("IncorrectJobSchema", resourceCulture);
            }
        }

        internal static string Integer {
            get {
                return ResourceManager.GetString("Integer", resourceCulture);
            }
        }

        internal static string InvalidCharInFormat {
            get {
                return ResourceManager.GetString("InvalidCharInFormat", resourceCulture);
            }
        }

        internal static string InvalidCharInName {
            get {
                return ResourceManager.GetString("InvalidCharInName", resourceCulture);
            }
        }

        internal static string InvalidCharInNotes {
            get {
                return ResourceManager.GetString("InvalidCharInNotes", resourceCulture);
            }
        }

        internal static string LeftShortLabel {
            get {
                return ResourceManager.GetString("LeftShortLabel", resourceCulture);
            }
        }

        internal static string LeftShortLabel_CHS {
            get {
                return ResourceManager.GetString("LeftShortLabel_CHS", resourceCulture);
            }
        }

        internal static string Real {
            get {
                return ResourceManager.GetString("Real", resourceCulture);
            }
        }

        internal static string RightShortLabel {
            get {
                return ResourceManager.GetString("RightShortLabel", resourceCulture);
            }
        }

        internal static string RightShortLabel_CHS {
            get {
                return ResourceManager.GetString("RightShortLabel_CHS", resourceCulture);
            }
        }

        internal static string SelectSoftwareUpdateFilter {
            get {
                return ResourceManager.GetString("SelectSoftwareUpdateFilter", resourceCulture);
            }
        }

        internal static string SelectSoftwareUpdateTitle {
            get {
                return ResourceManager.GetString("SelectSoftwareUpdateTitle", resourceCulture);
            }
        }

        internal static string StaticNames {
            get {
                return ResourceManager.GetString("StaticNames", resourceCulture);
            }
        }

        internal static string SubString {
            get {
                return ResourceManager.GetString("SubString", resourceCulture);
            }
        }

        internal static string TargetIsNotSupported {
            get {
                return ResourceManager.GetString("TargetIsNotSupported", resourceCulture);
            }
        }

        internal static string UI {
            get {
                return ResourceManager.GetString("UI", resourceCulture);
            }
        }

        internal static string USB {
            get {
                return ResourceManager.GetString("USB", resourceCulture);
            }
        }

        internal static string WrongJobVersion {
            get {
                return ResourceManager.GetString("WrongJobVersion", resourceCulture);
            }
        }
    }
}
