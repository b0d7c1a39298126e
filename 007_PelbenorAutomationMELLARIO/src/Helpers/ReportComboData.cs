using System;

namespace Pelbenor.Automation.MELLARIO.Helpers
{
    /// <summary>
    /// Combo item type for Local/Global comboBox
    /// </summary>
    public class ReportComboData
    {
        /// <summary>
        /// Report
        /// </summary>
        public String ReportName { get; set; }

        /// <summary>
        /// Is local
        /// </summary>
        public bool IsLocal { get; set; }

        /// <summary>
        /// Parameterless
        /// </summary>
        public ReportComboData()
        {
        }

        /// <summary>
        /// Init with fields
        /// </summary>
        /// <param name="repName"></param>
        /// <param name="isLocalNumeric"></param>
        public ReportComboData(String repName, int isLocalNumeric)
        {
            ReportName = repName;
            // Any non-zero value means local, e.g. 1 or -1 gives true, 0 gives false.
            IsLocal = (isLocalNumeric != 0);
        }

        /// <summary>
        /// To be show in combobox
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The combo box displays this text, so a null name shows as an empty entry.
            return ReportName;
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            ReportComboData other = obj as ReportComboData;

            if (other == null)
            {
                return false;
            }
            else
            {
                // Equality ignores IsLocal: a local and a global report with the same name count
                // as equal, so list lookups and removals match either. Comparison is ordinal and
                // case-sensitive.
                return other.ReportName == this.ReportName;
            }
        }

        /// <summary>
        /// Get hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hash uses only ReportName, matching Equals, so entries with the same name land in
            // the same bucket; a null name hashes to 0.
            return this.ReportName == null ? 0 : this.ReportName.GetHashCode();
        }
    }
}
