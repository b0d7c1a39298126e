/*
 * Number series record whose identity is the string that joins ID and Name. Equals and GetHashCode
 * both use that string, and ToString gives a display name.
 */
namespace Pelbenor.Platform.Models
{
    public class NumberSeries
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public object UseNumbersFromNumberSeriesID { get; set; }
        public int NumberSeriesTypeID { get; set; }
        public int ToNumber { get; set; }
        public int FromNumber { get; set; }
        public int NextNumber { get; set; }
        public bool IsDefaultForTask { get; set; }
        public bool Empty { get; set; }
        public int? MainAccountID { get; set; }
        public int? NumberSeriesTaskID { get; set; }
        public bool Disabled { get; set; }
        public int? AccountYear { get; set; }
        public bool System { get; set; }
        public bool NumberLock { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// Prefers DisplayName, falls back to Name, and uses a fixed placeholder text when both are
        /// null.
        /// </summary>
        public override string ToString()
        {
            return DisplayName ?? Name ?? "(Mangler navn)";
        }

        public override bool Equals(object obj)
        {
            var ns2 = obj as NumberSeries;
            if (ns2 == null)
            {
                return false;
            }
            // Concatenation turns ID 12 with Name "A" into "12A". A null Name adds nothing, so ID
            // 5 with no name gives "5", the same string GetHashCode hashes.
            return ns2.ID + ns2.Name == ID + Name;
        }

        public override int GetHashCode()
        {
            return (ID + Name).GetHashCode();
        }
    }
}
