/*
 * Builds a Class.Method style label from the caller's file name and member name, which the
 * compiler fills in through the caller info attributes.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace Pelbenor.Platform.PayrollExport {
    public static class TraceInfo {
        /// <summary>
        /// Called from Validate in SalaryTransactionValidator.cs, this returns
        /// "SalaryTransactionValidator.Validate".
        /// </summary>
        public static string GetMethodName([CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "") {
            return Path.GetFileNameWithoutExtension(sourceFilePath) + "." + memberName;
        }

        /// <summary>
        /// Puts the same label before the message, followed by ": ".
        /// </summary>
        public static string ComposeErrorMessage(string errorMessage, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "") {
            return Path.GetFileNameWithoutExtension(sourceFilePath) + "." + memberName + ": " + errorMessage;
        }
    }
}
