/*
 * Enumerations only, with no methods or shared state: field and record delimiter kinds, record
 * source kinds and a record print status.
 */
using Garvaren.Interface;
using Garvaren.Variables;

namespace Garvaren.Management.RecordSource
{
    /// <summary>
    /// Values are implicit, counting up from Unknown at 0, so inserting a member mid-list renumbers
    /// every later one.
    /// </summary>
    public enum FieldDelimiter
    {
        Unknown,        //0
        Fixed,          //1
        Tab,            //2
        CrLf,           //3
        Lf,             //4
        Space,          //5
        SemiColon,      //6
        Comma,          //7
        QoutedComma,    //8   
        Custom,         //9
        QoutedTab       //10
    };
    public enum RecordDelimiter
    {
        Unknown,        //0
        Fixed,          //1
        CrLf,           //2
        FormFeed,       //3
        FormFeedCrLf,   //4
        Lf,             //5
        Count,          //6
        Custom,         //7
        CrLfFormFeed    //8
    };
    #region Other Record Source Enums
    public enum RecordSourceTypes
    {
        /// <summary>
        /// Invalid is pinned at 0, the enum default, and the later members count up from 1 to
        /// Access at 8.
        /// </summary>
        RecordSourceTypeInvalid = 0,
        RecordSourceTypeTextV4,
        RecordSourceTypeCSV,
        RecordSourceTypeTextV2,
        RecordSourceTypeDBF,
        RecordSourceTypeDelimited,
        RecordSourceTypeFixed,
        RecordSourceTypeQuotedTab,
        RecordSourceTypeAccess,
    }
    public enum RecordStatus
    {
        Unknown,
        /// <summary>
        /// Unknown stays 0 and the others step by 16, so Printed (48) equals NotPrinted | Failed.
        /// </summary>
        NotPrinted = 16,
        Failed = 32,
        Printed = 48
    };
    #endregion
}
