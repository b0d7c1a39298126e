/*
 * Department record that implements IDimensionModel. It exposes its numeric department number as
 * the dimension number and its ID as the web ID, which SetWebID overwrites.
 */
using System;

namespace Pelbenor.Platform.Models
{
    public class Department : IDimensionModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int DepartmentNumberSeriesID { get; set; }
        public int DepartmentNumberNumeric { get; set; }
        public string DepartmentNumber { get; set; }
        public CustomValues CustomValues { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public string StatusCode { get; set; }
        public string DepartmentManagerName { get; set; }
        public string CreatedBy { get; set; }
        public bool Deleted { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Returns the numeric form, not the DepartmentNumber string; Mapping fills both from the
        /// same DimTall column.
        /// </summary>
        public int GetDimensionNumber()
        {
            return DepartmentNumberNumeric;
        }

        public int GetWebID()
        {
            return ID;
        }

        /// <summary>
        /// Writes straight to ID, so GetWebID returns the new value afterwards.
        /// </summary>
        public void SetWebID(int webID)
        {
            ID = webID;
        }
    }
}
