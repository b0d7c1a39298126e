using System;
using System.IO;
using System.Linq;
using pelbenor.edag.xml;

namespace pelbenor.edag.lps
{
    /// <summary>Kinds of message; the dialog's type choice 1 (full month) and 2 (employments only) cast to it.</summary>
    public enum MELDINGSTYPE { AMELDING = 0, INNTEKT = 1, kontrollsum = 2, INNTEKTSMELDING = 3 }

    public enum LISTTYPE { RECEIPTS, ALTINN }

    /// <summary>The kind of database row a message's log entry points at.</summary>
    public enum LOG_DBTABLE { employee = 1, employment = 2, leave = 3, trans = 4, stay = 5 }

    public enum AGATYPE { GRUNNLAG, PENSION, REFUSJ, UTL1, UTL2, UTR1 }

    public delegate void ErrorOccured(string msg, string caption);

    public delegate void InfoHandler(string msg, string caption);

    /// <summary>A problem found while building the message, which the user may choose to send anyway.</summary>
    public class ErrorInformation
    {
        public ErrorInformation(string who, string text, string caption)
        {
            this.who = who;
            this.text = text;
            this.caption = caption;
        }

        public string who, text, caption;
    }

    /// <summary>The message sent for the period before, read back from its attachment.</summary>
    public struct PreviousMessage
    {
        public CXmlEdag Msg;
        public bool InCurrentPeriod;
    }

    public class DualDate
    {
        public DateTime from, to;
    }

    /// <summary>A plain text log file, each line stamped with the time.</summary>
    public class LogWriter
    {
        private readonly string _path;

        public LogWriter(string path)
        {
            _path = path;
        }

        /// <summary>A file in the temp folder; characters a file name can't hold (as '/' in some short dates) become '-'.</summary>
        public static string GetTempFilePath(string fileName)
            => Path.Combine(Path.GetTempPath(), new string(fileName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '-' : c).ToArray()));

        public void WritePrettyHeader(string title)
        {
            string line = new string('=', title.Length + 4);
            WriteLineToFile(line + Environment.NewLine + "  " + title + Environment.NewLine + line, false);
        }

        public void WriteLineToFile(string text, bool bTimeStamp = true, bool bNewLine = true, bool bDebugOut = false)
        {
            string line = (bTimeStamp ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") : "") + text + (bNewLine ? Environment.NewLine : "");
            File.AppendAllText(_path, line);
            if (bDebugOut)
                System.Diagnostics.Debug.Write(line);
        }
    }
}
