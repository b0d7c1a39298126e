/*
 * Holds one validation outcome, a result type and a message, and offers shorthand factories that
 * create Error, Ok and Warning results.
 */
using System;

namespace Pelbenor.Platform
{
    public class TransformValidationResult
    {
        public ValidationResultType Type { get; set; }
        /// <summary>
        /// Message is fixed at construction, while Type can still be changed afterwards.
        /// </summary>
        public string Message { get; }
        public string Description { get; }

        public TransformValidationResult(ValidationResultType type, string message)
        {
            this.Type = type;
            this.Message = message;
        }
        public static TransformValidationResult Error(string message)
        {
            return new TransformValidationResult(ValidationResultType.Error, message);
        }
        public static TransformValidationResult Ok(string message)
        {
            return new TransformValidationResult(ValidationResultType.Ok, message);
        }
        public static TransformValidationResult Warning(string message)
        {
            return new TransformValidationResult(ValidationResultType.Warning, message);
        }
    }

}
