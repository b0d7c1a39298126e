using System;
using System.Collections.Generic;

namespace Pelbenor.Platform.PayrollExport
{
    using Pelbenor.Common.HelpLib;
    using Pelbenor.Platform.Payroll;

    /// <summary>
    /// An immaginary pay run
    /// </summary>
    public class PayrollRun : Extendable
    {
        #region Properties

        /// <summary>
        /// description for the pay to be run with
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// From date
        /// </summary>
        public DateTime FromDate { get; set; }

        /// <summary>
        /// Until date
        /// </summary>
        public DateTime ToDate { get; set; }

        /// <summary>
        /// the periodised paydate
        /// </summary>
        public DateTime? PeriodisedPayrollDate { get; set; }

        /// <summary>
        /// id for the established paycheckfile
        /// </summary>
        public int? PaycheckFileID { get; set; }

        /// <summary>
        /// true if we are to run with holidaydeduction
        /// </summary>
        public bool HolidayPayDeduction { get; set; }

        public string FreeText { get; set; }

        public bool needsRecalc { get; set; }

        /// <summary>
        /// Stored as 1..3 with no zero member, so a default-initialised run holds a value that
        /// matches none of the names.
        /// </summary>
        public enum TaxDrawFactor
        {
            Standard = 1, 
            Half = 2,
            None = 3,
        }
        #endregion
        #region AGA
        /// <summary>
        /// The AGA to be setteled on this run, see AGAPayoff on employee. Default AGA is set on the pay check file, but can be overridden per payrun.
        /// </summary>
        public double AGAonRun { get; set; }
        /// <summary>
        /// The AGA free amount settled on this run, see AGAFree on Employee. Default free amount is set on the pay check file, but can be overridden per payrun.
        /// </summary>
        public double AGAFreeAmount { get; set; }
        #endregion
        /// <summary>
        /// The journal entry number the payrun has been posted to
        /// </summary>
        public string JournalEntryNumber { get; set; }
        /// <summary>
        /// The action used for taxes
        /// </summary>
        public TaxDrawFactor taxdrawfactor { get; set; }
        /// <summary>
        /// True to exclude recurring posts from transaction listing
        /// </summary>
        public bool ExcludeRecurringPosts { get; set; }
        /// <summary>
        /// True to include payrollrun also for active employees not included in creation
        /// can be useful when using a more complicated setup with differing
        /// settlements for each employee
        /// </summary>
        public bool IncludeActiveEmployees { get; set; }

        /// <summary>
        /// Both dates are nullable, unlike FromDate and ToDate, so code reading them must allow for
        /// unset values.
        /// </summary>
        public DateTime? SettlementDate { get; set; }
        public DateTime? PayDate { get; set; }

        /// <summary>
        /// Not initialised here, so this stays null until assigned.
        /// </summary>
        public List<SalaryTransaction> transactions { get; set; }
    }
}
