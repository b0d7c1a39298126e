/*
 * Registers column-to-property mappings for the dimension types Project, Department and
 * CustomDimension. Each mapping is a fluent DBTableMapper chain that ends in
 * RegisterMappingForType.
 */
using System;
using Pelbenor.Mapping;
using Pelbenor.Platform.Models;
using Pelbenor.Platform.Models.Statistics;


namespace Pelbenor.Platform.Transformers
{
    /// <summary>
    /// Central table/class mappings for all platform entities here
    /// </summary>
    internal static class Mapping
    {
        /// <summary>
        /// Only the dimension mappings are registered here.
        /// </summary>
        public static void RegisterMappingForAllTypes()
        {
            RegisterDimensionMapping();
        }

        public static void RegisterDimensionMapping()
        {
            // The first argument of each AddMapping is the column name and the second is the
            // property. DimTall appears twice, so one column feeds both the numeric and the string
            // project number.
            new DBTableMapper<Project>()
                .AddMapping("PlatformID", "ID")
                .AddMapping("Navn", "Name")
                .AddMapping("DimTall", "ProjectNumberNumeric")
                .AddMapping("DimTall", "ProjectNumber")
                .AddMapping("FromDate", "StartDate")
                .AddMapping("ToDate", "EndDate")
                .RegisterMappingForType();

            new DBTableMapper<Department>()
                .AddMapping("PlatformID", "ID")
                .AddMapping("Navn", "Name")
                .AddMapping("DimTall", "DepartmentNumberNumeric")
                .AddMapping("DimTall", "DepartmentNumber")
                .RegisterMappingForType();


            // DimType fills V3TypeID and DummyDesc supplies Description. DimTall again feeds both
            // Number and NumberNumeric.
            new DBTableMapper<CustomDimension>()
                .AddMapping("PlatformID", "ID")
                .AddMapping("Navn", "Name")
                .AddMapping("DimType", "V3TypeID")
                .AddMapping("DimTall", "Number")
                .AddMapping("DimTall", "NumberNumeric")
                .AddMapping("DummyDesc", "Description")
                .RegisterMappingForType();
        }
    }
}
