/*
 * Names a cost allocation and holds its CostAllocationItem rows; Items is null until assigned.
 */
using System.Collections.Generic;

namespace Pelbenor.Platform.Accounting.Models
{
    public class CostAllocation
    {
        public int ID { get; set; }
        public List<CostAllocationItem> Items { get; set; }
        public string Name { get; set; }
        public int StatusCode { get; set; }
    }
}
