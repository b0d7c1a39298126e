/*
 * Holds a platform dimension value, such as a project or department, tagged with both the V3 and
 * the platform dimension type it was fetched for.
 */
namespace Pelbenor.Platform.PayrollExport;

public class DimensionValue
{
    public int V3DimType { get; set; }
    public int PlatformDimType { get; set; }
    public int Id { get; set; }
    public string ProjectNumber { get; set; } = default!;
    public string DepartmentNumber { get; set; } = default!;
    public string Number { get; set; } = default!;
    public string Name { get; set; } = default!;

    /// <summary>
    /// Parses the first non-blank of ProjectNumber, DepartmentNumber and Number, and gives -1 when
    /// that text isn't an int. ProjectNumber "" with DepartmentNumber "42" yields 42, while
    /// ProjectNumber "P1" yields -1 without trying the other two.
    /// </summary>
    public int NumericNumber
    {
        get
        {
            var v = ProjectNumber;
            if (string.IsNullOrWhiteSpace(v))
            {
                v = DepartmentNumber;
            }

            if (string.IsNullOrWhiteSpace(v))
            {
                v = Number;
            }

            return int.TryParse(v, out int retval) ? retval : -1;
        }
    }
}
