/*
 * Exposes the localized database column names for uid, folder, id and file name. They are read
 * once from the shared localizer after the shared code is initialized for this application, and
 * most callers reach them through the lazily built Instance.
 */
using System;

namespace PCBA.Data.PCBA
{
    public class PCBAFields
    {
        #region properties
        public static PCBAFields Instance
        {
            get
            {
                return _lazy.Value;
            }
        }
        /// <summary>
        /// Lazy in its default mode builds the one shared instance on first access and is
        /// thread-safe.
        /// </summary>
        private static readonly Lazy<PCBAFields> _lazy = new Lazy<PCBAFields>(() => { return new PCBAFields(); });
        public string UidField
        {
            get { return uidField; }
        }
        public string FolderField
        {
            get { return folderField; }
        }
        public string IdField
        {
            get { return idField; }
        }
        public string FileNameField
        {
            get { return fileNameField; }
        }
        #endregion properties

        #region fields
        private string uidField;
        private string folderField;
        private string idField;
        private string fileNameField;
        #endregion fields

        /// <summary>
        /// Because the constructor is public, separate instances can also be built, and each one
        /// reruns the shared initialization.
        /// </summary>
        public PCBAFields()
        {
            SharedCode.SharedCode.Initialize(Constants.AppName);
            uidField = SharedCode.SharedCode.Localizer.UidField;
            folderField = SharedCode.SharedCode.Localizer.FileDirectoryField;
            idField = SharedCode.SharedCode.Localizer.IdField;
            fileNameField = SharedCode.SharedCode.Localizer.FileNameField;
        }
    }
}
