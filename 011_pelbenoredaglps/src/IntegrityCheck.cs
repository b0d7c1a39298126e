/*
 * Validates a parsed a-melding delivery held in m_edag.m_lev and builds an HTML-formatted error
 * report from the results. The constructor reads the year and month from kalendermaaned and
 * creates a Job, which the transaction checks query. Each public Check method returns true when
 * its area passes and records messages as it goes. CheckSums writes to the m_oppgave holder, and
 * CheckAllEmployees writes to the m_errorstring fields of the recipients and employments it visits
 * and collects failing recipients in m_inntekstsmottakere. CheckTaxdrawSettingOnTranses and
 * CheckTranses append to m_internalErrorstring, and ErrorText, read after the checks, joins these
 * stores with a fresh organisation-number check. Apart from the recipient list, which
 * CheckAllEmployees recreates, these stores are only appended to, so running a check twice repeats
 * its messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using pelbenor.edag.xml;
using pelbenor.edag.data;
using System.Windows;

namespace pelbenor.edag.lps
{
    class IntegrityCheck
    {
        /// <summary>
        /// Employment checks for a missing avloenningstype apply only while the Job's year is below
        /// this value, so from 2018 on a missing type raises no message.
        /// </summary>
        const int STOP_AVLONNINGSTTYPECHECK = 2018; // Dette kan vi nok stoppe ved 2018

        /// <summary>
        /// Layout name passed to every layhandler lookup made through GetLayoutString.
        /// </summary>
        const string c_layname = "a-ordning";
        /// <summary>
        /// Format templates that wrap one message argument in HTML: p_red for error lines, p for
        /// the per-employment label and h3 for section headings.
        /// </summary>
        const string p_red = @"<p class='status_text_avvist'>{0}</p>";
        const string p = @"<p class='status_label'>{0}</p>";
        const string h3 = "<h3>{0}</h3>";
        /// <summary>
        /// Job built from the delivery's month and year; CheckTranses and
        /// CheckTaxdrawSettingOnTranses query it, and CheckAllEmployees reads its year.
        /// </summary>
        Job m_data;
        private CXmlEdag m_edag;
        /// <summary>
        /// Collects headed message blocks from the transaction checks, joined by newlines in
        /// AddErrorString; ErrorText places it after the employee section.
        /// </summary>
        private string m_internalErrorstring;
        /// <summary>
        /// Recipients that got at least one message in the last CheckAllEmployees run; null until
        /// that method runs, which ErrorText tolerates.
        /// </summary>
        private List<InntektsMottaker> m_inntekstsmottakere;
        /// <summary>
        /// Holder for delivery-level messages from CheckSums, created there on first use; ErrorText
        /// puts its text first.
        /// </summary>
        Oppgave m_oppgave;

        public bool bCreateLogText { get; set; }

        /// <summary>
        /// Splits kalendermaaned on '-' and takes the first part as year and the second as month,
        /// so "2018-03" gives year 2018 and month 3. A value without a dash makes the index [1]
        /// throw, and a non-numeric part makes Convert.ToInt32 throw a FormatException, so
        /// construction fails for a malformed period.
        /// </summary>
        public IntegrityCheck(CXmlEdag edag)
        {
            m_edag = edag;
            m_internalErrorstring = "";
            int month = Convert.ToInt32(m_edag.m_lev.kalendermaaned.Split('-')[1]);
            int year = Convert.ToInt32(m_edag.m_lev.kalendermaaned.Split('-')[0]);
            m_data = new Job(month, year, null);
        }

        /// <summary>
        /// Builds the report in a fixed order: the delivery-level sum message, then one block per
        /// flagged recipient, then the transaction messages, then organisation-number errors. Each
        /// recipient block has an h3 heading with employee number and name and the recipient's own
        /// messages in a red paragraph. For each employment that has messages, the block also holds
        /// a label with the employment ID followed by those messages. The null-conditional
        /// operators let a recipient without identifiserendeInformasjon still produce a heading,
        /// with empty fields.
        /// </summary>
        public string ErrorText
        {
            get
            {
                string str = "";
                if (m_oppgave != null && m_oppgave.m_errorstring != null)
                {
                    str += m_oppgave.m_errorstring;
                }

                if (m_inntekstsmottakere != null)
                {
                    foreach (var mottaker in m_inntekstsmottakere)
                    {

                        // Separates recipient blocks with a line break, but only once something is
                        // already in the report, so the first block doesn't start with an empty
                        // line.
                        if (str.Length > 0)
                        {
                            str += "<br/>";
                        }

                        str += string.Format(h3, string.Format(GetLayoutString("s_pos", "Ansattnummer: {0}, {1}"), mottaker.identifiserendeInformasjon?.ansattnummer, mottaker.identifiserendeInformasjon?.navn));
                        str += string.Format(p_red, mottaker.m_errorstring);
                        if (mottaker.arbeidsforhold != null)
                        {
                            foreach (var arbeidsford in mottaker.arbeidsforhold)
                            {
                                // Employments without messages are left out, so a recipient
                                // flagged only for its own fields shows no employment labels.
                                if (arbeidsford.m_errorstring != null)
                                {
                                    str += string.Format(p, string.Format(GetLayoutString("s_errPos", "Feil på stilling, ID: {0}"), arbeidsford.arbeidsforholdId));
                                    str += arbeidsford.m_errorstring;
                                }
                            }
                        }

                    }
                }

                // The break is added even when there are no transaction messages, so the report
                // ends with at least one <br/> in every case.
                str += "<br/>" + m_internalErrorstring;

                // Recomputed on every read rather than stored, so this part reflects the delivery
                // at read time and doesn't depend on CheckVirksomheter having run.
                string virksomhetsIdent = CheckVirksomhetsIdent();

                if (!string.IsNullOrEmpty(virksomhetsIdent))
                {
                    str += "<br/><br/>" + virksomhetsIdent;
                }

                return str;
            }
        }

        /// <summary>
        /// Walks every virksomhet and adds one red paragraph per business whose norskIdentifikator
        /// is empty or not exactly nine characters long. Returns an empty string when all pass or
        /// the business list is null. It decides the same cases as CheckVirksomheter but yields
        /// text instead of a flag.
        /// </summary>
        private string CheckVirksomhetsIdent()
        {
            string err = "";

            if (m_edag.m_lev.oppgave.virksomhet != null)
            {
                foreach (var virksomhet in m_edag.m_lev.oppgave.virksomhet)
                {
                    if (string.IsNullOrEmpty(virksomhet.norskIdentifikator))
                    {
                        // This text has no placeholder, so GetLayoutString is told to expect zero
                        // parameters and accepts any layout text.
                        AddErrorString(ref err, string.Format(p_red, GetLayoutString("s_missingOrgNO", "Manglende organisasjonsnummer i a-meldingen. Er lokaliseringer registrert med organisasjonsnummer?", 2, 0)));
                    }
                    else if (virksomhet.norskIdentifikator.Length != 9)
                    {
                        // Here the layout text must contain {0}, which receives the rejected
                        // identifier so the user sees the value that failed the length test.
                        AddErrorString(ref err, string.Format(p_red, string.Format(GetLayoutString("s_invalidOrgno", "Manglende organisasjonsnummer i a-meldingen. Er lokaliseringen registrert med organisasjonsnummer? ({0})", 2, 1), virksomhet.norskIdentifikator)));
                    }
                }
            }


            return err;
        }

        /// <summary>
        /// Returns false if any business lacks a norskIdentifikator or has one whose length isn't
        /// nine, the same cases CheckVirksomhetsIdent reports; it writes no messages itself. A null
        /// business list counts as passing.
        /// </summary>
        public bool CheckVirksomheter()
        {

            bool ok = true;

            if (m_edag.m_lev.oppgave.virksomhet != null)
            {
                foreach (var virksomhet in m_edag.m_lev.oppgave.virksomhet)
                {
                    if (string.IsNullOrEmpty(virksomhet.norskIdentifikator))
                    {
                        ok = false;
                    }
                    else if (virksomhet.norskIdentifikator.Length != 9)
                    {
                        ok = false;
                    }
                }
            }

            return ok;
        }


        /// <summary>
        /// Asks the Job for pay types whose tax-deduction setting disagrees with the a-melding
        /// settings for the delivery's month. Each one is listed as a red line under a Skattetrekk
        /// heading. Returns false when rows come back. An exception thrown by the query or the
        /// formatting is caught and leaves the result true.
        /// </summary>
        public bool CheckTaxdrawSettingOnTranses()
        {
            bool ok = true;
            try
            {
                DataTable dt = m_data.CheckForIncorrectTaxdrawOnTranstypes(m_edag.m_lev.kalendermaaned.Split('-')[1].GetSafeInt());

                if (dt.ContainsData())
                {

                    AddErrorString(ref m_internalErrorstring, string.Format(h3, "Skattetrekk:"));

                    foreach (DataRow row in dt.Rows)
                    {
                        // Each row supplies the pay type's id and typename columns to the message.
                        AddErrorString(ref m_internalErrorstring, string.Format(p_red, "&#x261B; Lønnsart nr: " + row["id"]?.ToString() + ", " + row["typename"]?.ToString() + " er merket med skattetrekk på lønnsart, men ikke trekkplikt i a-melding"));
                    }

                    return false;
                }
            }
            catch
            {

            }


            return ok;
        }

        /// <summary>
        /// Appends errToAdd to err, separated by Environment.NewLine, and assigns directly when err
        /// is null or empty, so the text never starts with a separator. Taking err by ref lets one
        /// helper write to fields of this class and of the data objects alike, such as
        /// inn.m_errorstring.
        /// </summary>
        private void AddErrorString(ref string err, string errToAdd)
        {
            if (err == null || err.Length == 0)
            {
                err = errToAdd;
            }
            else
            {
                err += Environment.NewLine + errToAdd;
            }
        }
        /// <summary>
        /// Fetches the layout text for key val and falls back to def when that text lacks a
        /// placeholder from {0} up to {parameters-1}. With parameters = 1, a layout text of
        /// "Ansattnummer {0}" is used, while "Ansattnummer" makes the method return def, so the
        /// later string.Format doesn't drop its argument. With parameters = 0 the loop doesn't run
        /// and the layout text is returned as is. The test only looks for "{" followed by the
        /// digit, so "{0:N}" also counts.
        /// </summary>
        private static string GetLayoutString(string val, string def, int col = 2, int parameters = 1)
        {
            string s = layhandler.GetLayoutString(c_layname, val, def, 1, col, "latCtrls");
            for (int i = 0; i < parameters; i++)
            {
                if (!s.Contains("{" + i))
                {
                    return def;
                }
            }
            return s;
        }

        /// <summary>
        /// Rebuilds m_inntekstsmottakere and checks every income recipient of every business:
        /// Svalbard residency, identity fields, each employment and each leave period. Messages go
        /// to the recipient's or employment's own m_errorstring, and a recipient that gets at least
        /// one message is added to the list. Returns true only when the list ends empty. An
        /// exception shows a message box and returns false, keeping the recipients collected so
        /// far.
        /// </summary>
        public bool CheckAllEmployees()
        {

            m_inntekstsmottakere = new List<InntektsMottaker>();

            try
            {
                bool hasErrors;
                // Finn hvilke ansatte som har feil
                if (m_edag.m_lev.oppgave.virksomhet != null)
                {
                    foreach (var virk in m_edag.m_lev.oppgave.virksomhet)
                    {
                        if (virk.inntektsmottaker != null)
                        {
                            foreach (var inn in virk.inntektsmottaker)
                            {
                                // Reset per recipient, so hasErrors reflects only the messages
                                // added for this recipient.
                                hasErrors = false;

                                // Sjekk Svalbard først
                                if (!SvalbardJanMayenOK(inn))
                                {
                                    hasErrors = true;
                                    AddErrorString(ref inn.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_svalbardMissing", "Ansatt har lønn for arbeid på Svalbard eller Jan Mayen, og det mangler oppholdsinformasjon ({0})"), inn.identifiserendeInformasjon?.ansattnummer)));
                                }

                                // Recipients are matched on ansattnummer against those already
                                // flagged, and a match skips all remaining checks and the add.
                                // Such a later duplicate keeps at most the Svalbard message on its
                                // own m_errorstring, which ErrorText doesn't show because the
                                // recipient isn't in the list. Two recipients without
                                // identifiserendeInformasjon compare null == null, so the second
                                // of them is skipped as well.
                                if (!m_inntekstsmottakere.Exists(x => x.identifiserendeInformasjon?.ansattnummer == inn.identifiserendeInformasjon?.ansattnummer))
                                {

                                    if (inn.identifiserendeInformasjon == null)
                                    {
                                        hasErrors = true;
                                        // Uses norskIdentifikator in the message, since there is
                                        // no employee number to show.
                                        AddErrorString(ref inn.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_identinfoMissing", "Mangler identifiserende informasjon {0}"), inn.norskIdentifikator)));
                                    }

                                    // The birth date is checked only when identifiserendeInformasjon
                                    // is present.
                                    else if (!inn.identifiserendeInformasjon.foedselsdatoSpecified)
                                    {
                                        hasErrors = true;
                                        AddErrorString(ref inn.m_errorstring, string.Format(p_red, "&#x261B;" + GetLayoutString("s_fnrMissing", "Fødselsdato mangler", 2, 0)));
                                    }
                                    // A recipient without a Norwegian number must instead have a
                                    // non-blank international identifier and a two-character
                                    // country code. Each missing piece gives its own message, so
                                    // both can appear. When a Norwegian number is present, only
                                    // its length is checked, and it must be 11.
                                    if (inn.norskIdentifikator == null || inn.norskIdentifikator.Trim().Equals(""))
                                    {
                                        // The ?. yields null when internasjonalIdentifikator
                                        // itself is missing, so that case is reported too, and the
                                        // Trim runs only once the identifier is known to be
                                        // non-null.
                                        if (inn.internasjonalIdentifikator?.identifikator == null || inn.internasjonalIdentifikator.identifikator.Trim().Length == 0)
                                        {
                                            AddErrorString(ref inn.m_errorstring, string.Format(p_red, "&#x261B;" + GetLayoutString("s_pnrMissing", "Personnummer og internasjonal identifikator mangler", 2, 0)));
                                            hasErrors = true;
                                        }
                                        if (inn.internasjonalIdentifikator?.land == null || inn.internasjonalIdentifikator.land.Length != 2)
                                        {
                                            AddErrorString(ref inn.m_errorstring, string.Format(p_red, "&#x261B;" + GetLayoutString("s_pnrInterMissing", "Personnummer og internasjonal land mangler, eller er feil", 2, 0)));
                                            hasErrors = true;
                                        }
                                    }
                                    else if (inn.norskIdentifikator.Length != 11)
                                    {
                                        AddErrorString(ref inn.m_errorstring, string.Format(p_red, "&#x261B;" + GetLayoutString("s_pnrLength", "Personnummer har feil lendgde", 2, 0)));
                                        hasErrors = true;
                                    }
                                    if (inn.arbeidsforhold != null)
                                    {
                                        foreach (var arb in inn.arbeidsforhold)
                                        {
                                            // A missing type is reported and the type-specific
                                            // checks are skipped; the leave periods below are
                                            // still checked.
                                            if (arb.typeArbeidsforhold == null)
                                            {
                                                hasErrors = true;
                                                AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_atypeMissing", "Arbeidsforholdstype mangler({0})"), arb.arbeidsforholdId)));
                                            }
                                            else if (!arb.typeArbeidsforhold.Equals("pensjonOgAndreTyperYtelserUtenAnsettelsesforhold"))
                                            {
                                                // Pension and other benefit lines without employment
                                                // skip every check in this block.
                                                if (arb.avloenningstype == null && m_data.year < STOP_AVLONNINGSTTYPECHECK)
                                                {
                                                    hasErrors = true;
                                                    AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_avlonn", "Det mangler avlønningstype({0})"), arb.arbeidsforholdId)));
                                                }
                                                // default(DateTime) counts as missing even when
                                                // startdatoSpecified is true. The end-date
                                                // comparison runs only when a start date exists, so
                                                // an end date alone is never compared.
                                                if (!arb.startdatoSpecified || arb.startdato.Equals(default(DateTime)))
                                                {
                                                    hasErrors = true;
                                                    AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_startMissing", "Manglende startdato({0})"), arb.arbeidsforholdId)));
                                                }
                                                else if (arb.sluttdatoSpecified && arb.sluttdato < arb.startdato)
                                                {
                                                    hasErrors = true;
                                                    AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_errEndDate", "Sluttdato er tidligere enn startdato({0})"), arb.arbeidsforholdId)));
                                                }
                                                if (arb.avloenningstype == null && m_data.year < STOP_AVLONNINGSTTYPECHECK)
                                                {
                                                    hasErrors = true;
                                                    AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_avlMissing", "Avlønningstype mangler({0})"), arb.arbeidsforholdId)));
                                                }
                                                // Maritime employments need a fartoey block with
                                                // skipsregister, skipstype and fartsomraade all
                                                // non-empty. Each empty field gives its own message,
                                                // but a missing block gives one message and skips
                                                // the field tests.
                                                if (arb.typeArbeidsforhold.Equals("maritimtArbeidsforhold"))
                                                {
                                                    if (arb.fartoey == null)
                                                    {
                                                        AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_fartoyMissing", "Informasjon om fartøy og skip mangler({0})"), arb.arbeidsforholdId)));
                                                        hasErrors = true;
                                                    }
                                                    else
                                                    {

                                                        if (string.IsNullOrEmpty(arb.fartoey.skipsregister))
                                                        {
                                                            AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_shipregister", "Informasjon om skipsregister mangler({0})"), arb.arbeidsforholdId)));
                                                            hasErrors = true;
                                                        }
                                                        if (string.IsNullOrEmpty(arb.fartoey.skipstype))
                                                        {
                                                            AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_shiptype", "Informasjon om skipstype mangler({0})"), arb.arbeidsforholdId)));
                                                            hasErrors = true;
                                                        }
                                                        if (string.IsNullOrEmpty(arb.fartoey.fartsomraade))
                                                        {
                                                            AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_fartsomraade", "Informasjon om fartsområde mangler({0})"), arb.arbeidsforholdId)));
                                                            hasErrors = true;
                                                        }
                                                    }
                                                }
                                                // Employments of type
                                                // frilanserOppdragstakerHonorarPersonerMm skip the
                                                // working-time, position and pay-change checks
                                                // below; every other non-pension type gets them.
                                                if (!arb.typeArbeidsforhold.Equals("frilanserOppdragstakerHonorarPersonerMm"))
                                                {
                                                    if (arb.arbeidstidsordning == null)
                                                    {
                                                        hasErrors = true;
                                                        AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_timMissing", "Arbeidstidsordning mangler({0})"), arb.arbeidsforholdId)));
                                                    }
                                                    // A value of 0 also fails the 20–40 range test
                                                    // below, so it gives two messages; 37.5 passes both
                                                    // tests, while 45 fails only the range test.
                                                    if (arb.antallTimerPerUkeSomEnFullStillingTilsvarer == 0)
                                                    {
                                                        hasErrors = true;
                                                        AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_numWeekMissing", "Antall timer pr uke mangler({0})"), arb.arbeidsforholdId)));
                                                    }
                                                    // Applies when no date of the last change in
                                                    // position percentage is given and the percentage is
                                                    // anything other than 100, so a full position needs
                                                    // no date. Ordinary and maritime employments get a
                                                    // firm message and other types a softer one, but
                                                    // both count as errors.
                                                    if (!arb.sisteDatoForStillingsprosentendringSpecified && arb.stillingsprosent != 100)
                                                    {
                                                        if (arb.typeArbeidsforhold == "ordinaertArbeidsforhold" || arb.typeArbeidsforhold == "maritimtArbeidsforhold")
                                                        {
                                                            hasErrors = true;
                                                            AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_chPerc", "Mangler dato sist endret stillingsprosent({0})"), arb.arbeidsforholdId)));
                                                        }
                                                        else
                                                        {
                                                            hasErrors = true;
                                                            AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_chPerc_might", "Det er mulig at sist endret stillingsprosent mangler({0})"), arb.arbeidsforholdId)));
                                                        }
                                                    }
                                                    // The bounds themselves are valid: 20 and 40 pass,
                                                    // while 19 and 41 are flagged. The message is worded
                                                    // as a possible mistake but still marks the
                                                    // recipient as failed.
                                                    if (arb.antallTimerPerUkeSomEnFullStillingTilsvarer < 20 || arb.antallTimerPerUkeSomEnFullStillingTilsvarer > 40)
                                                    {
                                                        hasErrors = true;
                                                        AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_hourPw", "Det kan være oppgitt feil i antall timer som full stilling tilsvarer({0})"), arb.arbeidsforholdId)));
                                                    }
                                                    // As with the start date, default(DateTime) is
                                                    // treated as absent.
                                                    if (!arb.sisteLoennsendringsdatoSpecified || arb.sisteLoennsendringsdato.Equals(default(DateTime)))
                                                    {
                                                        hasErrors = true;
                                                        AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_payChangeD", "Siste lønnsendringsdato mangler ({0})"), arb.arbeidsforholdId)));
                                                    }
                                                    // The occupation code must be exactly seven
                                                    // characters long; only its length is checked.
                                                    if (arb.yrke == null || (arb.yrke.Length != 7))
                                                    {
                                                        hasErrors = true;
                                                        AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_codeErr", "Feil lengde i stillingskode ({0})"), arb.arbeidsforholdId)));
                                                    }
                                                }
                                            }
                                            // Leave periods are checked for every employment,
                                            // including pension lines and those with a missing
                                            // type, and their messages go on the employment's
                                            // m_errorstring.
                                            if (arb.permisjon != null)
                                            {
                                                foreach (Permisjon perm in arb.permisjon)
                                                {
                                                    // A leave start is compared with arb.startdato even
                                                    // when the employment's own start wasn't specified;
                                                    // that value is then default(DateTime), so no leave
                                                    // start is earlier and nothing is reported.
                                                    if (!perm.startdatoSpecified)
                                                    {
                                                        hasErrors = true;
                                                        AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_permStart", "Startdato for permisjon (ID:{0}) er ikke oppgitt"), perm.permisjonId)));
                                                    }
                                                    else if (perm.startdato < arb.startdato)
                                                    {
                                                        hasErrors = true;
                                                        AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_permInconsistentDates", "Startdato for permisjon (ID:{0}) er før stillingens startdato."), perm.permisjonId)));
                                                    }
                                                    // Compared only when both end dates are given, so an
                                                    // open-ended employment or leave never fails this
                                                    // test.
                                                    if (perm.sluttdatoSpecified && arb.sluttdatoSpecified && (perm.sluttdato > arb.sluttdato))
                                                    {
                                                        hasErrors = true;
                                                        AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_permEnd", "Sluttdato for permisjon (ID:{0}) er etter at stillingen er avsluttet"), perm.permisjonId)));
                                                    }

                                                    // Needs both leave dates; a leave with only one of
                                                    // them can't fail this ordering test.
                                                    if (perm.sluttdatoSpecified && perm.startdatoSpecified)
                                                    {
                                                        if (perm.sluttdato < perm.startdato)
                                                        {
                                                            hasErrors = true;
                                                            AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_permissionsInconsistentDatesCross", "Sluttdato for permisjon ({0}) er tidligere enn startdato for permisjon"), perm.permisjonId)));
                                                        }
                                                    }
                                                    if (perm.beskrivelse == null || perm.beskrivelse.Length == 0)
                                                    {
                                                        hasErrors = true;
                                                        AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_permDescMissing", "Beskrivelse for (ID:{0}) mangler"), perm.permisjonId)));
                                                    }
                                                    else
                                                    {
                                                        // The year comes from the first four characters of
                                                        // kalendermaaned. If they don't parse, TryParse
                                                        // leaves year at 0, so the 2018 rule below doesn't
                                                        // apply and AllowedPerms is asked for year 0.
                                                        int year = 0;
                                                        int.TryParse(m_edag.m_lev.kalendermaaned.Substring(0, 4), out year);

                                                        // The allowed descriptions are the Values of the
                                                        // dictionary that ExportRunner.AllowedPerms returns
                                                        // for that year; the messages also list them so the
                                                        // user sees the valid choices.
                                                        var allowedPerms = ExportRunner.AllowedPerms(year).Values.ToList<string>();

                                                        // From 2018 on, the description "permisjon" is
                                                        // rejected with its own message whether or not the
                                                        // year's list contains it; otherwise any description
                                                        // outside the list is rejected. Both messages use
                                                        // the key s_permDesc2018 and take the ID, the
                                                        // allowed list and the description as {0}, {1} and
                                                        // {2}.
                                                        if (year > 2017 && perm.beskrivelse.Equals("permisjon"))
                                                        {
                                                            hasErrors = true;
                                                            AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_permDesc2018", "Beskrivelse ({2}) for permisjon (ID:{0}) er ugyldig f.o.m. 2018. Gyldige verdier er {1}"), perm.permisjonId, string.Join(",", allowedPerms.ToArray()), perm.beskrivelse)));

                                                        }
                                                        else if (!allowedPerms.Contains(perm.beskrivelse))
                                                        {
                                                            hasErrors = true;
                                                            AddErrorString(ref arb.m_errorstring, string.Format(p_red, "&#x261B;" + string.Format(GetLayoutString("s_permDesc2018", "Beskrivelse ({2}) for permisjon (ID:{0}) er ugyldig. Gyldige verdier er {1}"), perm.permisjonId, string.Join(",", allowedPerms.ToArray()), perm.beskrivelse)));
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                    // Only recipients that gained a message in this pass are
                                    // collected; the Exists test above depends on this list
                                    // holding only flagged recipients.
                                    if (hasErrors)
                                    {
                                        m_inntekstsmottakere.Add(inn);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Adds the inner exception's message when there is one; the caption differs by a
                // leading asterisk, so the two cases can be told apart.
                if (e.InnerException != null)
                {
                    MessageBox.Show(e.Message + ":" + e.InnerException.Message, "*CheckALLEMP");
                }
                else
                {
                    MessageBox.Show(e.Message, "CheckALLEMP");
                }
                return false;
            }
            return (m_inntekstsmottakere.Count == 0);
        }

        /// <summary>
        /// A recipient passes unless it has Svalbard or Jan Mayen income lines, not counting
        /// holiday pay, and also lacks residency information. A recipient with such income and a
        /// non-null oppholdPaaSvalbardJanMayenOgBilandene passes, as does one whose only lines
        /// there are holiday pay.
        /// </summary>
        private bool SvalbardJanMayenOK(InntektsMottaker inn)

        {
            // Result er false hvis denne finner tranes, men mangler inorgnasjon
            if (!HasSvalbardOrJanMayenTranses(inn))
            {
                return true;
            }

            if (!HasSvalbardInfo(inn))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when any income line has skatteOgAvgiftsregel "svalbard" or
        /// "janMayenOgBilandene", matched exactly and case-sensitively. Unless bIncludeFeriepenger
        /// is set, a line whose loennsinntekt description is "feriepenger" doesn't count, while
        /// lines without loennsinntekt always count. For example, a Svalbard holiday-pay line plus
        /// another Svalbard wage line gives true, and the holiday-pay line alone gives false.
        /// </summary>
        private bool HasSvalbardOrJanMayenTranses(InntektsMottaker mot, bool bIncludeFeriepenger = false)
        {
            if (mot.inntekt == null)
            {
                return false;
            }

            bool bHasTranses = false;

            foreach (var inn in mot.inntekt)
            {
                if (!string.IsNullOrEmpty(inn.skatteOgAvgiftsregel))
                {

                    if (inn.skatteOgAvgiftsregel.Equals("svalbard") || inn.skatteOgAvgiftsregel.Equals("janMayenOgBilandene"))
                    {

                        if (!bIncludeFeriepenger)
                        {
                            if (inn.loennsinntekt != null)
                            {
                                // The conditional keeps bHasTranses as it was, so a holiday-pay
                                // line neither sets nor clears a result found on another line.
                                if (inn.loennsinntekt.beskrivelse.Equals("feriepenger"))

                                    bHasTranses = bHasTranses ? bHasTranses : false;
                                else
                                    bHasTranses = true;

                            }
                            else
                                bHasTranses = true;
                        }
                        else
                        {
                            bHasTranses = true;
                        }
                    }
                }
            }
            return bHasTranses;
        }

        /// <summary>
        /// Only the presence of the residency block is tested, not its contents.
        /// </summary>
        private bool HasSvalbardInfo(InntektsMottaker mot)
        {
            if (mot.oppholdPaaSvalbardJanMayenOgBilandene != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs up to three Job queries for the delivery's period and lists what they return under
        /// headings in m_internalErrorstring. They cover pay types lacking a-melding information
        /// for the month, unreported transactions for the month, and unreported transactions for
        /// the previous year. Returns false if any query reports rows. The month query for
        /// unreported transactions is skipped for 2014, and the previous-year query for 2015.
        /// </summary>
        public bool CheckTranses()
        {
            DataTable dt;
            bool bFirst = false;
            string[] period = m_edag.m_lev.kalendermaaned.Split('-');
            int year = 0;
            int month = 0;
            bool ok = true;

            month = period[1].GetSafeInt();
            year = period[0].GetSafeInt();

            // dt is filled through out here and then reused by ref in the later calls.
            if (m_data.CheckPaymentTypes(month, out dt))
            {
                AddErrorString(ref m_internalErrorstring, string.Format(h3, "Lønnsarter:"));

                foreach (DataRow row in dt.Rows)
                {
                    AddErrorString(ref m_internalErrorstring, string.Format(p_red, "&#x261B; Lønnsart nr: " + row["id"]?.ToString() + ", " + row["typename"]?.ToString() + " ser ut til å mangle A-meldingsinformasjon"));
                }
                ok = false;
            }

            if (year != 2014)
            {
                if (m_data.CheckForUnreportedTranses(month, ref dt))
                {
                    // bFirst makes the two unreported-transaction sections share one heading,
                    // written by whichever section reports first.
                    if (!bFirst)
                    {
                        bFirst = true;
                        AddErrorString(ref m_internalErrorstring, string.Format(h3, "Ikke rapporterte transaksjoner:"));
                    }


                    string format = "Fant {0} transaksjoner i periode {1}/{2} som ikke er rapportert";

                    foreach (DataRow row in dt.Rows)
                    {
                        // The first three columns of each row fill the format, so a row (4, 3,
                        // 2017) gives "Fant 4 transaksjoner i periode 3/2017 som ikke er
                        // rapportert".
                        AddErrorString(ref m_internalErrorstring, string.Format(p_red, "&#x261B;" + string.Format(format, row[0], row[1], row[2])));
                    }
                    ok = false;
                }
            }

            if (year != 2015)
            {
                // For a 2017 delivery this asks about 2016.
                if (m_data.CheckForUnreportedTransesYear(year - 1, ref dt))
                {
                    if (!bFirst)
                    {
                        bFirst = true;
                        AddErrorString(ref m_internalErrorstring, string.Format(h3, "Ikke rapporterte transaksjoner:"));
                    }


                    string format = "Fant {0} transaksjoner i periode {1}/{2} som ikke er rapportert";

                    foreach (DataRow row in dt.Rows)
                    {
                        AddErrorString(ref m_internalErrorstring, string.Format(p_red, "&#x261B;" + string.Format(format, row[0], row[1], row[2])));
                    }

                    ok = false;
                }
            }

            return ok;
        }

        /// <summary>
        /// Adds up the beloep of every forskuddstrekk on every recipient and compares the total
        /// with the negated sumForskuddstrekk of the payment information. Lines of -1000 and -500
        /// sum to -1500 and pass against a sumForskuddstrekk of 1500, while a sumForskuddstrekk of
        /// -1500 fails. The method returns true when there is no oppgave or no payment information.
        /// A mismatch adds a message to m_oppgave and returns false, and an exception shows a
        /// message box and returns false.
        /// </summary>
        public bool CheckSums()
        {
            Decimal sum;
            sum = 0;
            // m_oppgave is created once and reused, so messages from repeated calls accumulate on
            // it.
            if (m_oppgave == null)
            {
                m_oppgave = new Oppgave();
            }

            if (m_edag.m_lev.oppgave != null)
            {
                try
                {
                    if (m_edag.m_lev.oppgave.virksomhet != null)
                    {
                        foreach (var virk in m_edag.m_lev.oppgave.virksomhet)
                        {
                            if (virk.inntektsmottaker != null)
                            {
                                foreach (var inn in virk.inntektsmottaker)
                                {
                                    if (inn.forskuddstrekk != null)
                                    {
                                        foreach (var trekk in inn.forskuddstrekk)
                                        {
                                            sum += (Decimal)trekk.beloep;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    if (m_edag.m_lev.oppgave.betalingsinformasjon != null)
                    {
                        if (sum != (decimal)(m_edag.m_lev.oppgave.betalingsinformasjon.sumForskuddstrekk * -1))
                        {
                            decimal totSum = (decimal)(m_edag.m_lev.oppgave.betalingsinformasjon.sumForskuddstrekk * -1);
                            // The payment total is formatted with "N", giving group separators and
                            // two decimals in the current culture, while the recipient sum is
                            // concatenated unformatted.
                            string errStr = "Sum betalbar forskuddstrekk " + totSum.ToString("N") + " og forskuddstrekk på inntektmottakere " + sum + " er ikke like!";
                            AddErrorString(ref m_oppgave.m_errorstring, string.Format(p_red, errStr));
                            return false;
                        }
                    }

                }
                catch (Exception e)
                {
                    // Adds the inner exception's message when there is one, as in
                    // CheckAllEmployees.
                    if (e.InnerException != null)
                    {
                        MessageBox.Show(e.Message + ":" + e.InnerException.Message, "checkSUM");
                    }
                    else
                    {
                        MessageBox.Show(e.Message, "checkSUM");
                    }
                    return false;
                }
            }
            return true;
        }


        public bool AllFieldsFilled()
        {
            return false;
        }
    }
}
