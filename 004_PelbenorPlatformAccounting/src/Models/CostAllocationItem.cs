/*
 * Describes one line of a cost allocation: its target account, linked dimensions, VAT type,
 * description and status.
 */
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Accounting.Models
{
    public class CostAllocationItem
    {
        public Account Account { get; set; }
        public int AccountID { get; set; }
        /// <summary>
        /// Amount and Percent are stored side by side, and nothing in this class derives one from
        /// the other.
        /// </summary>
        public decimal Amount { get; set; }
        public int CostAllocationID { get; set; }
        public string Description { get; set; }
        public LinkedDimensions Dimensions { get; set; }
        public int DimensionsID { get; set; }
        public int ID { get; set; }
        public decimal Percent { get; set; }
        public int StatusCode { get; set; }
        public VatType VatType { get; set; }
        public int VatTypeID { get; set; }
    }
}
