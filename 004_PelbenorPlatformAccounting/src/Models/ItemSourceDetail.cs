/*
 * Plain data holder for one detail row of an item source, linked back through ItemSourceID,
 * carrying product, unit of measure, quantity, amount, tag and source references.
 */
namespace Pelbenor.Platform.Accounting.Models
{
    public class ItemSourceDetail
    {
        public decimal Amount { get; set; }
        public string Description { get; set; }
        public int ID { get; set; }
        public int ItemSourceID { get; set; }
        public decimal NumberOfItems { get; set; }
        public int ProductID { get; set; }
        public int SourceFK { get; set; }
        public string SourceType { get; set; }
        public int StatusCode { get; set; }
        public string Tag { get; set; }
        public int UnitOfMeasureID { get; set; }
    }
}
