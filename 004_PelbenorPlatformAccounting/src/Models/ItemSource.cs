/*
 * Plain data holder for an item source: its ID, status code and list of detail rows.
 */
using System.Collections.Generic;

namespace Pelbenor.Platform.Accounting.Models
{
    public class ItemSource
    {
        public List<ItemSourceDetail> Details { get; set; }
        public int ID { get; set; }
        public int StatusCode { get; set; }

    }
}
