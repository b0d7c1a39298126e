/*
 * Enumerations describing wage type settings and validation outcomes, plus an interface for
 * entities that carry their own validation results and a selection flag.
 */
namespace Pelbenor.Platform.PayrollExport
{
    public enum GetRateFrom
    {
        WageType, //"Lønnsartens sats (beløpet til lønnsarten) benyttes"
        MonthlyPayEmployee, //"Arbeidstakers månedslønn (fra lønn-fanen i arbeidsforholdet) benyttes"
        HourlyPayEmployee, //"Arbeidstakers timelønn (fra lønn-fanen i arbeidsforholdet) benyttes"
        FreeRateEmployee
    }

    /// <summary>
    /// Implemented by entities that hold their own list of validation results. AlreadyTransferred
    /// has only a getter here, so each implementer decides how it gets its value.
    /// </summary>
    public interface IValidatedEntity
    {
        System.Collections.Generic.List<ValidationResult> Validations { get; set; }
        bool IsSelected { get; set; }
        bool AlreadyTransferred { get; }
    }

    public enum SpecialAgaRule
    {
        Regular,
        AgaRefund,
        AgaPension,
        AgaRefund5Percent
    }

    public enum SpecialTaxAndContributionsRule
    {
        Standard,
        NettoPayment,
        SpesialDeductionForMaritim,
        Svalbard,
        PayAsYouEarnTaxOnPensions,
        JanMayenAndBiCountries,
        NettoPaymentForMaritim,
        TaxFreeOrganization
    }

    /// <summary>
    /// Values rise with severity, from Ok at 0 to Error at 2, so comparing the integer values or
    /// taking their maximum picks the worst result.
    /// </summary>
    public enum ValidationResultType
    {
        Ok = 0,
        Warning = 1,
        Error = 2
    }

    public enum VacationPayYear
    {
        LastYear = 0,
        ThisYear
    }

    public enum VacationPayScope
    {
        Full = 0,
        Remaining
    }

    public enum WageTypeCompareStatus
    {
        New = 0,
        Changed,
        DeletedPreviously
    }
}
