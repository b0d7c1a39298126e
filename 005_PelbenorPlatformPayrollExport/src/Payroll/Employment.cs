/*
 * Holds one employment as it is sent to the platform. Newtonsoft.Json serializes every property
 * except V3Id and V3Dims, which stay on the export side for matching with the V3 data. The enums
 * give each code a fixed number, and two of them define aliases that share a number with another
 * member.
 */
using System;
using Newtonsoft.Json;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Payroll
{
    /// <summary>An employment of an employee on the platform (api/biz/employments). The enums carry the A-melding codes.</summary>
    public class Employment : Extendable
    {
        /// <summary>The employment's ID in V3 (c..LN_Employment); not sent.</summary>
        [JsonIgnore]
        public int V3Id { get; set; }
        public int EmployeeNumber { get; set; }
        public int EmployeeID { get; set; }
        public string EmployeeName { get; set; }
        public int SubEntityID { get; set; }
        public string JobCode { get; set; }
        public string JobName { get; set; }
        public bool Standard { get; set; }
        /// <summary>
        /// Nullable, so a date that is not known stays null instead of becoming DateTime's default
        /// value.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? SeniorityDate { get; set; }
        public DateTime? LastSalaryChangeDate { get; set; }
        public DateTime? LastWorkPercentChangeDate { get; set; }
        public decimal HourRate { get; set; }
        public decimal MonthRate { get; set; }
        public decimal UserDefinedRate { get; set; }
        public decimal WorkPercent { get; set; }
        public decimal HoursPerWeek { get; set; }
        public string LedgerAccount { get; set; }
        public TypeOfEmployment TypeOfEmployment { get; set; }
        public RemunerationType RemunerationType { get; set; }
        public WorkingHoursScheme WorkingHoursScheme { get; set; }
        public EmploymentType EmploymentType { get; set; }
        public EndDateReason EndDateReason { get; set; }
        public ShipTypeOfShip ShipType { get; set; }
        public ShipRegistry ShipReg { get; set; }
        public ShipTradeArea TradeArea { get; set; }
        public int DimensionsID { get; set; }
        public LinkedDimensions Dimensions { get; set; }
        /// <summary>V3's Dim1..Dim10 in slots 0..9; not sent.</summary>
        [JsonIgnore]
        public int[] V3Dims { get; set; } = new int[10];
    }

    public enum TypeOfEmployment
    {
        Undefined = 0,
        Customary = 1,
        Maritime = 2,
        Consultant = 3,
        OutOfAgreement = 4,
        // Older names of the two employment kinds that need an end reason.
        parttime = Customary,
        /// <summary>
        /// These aliases share their numbers with Customary and Maritime. Parsing either name gives
        /// the same value, and ToString on 1 or 2 may return either name.
        /// </summary>
        permanent = Maritime
    }

    /// <summary>
    /// Members after Undefined count on from 0: FixedRate is 1, HourlyRate is 2 and PaidJob is 5.
    /// </summary>
    public enum RemunerationType { Undefined = 0, FixedRate, HourlyRate, PercentOfIncome, Fee, PaidJob }

    /// <summary>
    /// Unshifted is 1 and ExceptionalShift is 6; inserting a member would renumber every member
    /// after it.
    /// </summary>
    public enum WorkingHoursScheme { Undefined = 0, Unshifted, OffShore, MaritimeContinuous, MaritimeNonContinuous, Shifted, ExceptionalShift }

    public enum EmploymentType { Undefined = 0, Permanent, Temporary }

    public enum EndDateReason
    {
        Undefined = 0,
        ShouldNotBe,
        ByFirmsDemand,
        ByEmployeeNotice,
        WagerteriOrMain,
        EmployeeCh,
        Expired,
        /// <summary>
        /// An alias of 0 placed last; because its value is explicit, it does not shift the
        /// numbering, so Expired stays 6.
        /// </summary>
        NotSpecified = Undefined
    }

    public enum ShipTypeOfShip { Undefined = 0, Other, DrillingPlatform, Tourist }

    /// <summary>
    /// The zero member here is named UnDecided. Foreign is 3 here but 2 in ShipTradeArea, so the
    /// two enums cannot be swapped by value.
    /// </summary>
    public enum ShipRegistry { UnDecided = 0, InternationalNorwegian, Norwegian, Foreign }

    public enum ShipTradeArea { Undefined = 0, Domestic, Foreign }
}
