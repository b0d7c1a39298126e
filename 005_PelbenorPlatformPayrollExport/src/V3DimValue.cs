/*
 * Holds one V3 dimension value: its dimension type, its number and its name.
 */
using System.ComponentModel.DataAnnotations;

namespace Pelbenor.Platform.PayrollExport {
    public class V3DimValue
    {
        public int DimType { get; set; }

        public int Number { get; set; }

        public string Name { get; set; }
    }
}
