/*
 * Outcome of an import, where success means only that Error is null, so Canceled() also reports
 * IsSuccess. The static factories build each state, and ThrowIfNoSuccess rethrows the stored
 * exception.
 */
using System;

namespace Pelbenor.Platform
{
    public class ImportResult
    {
        public bool IsCanceled { get; set; }
        public bool IsSuccess => Error == null;
        public Exception Error { get; set; }

        public void ThrowIfNoSuccess()
        {
            if (Error != null)
            {
                // Throws the stored exception object itself, so its stack trace restarts at this
                // line.
                throw Error;
            }
        }
        public ImportResult(Exception err, bool canceled)
        {
            this.Error = err;
            this.IsCanceled = canceled;
        }

        public static ImportResult Fail(Exception error)
        {
            return new ImportResult(error, false);
        }

        public static ImportResult Fail(string errorMessage)
        {
            return new ImportResult(new Exception(errorMessage), false);
        }

        public static ImportResult Ok()
        {
            return new ImportResult(null, false);
        }

        public static ImportResult Canceled()
        {
            return new ImportResult(null, true);
        }

    }
}
