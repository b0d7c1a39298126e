/*
 * One outcome of one validation rule. Description names the rule and is shared by its Ok and
 * failing outcomes. Message is the text for that outcome. The static helpers fix Type for each
 * kind of outcome.
 */
namespace Pelbenor.Platform.PayrollExport
{
    public class ValidationResult
    {
        /// <summary>
        /// Type stays settable after construction, while Description and Message are fixed.
        /// </summary>
        public ValidationResultType Type { get; set; }
        public string Description { get; }
        public string Message { get; }

        public ValidationResult(ValidationResultType type, string description, string message)
        {
            Type = type;
            Description = description;
            Message = message;
        }

        public static ValidationResult Ok(string description, string message) => new ValidationResult(ValidationResultType.Ok, description, message);
        public static ValidationResult Warning(string description, string message) => new ValidationResult(ValidationResultType.Warning, description, message);
        public static ValidationResult Error(string description, string message) => new ValidationResult(ValidationResultType.Error, description, message);
    }
}
