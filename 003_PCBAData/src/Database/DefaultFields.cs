/*
 * Builds, once per shared instance, the list of default document field names. It reads NAME_FIELD_
 * entries from the language-specific DBFIELDS.MSG under the global parameters path, then appends a
 * fixed set of names that are always present. GetLangSubFolder picks the language folder, and the
 * finished list can be rendered as a quoted, comma-separated string for queries. Loading runs in
 * the constructor, so the list is settled by the first access to Instance.
 */
using GARVAREN.Common.Logging;
using PCBA.Data.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PCBA.Data.Database
{
    public sealed class DefaultFields
    {
        #region Private Variables

        private List<string> _defaultDocumentFields;
        /// <summary>
        /// These names are appended after the file is read when not already there, so they are in
        /// the list even when the file is missing or unreadable.
        /// </summary>
        private List<string> _checkFields = new List<string> { "COMPANY_ID", "DBW_BOM_GROUP_REF_ID", "DBW_DENY_TRANSFER_OWNERSHIP", "DBW_EC_IMG", "DBW_EC_TYPE",
            "DBWARM_CLASS", "ERP_BOM_BY", "ERP_BOM_CHILD_BY", "ERP_BOM_CHILD_REV", "ERP_BOM_CONFIG_REV", "ERP_BOM_REV", "ERP_IM_BY", "ERP_IM_CONFIG_REV",
            "ERP_IM_REV", "ICON_EC_STATE", "ICON_EC_TYPE", "OWNER_COMPANY_ID", "REPLICATION_DIRTY", "REPLICATION_PARTNERS", "TO_BE_REPLICATED" };
        #endregion Private Variables

        #region Accessors
        public static DefaultFields Instance { get { return _lazy.Value; } }
        private ILogger Log { get { return AppLogger.Instance.Logger; } }
        public List<string> DefaultDocumentFields { get { return _defaultDocumentFields; } }

        #endregion Accessors

        private static readonly Lazy<DefaultFields> _lazy = new Lazy<DefaultFields>(() => new DefaultFields());

        public DefaultFields()
        {
            Initialize();
        }

        private void Initialize()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name);
            _defaultDocumentFields = new List<string>();
            // The path is GlobalParametersPath\lang\<language folder>\DBFIELDS.MSG; when no such
            // file exists the list holds only the fixed names.
            string fileName = Path.Combine(SharedCode.MyMwPdmApi.GlobalParametersPath, "lang", GetLangSubFolder(), "DBFIELDS.MSG");
            if (File.Exists(fileName))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(fileName))
                    {
                        while (!sr.EndOfStream)
                        {
                            // Tabs become spaces and the whole line is uppercased, so every field
                            // name is stored in upper case.
                            string line = sr.ReadLine().Replace('\t', ' ');
                            line = line.Trim().ToUpper();
                            if (!string.IsNullOrEmpty(line) && !string.IsNullOrWhiteSpace(line))
                            {
                                if (line.StartsWith("NAME_FIELD_"))
                                {
                                    // The field name is the text after the first double quote, up
                                    // to the next one; for NAME_FIELD_1 = "Part_No" the split
                                    // gives [NAME_FIELD_1 = , PART_NO, ] and PART_NO is kept,
                                    // while a line with no quote is skipped.
                                    List<string> tempParts = line.Split('"').ToList();
                                    if (tempParts.Count > 1)
                                    {
                                        string fieldName = tempParts[1].Trim();
                                        // Blank names are skipped, and so are names already
                                        // present when compared ignoring case, so each name
                                        // appears once.
                                        if (!string.IsNullOrEmpty(fieldName) && !string.IsNullOrWhiteSpace(fieldName) &&
                                            !_defaultDocumentFields.Contains(fieldName, StringComparer.OrdinalIgnoreCase))
                                        {
                                            _defaultDocumentFields.Add(fieldName);
                                        }
                                    }
                                }
                            }
                        }
                        sr.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Names read before the failure stay in the list, and the fixed names are
                    // still added below.
                    Log.WriteError(ex, "Error reading default document fields from " + fileName, this.GetType().FullName, MethodBase.GetCurrentMethod().Name);
                }
            }

            foreach (string s in _checkFields)
            {
                if (!_defaultDocumentFields.Contains(s, StringComparer.OrdinalIgnoreCase))
                {
                    _defaultDocumentFields.Add(s);
                }
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, DefaultDocumentFields.Count.ToString());
        }

        private string GetLangSubFolder()
        {
            // Any language code other than ES, FR, IT or DE, including EN, uses ENGLISH; the code
            // is uppercased first, so es matches ES.
            string subFolder = "ENGLISH";
            switch (SharedCode.MyMwPdmApi.Lang.ToUpper())
            {
                case "ES":
                    subFolder = "SPANISH";
                    break;
                case "FR":
                    subFolder = "FRENCH";
                    break;
                case "IT":
                    subFolder = "ITALIAN";
                    break;
                case "DE":
                    subFolder = "GERMAN";
                    break;
            }
            return subFolder;
        }

        public string GetListOfDefaulDocumentFieldsForQuery()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name);
            // Each name is wrapped in single quotes with embedded quotes doubled, and the names
            // are joined by comma-space; for example, PART_NO and O'NEIL give 'PART_NO',
            // 'O''NEIL', and a null entry becomes ''.
            string fields = "'" + String.Join("', '", _defaultDocumentFields.Select(f => (f ?? "").Replace("'", "''")).ToList()) + "'";
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, fields);
            return fields;
        }
    }
}
