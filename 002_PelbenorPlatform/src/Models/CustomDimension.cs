namespace Pelbenor.Platform.Models
{
    /// <summary>A value of one of the platform's own dimensions 5 to 10 (api/biz/dimension5 ...).</summary>
    public class CustomDimension : IDimensionModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public int NumberNumeric { get; set; }
        public string Description { get; set; }
        /// <summary>The V3 dimension type the value was read from.</summary>
        public int V3TypeID { get; set; }

        public int GetDimensionNumber()
        {
            return NumberNumeric;
        }
    }
}
