/*
 * Turns payroll status codes and column header names into Norwegian display text for the import
 * screens. Status integers are compared with the EntityStatus values, and header names are
 * compared with known property names. Neither method reads or changes instance state, so they can
 * be called in any order on one shared instance.
 */
using System;

namespace Pelbenor.Platform.PayRollImport.UI.Layouts
{
    public class PayRollLayouts
    {
        /// <summary>
        /// TranslateStatus compares against these numeric values, so renumbering a member changes
        /// which label an incoming int receives.
        /// </summary>
        public enum EntityStatus
        {
            Created = 0,
            Calculated = 1,
            Approved = 2,
            Remitted = 3,
            Paid = 4,
            Recorded = 5,
            Assigned = 6,
            Rejected = 7
        }

        public PayRollLayouts()
        {

        }

        /// <summary>
        /// For example, 4 yields "Betalt". Any int outside 0 to 7, such as -1 or 8, reaches the
        /// default branch and returns an empty string rather than throwing.
        /// </summary>
        public string TranslateStatus(int status)
        {
            switch (status)
            {
                case (int)EntityStatus.Created:
                    return "Opprettet";
                case (int)EntityStatus.Calculated:
                    return "Kalkulert";
                case (int)EntityStatus.Approved:
                    return "Godkjent";
                case (int)EntityStatus.Remitted:
                    return "Remitert";
                case (int)EntityStatus.Paid:
                    return "Betalt";
                case (int)EntityStatus.Recorded:
                    return "Bokført";
                case (int)EntityStatus.Assigned:
                    return "Tildelt";
                case (int)EntityStatus.Rejected:
                    return "Avvist";
                default:
                    return "";
            }
        }

        public string TranslatePayRollHeader(string HeaderText)
        {
            switch (HeaderText)
            {
                // Both the generic key name and the payroll-specific one share a single label.
                case "ID":
                case "PayRollID":
                    return "Lønnsavregn. nr";
                case "Description":
                    return "Beskrivelse";
                case "FromDate":
                    return "Fra dato";
                case "ToDate":
                    return "Til dato";
                case "StatusMessage":
                    return "Status";
                case "JournalEntryNumber":
                    return "Web Bilagsnr";
                // This column gets an empty header on purpose, unlike unknown names, which keep
                // their own text.
                case "StatusCode":
                    return String.Empty;
                case "V3PostJournalNr":
                    return "V3 Bilagsnr";
                case "FixItObject":
                    return "Opprett ny";
                case "MapItObject":
                    return "Koble til nr.";
                case "OrgAccount":
                    return "Konto V3";
                case "MapAccount":
                    return "Konto web";
                case "MapAccountName":
                    return "Kontonavn web";
                case "LastEdit":
                    return "Sist oppd.";
                case "DoEdit":
                    return "Rediger";
                case "DoDelete":
                    return "Slett";
                // A null HeaderText matches no case and also lands here, so the method returns
                // null.
                default:
                    return HeaderText;
            }
        }
    }
}
