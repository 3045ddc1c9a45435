/*
 * Stand-in for the host's Localizer: the names of the document tables, their fields and the states.
 */
namespace SharedCode
{
    /// <summary>
    /// Fixed table, column and state names; DatabaseConnection builds its document query from them,
    /// and MyMwPdmApi takes its state values from them.
    /// </summary>
    public class Localizer
    {
        #region Tables and fields

        public static string DocTable { get; } = "DOCUMENTS";
        public static string RevTable { get; } = "REVISIONS";
        public static string UidField { get; } = "UID";
        public static string DocUidField { get; } = "DOC_UID";
        public static string IdField { get; } = "ID";
        public static string FileNameField { get; } = "FILE_NAME";
        public static string FileDirectoryField { get; } = "FILE_DIRECTORY";
        public static string StateField { get; } = "STATE";
        public static string RevField { get; } = "REVISION";
        public static string Description { get; } = "DESCRIPTION";
        public static string CheckOutBy { get; } = "CHECK_OUT_BY";
        public static string CreationDateField { get; } = "CREATION_DATE";
        public static string ApprovedByField { get; } = "APPROVED_BY";
        public static string ApprovalDateField { get; } = "APPROVAL_DATE";

        #endregion Tables and fields

        #region States

        public static string NewState { get; } = "New";
        public static string CheckedInState { get; } = "Checked In";
        public static string CheckedOutString { get; } = "Checked Out";
        public static string ReleasedState { get; } = "Released";
        public static string ObsoleteState { get; } = "Obsolete";

        #endregion States
    }
}
