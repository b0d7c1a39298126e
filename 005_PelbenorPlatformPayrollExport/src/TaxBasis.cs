/*
 * Stores the tax basis amounts for one salary transaction as decimals: a general basis plus
 * separate amounts for pension, source tax, child pension, border commuter, foreign citizen
 * insurance, Svalbard, Jan Mayen, sailor and other disability.
 */
using System.ComponentModel.DataAnnotations;
using Pelbenor.Platform.Payroll;

namespace Pelbenor.Platform.PayrollExport {
    public class TaxBasis : Extendable
    {
        /// <summary>
        /// Links this basis to the salary transaction it belongs to.
        /// </summary>
        public int SalaryTransactionID { get; set; }

        public decimal Basis { get; set; }

        public decimal PensionBasis { get; set; }

        public decimal PensionSourcetaxBasis { get; set; }

        public decimal ChildPensionBasis { get; set; }

        public decimal ForeignBorderCommuterBasis { get; set; }

        public decimal ForeignCitizenInsuranceBasis { get; set; }

        public decimal SvalbardBasis { get; set; }

        public decimal JanMayenBasis { get; set; }

        public decimal SailorBasis { get; set; }

        public decimal DisabilityOtherBasis { get; set; }
    }
}
