using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Pelbenor.Platform.Models;
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport
{
    /// <summary>
    /// A salary transaction
    /// </summary>
    public class SalaryTransaction : Extendable
    {
        #region Properties
        /// <summary>
        /// The id of this payroll run (PayrollBatch)
        /// </summary>
        public int PayrollRunID
        {
            // Validation treats zero or a negative value as a missing payroll run.
            get;
            set;
        }

        /// <summary>
        /// The V3 Postnr for the transaction
        /// </summary>
        [JsonIgnore]
        public int V3Id
        {
            // Not serialized; used only while validating and mapping. Zero or negative counts as
            // missing.
            get;
            set;
        }

        /// <summary>
        /// The ID for the employee
        /// </summary>
        public int? EmployeeID
        {
            // Validation treats null the same as any non-zero value, as found; only 0 is reported
            // as an employee not found.
            get;
            set;
        }

        /// <summary>
        /// The employee number for this transaction
        /// </summary>
        public int EmployeeNumber
        {
            get;
            set;
        }

        public Employee Employee
        {
            get;
            set;
        }

        /// <summary>
        /// a transaction may cover only a part of a payroll period (source: actualFromDate)
        /// </summary>
        public DateTime FromDate
        {
            get;
            set;
        }

        public DateTime ToDate
        {
            get;
            set;
        }

        /// <summary>
        /// A wagetype Id used in V3.
        /// A string is needed, in case of system type, it is the Directive
        /// </summary>
        [JsonIgnore]
        public string V3TransType
        {
            get;
            set;
        }

        [JsonIgnore]
        public string V3TransTypeName
        {
            get;
            set;
        }

        /// <summary>
        /// Validation requires a non-null, non-zero value.
        /// </summary>
        public int? WageTypeID
        {
            get;
            set;
        }

        public int WageTypeNumber
        {
            get;
            set;
        }
        public WageType Wagetype
        {
            get;
            set;
        }

        /// <summary>
        /// Transaction text
        /// </summary>
        public string Text
        {
            get;
            set;
        }

        /// <summary>
        /// Amount used in the transaction
        /// </summary>
        public decimal Amount
        {
            // Validation reports zero as an error, even though the rule's message refers to a
            // count.
            get;
            set;
        }

        /// <summary>
        /// Rate used for calculation of the transaction
        /// </summary>
        public decimal Rate
        {
            get;
            set;
        }

        /// <summary>
        /// The sum of the transaction (Amount * Rate)
        /// </summary>
        public decimal Sum
        {
            // Stored as given; nothing shown here recomputes it from Amount and Rate. For example,
            // Amount 3 and Rate 250 should give 750.
            get;
            set;
        }

        public int? Account
        {
            get;
            set;
        }
        /// <summary>
        /// The V3EmploymentId for employment regarding transaction
        /// </summary>
        [JsonIgnore]
        public int V3EmploymentId
        {
            // Zero means the source had no employment; the validator then checks EmploymentID to
            // choose between an error and a warning.
            get;
            set;
        }

        /// <summary>
        /// Zero means no matching employment was found on the platform side.
        /// </summary>
        public int EmploymentID
        {
            get;
            set;
        }

        public Employment employment
        {
            get;
            set;
        }

        public int? DimensionsID
        {
            get;
            set;
        }

        public LinkedDimensions Dimensions
        {
            get;
            set;
        }

        /// <summary>
        /// Array containing dims from Dim1 to Dim10 
        /// SalaryTransactionV3Dims? (only used for historic export)
        /// </summary>
        [JsonIgnore]
        public int[] V3Dims { get; set; } = new int[10];

        /// <summary>
        /// The municipalityno for this salary transaction
        /// </summary>
        public string MunicipalityNo
        {
            get;
            set;
        }

        /// <summary>
        /// A list of extra infomation supplied with a salary transaction
        /// </summary>
        public List<SalaryTransactionSupplement> Supplements
        {
            get;
            set;
        }

        public StdSystemType SystemType
        {
            get;
            set;
        }

        /// <summary>
        /// The values are not contiguous: 3 and 9 through 97 are unused.
        /// </summary>
        public enum StdSystemType
        {
            None = 0,
            PercentTaxDeduction = 1,
            HolidayPayBasisLastYear = 2,
            TableTaxDeduction = 4,
            Holidaypay = 5,
            AutoAdvance = 6,
            HolidayPayDeduction = 7,
            SupplementaryPayment = 8,
            DeletedBalanceTransaction = 98,
            DeletedRecurringTransaction = 99,
        }

        /// <summary>
        /// The AGA for this transaction will be set by system when calculated.
        /// </summary>
        public decimal? calcAGA { get; set; }

        /// <summary>
        /// Extra AGA not paid on this transaction, but on another regime. 
        /// </summary>
        public decimal? AGAExtra { get; set; }

        #region Recurring posts
        /// <summary>
        /// The validator checks the valid-from and valid-to pair whether or not this flag is set;
        /// the pair is compared only when both are present, and equal dates pass.
        /// </summary>
        public bool IsRecurringPost { get; set; }
        public int RecurringID { get; set; }
        public DateTime? recurringPostValidFrom { get; set; }
        public DateTime? recurringPostValidTo { get; set; }
        #endregion recurring posts

        public int ChildSalaryTransactionID { get; set; }
        public bool HolidayPayDeduction { get; set; }
        public int? SalaryBalanceID { get; set; }

        public int? TaxbasisID { get; set; }

        /// <summary>
        /// The Taxbasis that will be used by the spesific template
        /// </summary>
        public TaxBasis Taxbasis { get; set; }

        /// <summary>
        /// Id for vattype, null if untouched.
        /// </summary>
        public int? VatTypeID { get; set; }

        public int? SalaryTransactionCarInfoID { get; set; }
        public SalaryTransactionCarInfo CarInfo { get; set; }

        public int? AGAZoneID { get; set; }
        public int? JournalEntryLineID { get; set; }

        /// <summary>
        /// Validation treats a non-zero ID as already transferred, so only records with ID 0 pass
        /// that check.
        /// </summary>
        public int? ImportReferenceLogID { get; set; }
        #endregion
    }

}
