namespace Pelbenor.Mapping
{
    //Typically used in stored procedures
    //For typical queries, the database reader can determine the type automatically
    public enum ParameterDataType
    {
        /// <summary>
        /// Declared order fixes the underlying integer values; insert new members at the end.
        /// </summary>
        VARCHAR,
        BOOL,
        INTEGER,
        DECIMAL,
        DATE,
        DATE_TIME,
        BINARY_DATA
    }
}
