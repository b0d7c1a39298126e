/*
 * Holds one employment row as plain settable properties, using decimal for the hours, percentage
 * and rate columns and nullable DateTime for the date columns.
 */
using System;

namespace Pelbenor.Platform.Payroll
{
    /// <summary>
    /// One employment row of c..LN_Employment; the properties bind to its columns by name. PlatformId is
    /// the web ID from the entity link, read only.
    /// </summary>
    public class V3Employment
    {
        /// <summary>
        /// Id, PlatformId and the other int properties read 0 until they are set.
        /// </summary>
        public int Id { get; set; }
        public int PlatformId { get; set; }
        public int Empno { get; set; }
        public string Orgno { get; set; }
        public int Jobtemplateid { get; set; }
        public string Jobcode { get; set; }
        public string Jobtitle { get; set; }
        public int Lr_account { get; set; }
        public bool Standard { get; set; }
        public int Arbeidsforhold { get; set; }
        public int Ansettelsesform { get; set; }
        public decimal Hoursperweek { get; set; }
        public decimal Work_percent { get; set; }
        public decimal Hourrate { get; set; }
        public decimal Monthrate { get; set; }
        public decimal Userdefinedrate { get; set; }
        /// <summary>
        /// These dates are nullable, so an unset date reads as null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? Startdate { get; set; }
        public DateTime? Enddate { get; set; }
        public DateTime? Stat_servicestart { get; set; }
        public DateTime? Loennsendring { get; set; }
        public DateTime? Work_percent_changed { get; set; }
        public int Dim1 { get; set; }
        public int Dim2 { get; set; }
        public int Dim3 { get; set; }
        public int Dim4 { get; set; }
        public int Dim5 { get; set; }
        public int Dim6 { get; set; }
        public int Dim7 { get; set; }
        public int Dim8 { get; set; }
        public int Dim9 { get; set; }
        public int Dim10 { get; set; }
    }
}
