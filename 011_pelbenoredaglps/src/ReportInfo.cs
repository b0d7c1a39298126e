/*
 * Collects payment details for one reporting month from the message log. SetupInfo fetches the
 * year's valid receipts and keeps only the rows for the asked month. It then hands them to
 * LoadData, which opens the attachment of the first qualifying receipt and copies its KIDs, due
 * date, bank account and period totals into fields. The Get methods only read those fields, so
 * they return cleared or earlier values until SetupInfo has run and returned true. The totals are
 * added with +=, so they rely on SetupInfo clearing them first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using pelbenor.edag.data;
using pelbenor.edag.retur;

namespace pelbenor.edag.lps
{
    public class ReportInfo
    {
        /// <summary>
        /// Receipt rows for the asked year, narrowed to the asked month by SetupInfo and then read
        /// by LoadData.
        /// </summary>
        private DataTable  m_returns;
        private decimal    m_sumAga      = 0;
        private decimal    m_sumFtrekk   = 0;
        private decimal    m_sumFinans   = 0;
        private decimal    m_sumUtlegg   = 0;
        private string     m_KIDAga      = String.Empty;
        private string     m_KIDFtrekk   = String.Empty;
        private string     m_KIDFinans   = String.Empty;
        private string     m_KIDUtlegg   = String.Empty;
        private string     m_BankAccount = String.Empty;
        private DateTime   m_fDato;
        private string     m_MeldingsID  = String.Empty;
        private string     m_period      = String.Empty;
        private int        m_askedYear   = 0;
        private int        m_askedMonth  = 0;

        public ReportInfo()
        {
            pClear();
        }

        /// <summary>
        /// Resets the message id, KIDs, sums, bank account and due date. m_period, the asked month
        /// and year, and m_returns are left as they were, so GetPeriod can still return the period
        /// from an earlier call.
        /// </summary>
        private void pClear()
        {
            m_MeldingsID = String.Empty;
            m_sumAga     = 0;
            m_sumFtrekk  = 0;
            m_sumUtlegg  = 0;
            m_KIDAga     = String.Empty;
            m_KIDFtrekk  = String.Empty;
            m_KIDFinans  = String.Empty;
            m_KIDUtlegg  = String.Empty;
            m_sumFinans  = 0;
            m_BankAccount= "";
            m_fDato      = DateTime.MinValue;
        }

        public bool SetupInfo(int month, int year)
        {
            pClear();
            m_askedMonth = month;
            m_askedYear  = year;
            m_returns = new MessageLog().GetValidReceiptList(year, false);
            // remove all other months
            List<DataRow> deleteList = new List<DataRow>();
            if (m_returns.ContainsData())
            {
                foreach (DataRow row in m_returns.Rows)
                {
                    if (row["period"].GetSafeInt() != month)
                    {
                        deleteList.Add(row);
                    }
                }
            }
            // Rows are collected first and removed afterwards because removing from Rows while
            // enumerating it throws InvalidOperationException.
            foreach (DataRow row in deleteList)
            {
                m_returns.Rows.Remove(row);
            }
            if (m_returns.ContainsData())
            {
                LoadData();
                // True only when LoadData loaded an attachment with Mottak entries. If the month
                // has rows but none qualifies, or the load fails, the result is false.
                return m_MeldingsID != String.Empty;
            }
            return false;
        }

        public string GetKIDAGA()
        {
            return m_KIDAga;
        }

        public string GetKIDFtrekk()
        {
            return m_KIDFtrekk;
        }

        public string GetKIDFinance()
        {
            return m_KIDFinans;

        }

        public string GetKIDUtlegg()
        {
            return m_KIDUtlegg;

        }

        public string GetBankAccount()
        {
            return m_BankAccount;

        }

        public decimal GetFinanceTaxAmount()
        {
            return m_sumFinans;

        }

        public decimal GetUtleggAmount()
        {
            return m_sumUtlegg;

        }

        public decimal GetFTrekkAmount()
        {
            return m_sumFtrekk;

        }

        public decimal GetAgaAmount()
        {
            return m_sumAga;

        }

        public DateTime GetForfallsdato()
        {
            return m_fDato;

        }

        public string GetForfallsdatoFormatted()
        {
            // Zero-padded day.month.year. When nothing was loaded, m_fDato is still
            // DateTime.MinValue, which formats as 01.01.0001.
            return $"{m_fDato.Day:D2}.{m_fDato.Month:D2}.{m_fDato.Year:D4}";

        }

        public string GetMeldingsId()
        {
            return m_MeldingsID;

        }

        public string GetPeriod()
        {
            return m_period;
        }

        private void LoadData()
        {
            if (m_returns.ContainsData())
            {
                foreach (DataRow row in m_returns.Rows)
                {
                    // A row qualifies only with a positive receipt id and an edagstatus below 4.
                    // Rows that fail this test are skipped without stopping the loop.
                    if (row["receiptid"]!= null && row["receiptid"].GetSafeInt() > 0 && row["edagstatus"].GetSafeInt() < 4)
                    {
                        try
                        {
                            Loader loader = new Loader();
                            bool loaded = loader.LoadAttachment(row["receiptid"].GetSafeInt());
                            if (loaded && loader.edagXml!=null && loader.edagXml.Mottak!=null)
                            {
                                // Set as soon as the attachment has Mottak entries, even if none
                                // of them matches the asked month. For example, id 42 followed by
                                // prefix A gives 42A.
                                m_MeldingsID = $"{row["id"].GetSafeInt()}{row["prefix"].ts()}";
                                foreach (Mottak mottak in loader.edagXml.Mottak)
                                {
                                    // Compares against the month text built from a four-digit
                                    // year, a hyphen and a two-digit month, so month 3 must appear
                                    // with -03 after the year.
                                    if (mottak.kalendermaaned.Equals($"{m_askedYear:D4}-{m_askedMonth:D2}"))
                                    {
                                        m_period = mottak.kalendermaaned;
                                        // When several entries match, the last one with payment
                                        // information decides the KIDs, due date and account. The
                                        // sums below add up across all matching entries.
                                        if (mottak.innbetalingsinformasjon!=null)
                                        {
                                            m_KIDAga      = mottak.innbetalingsinformasjon.kidForArbeidsgiveravgift;
                                            m_KIDFtrekk   = mottak.innbetalingsinformasjon.kidForForskuddstrekk;
                                            m_KIDFinans   = mottak.innbetalingsinformasjon.kidForFinansskattLoenn;
                                            m_KIDUtlegg   = mottak.innbetalingsinformasjon.kidForUtleggstrekk;
                                            m_fDato       = mottak.innbetalingsinformasjon.forfallsdato;
                                            m_BankAccount = mottak.innbetalingsinformasjon.kontonummer;
                                        }
                                        if (mottak.mottattPeriode!=null && mottak.mottattPeriode.mottattAvgiftOgTrekkTotalt!=null)
                                        {
                                            m_sumAga    += mottak.mottattPeriode.mottattAvgiftOgTrekkTotalt.sumArbeidsgiveravgift.GetSafeDecimal(true);
                                            m_sumFtrekk += mottak.mottattPeriode.mottattAvgiftOgTrekkTotalt.sumForskuddstrekk.GetSafeDecimal(true);
                                            m_sumFinans += mottak.mottattPeriode.mottattAvgiftOgTrekkTotalt.sumFinansskattLoenn.GetSafeDecimal(true);
                                            m_sumUtlegg += mottak.mottattPeriode.mottattAvgiftOgTrekkTotalt.sumUtleggstrekk.GetSafeDecimal(true);
                                        }
                                    }
                                }
                            }

                            // Stops after the first qualifying row whether or not its attachment
                            // loaded, so later receipts for the month are never read.
                            break;
                        }
                        catch (Exception)
                        {
                            // A failure while loading also ends the loop silently, keeping
                            // whatever fields were set before the exception.
                            break;
                        }
                    }
                }
            }
        }
    }
}
