/*
 * Set of linked dimension IDs (project, department and dimensions 5 to 10) plus audit fields, with
 * value equality. HasEqualDimsAs compares only the eight dimension IDs, Equals also requires the
 * same record ID, and GetHashCode hashes the ID together with the same eight values. MappingError
 * is kept out of JSON.
 */
using System;
using Newtonsoft.Json;

namespace Pelbenor.Platform.Models
{
    public class LinkedDimensions
    {
        [JsonIgnore]
        public string MappingError { get; set; }

        public int ID { get; set; }
        public CustomValues CustomValues { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public int? StatusCode { get; set; }
        public string CreatedBy { get; set; }
        public bool Deleted { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime? CreatedAt { get; set; }
        public int? ProjectID { get; set; }
        public int? DepartmentID { get; set; }
        public int? Dimension5ID { get; set; }
        public int? Dimension6ID { get; set; }
        public int? Dimension7ID { get; set; }
        public int? Dimension8ID { get; set; }
        public int? Dimension9ID { get; set; }
        public int? Dimension10ID { get; set; }
        public string _createguid { get; set; }

        /// <summary>
        /// Returns false for null. Otherwise every pair must pass EqualsNullAsZero, and &amp;&amp;
        /// stops at the first pair that fails; the ID and audit fields are ignored.
        /// </summary>
        public bool HasEqualDimsAs(LinkedDimensions dims2)
        {
            if (dims2 == null)
            {
                return false;
            }
            return ProjectID.EqualsNullAsZero(dims2.ProjectID) &&
                   DepartmentID.EqualsNullAsZero(dims2.DepartmentID) &&
                   Dimension5ID.EqualsNullAsZero(dims2.Dimension5ID) &&
                   Dimension6ID.EqualsNullAsZero(dims2.Dimension6ID) &&
                   Dimension7ID.EqualsNullAsZero(dims2.Dimension7ID) &&
                   Dimension8ID.EqualsNullAsZero(dims2.Dimension8ID) &&
                   Dimension9ID.EqualsNullAsZero(dims2.Dimension9ID) &&
                   Dimension10ID.EqualsNullAsZero(dims2.Dimension10ID);
        }

        /// <summary>
        /// Returns false for null or for any object that is not a LinkedDimensions; otherwise both
        /// IDs and all eight dimension IDs must match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var LinkedDim = obj as LinkedDimensions;
            if (LinkedDim == null)
            {
                return false;
            }
            return LinkedDim.ID == ID && HasEqualDimsAs(LinkedDim);
        }

        /// <summary>
        /// Combines the nine values through a value tuple, so two instances with identical raw
        /// values give the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (ID, ProjectID, DepartmentID, Dimension5ID, Dimension6ID, Dimension7ID, Dimension8ID, Dimension9ID,
                    Dimension10ID)
                .GetHashCode();
        }
    }
}
