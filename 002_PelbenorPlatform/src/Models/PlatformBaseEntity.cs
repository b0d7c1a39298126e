/*
 * Common fields for platform entities: ID, deleted flag, Guid audit fields, custom values, and an
 * optional LinkedDimensions link held both as DimensionsID and as an object.
 */
using System;

namespace Pelbenor.Platform.Models
{
    public class PlatformBaseEntity
    {
        public int ID { get; set; }
        public bool Deleted { get; set; }
        public Guid? CreatedBy { get; set; }
        public Guid? UpdatedBy { get; set; }
        public Guid? _createguid { get; set; }
        public CustomValues CustomValues { get; set; }
        public int? DimensionsID { get; set; }
        public LinkedDimensions Dimensions { get; set; }
    }
}
