/*
 * Project record that implements IDimensionModel: the dimension number is ProjectNumberNumeric,
 * and the web ID is ID, read through GetWebID and replaced through SetWebID. Mapping fills ID,
 * Name, both number fields, StartDate and EndDate from table columns. The price, planning and
 * audit fields are plain data.
 */
using System;

namespace Pelbenor.Platform.Models
{
    public class Project : IDimensionModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ProjectNumberNumeric { get; set; }
        public string ProjectNumber { get; set; }
        public CustomValues CustomValues { get; set; }
        public decimal CostPrice { get; set; }
        public decimal Price { get; set; }
        public DateTime? PlannedStartdate { get; set; }
        public int? ProjectCustomerID { get; set; }
        public int? AGAZoneID { get; set; }
        public string UpdatedBy { get; set; }
        public decimal Total { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public int? StatusCode { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? PlannedEnddate { get; set; }
        public DateTime? StartDate { get; set; }
        public int? ProjectNumberSeriesID { get; set; }
        public string ProjectLeadName { get; set; }
        public int? DimensionsID { get; set; }
        public int? WorkPlaceAddressID { get; set; }
        public decimal Amount { get; set; }
        public DateTime? EndDate { get; set; }
        public bool Deleted { get; set; }

        public int GetWebID()
        {
            return ID;
        }

        /// <summary>
        /// Returns the integer number, not the ProjectNumber string; Mapping loads both from the
        /// same DimTall column.
        /// </summary>
        public int GetDimensionNumber()
        {
            return ProjectNumberNumeric;
        }

        /// <summary>
        /// Overwrites ID directly; no other field, such as DimensionsID, changes.
        /// </summary>
        public void SetWebID(int webID)
        {
            ID = webID;
        }
    }
}
