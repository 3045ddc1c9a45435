/*
 * Holds one permitted attachment extension together with six flags named for the PCBA, PCB and
 * schema and their BOMs. Values are set only through the constructors and read through get-only
 * properties.
 */
using PCBA.Data.Interfaces;

namespace PCBA.Data.Options
{
    public class RequiredAttachment : IRequiredAttachment
    {
        private string _docExt = "";
        public string DocExt { get { return _docExt; } }

        private bool _requirePcba = false;
        public bool RequirePcba { get { return _requirePcba; } }

        private bool _requirePcb = false;
        public bool RequirePcb { get { return _requirePcb; } }

        private bool _requireSchema = false;
        public bool RequireSchema { get { return _requireSchema; } }

        private bool _requirePcbaBom = false;
        public bool RequirePcbaBom { get { return _requirePcbaBom; } }

        private bool _requirePcbBom = false;
        public bool RequirePcbBom { get { return _requirePcbBom; } }

        private bool _requireSchemaBom = false;
        public bool RequireSchemaBom { get { return _requireSchemaBom; } }

        /// <summary>
        /// Extension-only form, used for the defaults and for one-part entries; every flag stays
        /// false.
        /// </summary>
        public RequiredAttachment(string docExt)
        {
            _docExt = docExt;
        }

        /// <summary>
        /// Seven-value form, built from seven-part ATTACHMENT_FILE_TYPES entries, with the flags
        /// taken in parameter order.
        /// </summary>
        public RequiredAttachment(string docExt, bool requirePcba, bool requirePcb, bool requireSchema, bool requirePcbaBom, bool requirePcbBom, bool requireSchemaBom)
        {
            _docExt = docExt;
            _requirePcba = requirePcba;
            _requirePcb = requirePcb;
            _requireSchema = requireSchema;
            _requirePcbaBom = requirePcbaBom;
            _requirePcbBom = requirePcbBom;
            _requireSchemaBom = requireSchemaBom;
        }

        /// <summary>
        /// The object displays as its extension, for example .PDF.
        /// </summary>
        public override string ToString()
        {
            return DocExt;
        }
    }
}
