/*
 * Plain data holder for one dimension's settings: its dimension number, label, active flag, custom
 * values and audit fields. UpdatedBy is typed as object, and CreatedAt is non-nullable while
 * UpdatedAt is nullable.
 */
using System;

namespace Pelbenor.Platform.Models
{
    public class DimensionSettings
    {
        public int ID { get; set; }
        public int Dimension { get; set; }
        public CustomValues CustomValues { get; set; }
        public bool IsActive { get; set; }
        public string Label { get; set; }
        public Object UpdatedBy { get; set; }
        public DateTime CreatedAt { get; set; }
        public string StatusCode { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public bool Deleted { get; set; }
    }
}
