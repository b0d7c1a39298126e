/*
 * Sends automatic overdue notices for invoices through a licensed COM component. CanExecuteTask
 * only probes that a component can be created and then releases it; Execute calls it first, so a
 * missing licence becomes an exception that Execute logs before returning false. Execute gets
 * today's overdue-invoice list and reads column positions from a layout stored in the database. It
 * keeps the invoices flagged for a notice, along with their interest values, then creates a job,
 * runs it, advances its status and stores the interest amounts. Finally it configures a
 * print-report object for that job. GetTaskOptions builds and caches the options, and Execute
 * reads min_sum back as its amount threshold.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Drawing;
using Pelbenor.Common.HelpLib;
using Pelbenor.Common.CTextInterop;
using Pelbenor.Automation.Common;
using Pelbenor.Automation.Logging;
using Pelbenor.BizFactory;
using Pelbenor.BizFactory.Context;
using AdoWrapper;

namespace Pelbenor.Automation.MELLARIO
{
    /// <summary>
    /// Denne klassen håndterer Automatisk utsendelse av purringer til de av kundene som har forfalte fakturaer
    /// </summary>
    public class InvoiceOnverdueNotice : AutomationTaskBase, IAutomatedTask
    {

        /// <summary>
        /// En unik nøkkel for Tasken (f eks "msgtestxxx"?)
        /// </summary>
        public override string TaskKey
        { get { return "invoiceoverdue"; } }

        /// <summary>
        /// Task domâ€¡ene som dekkes av tasken
        /// </summary>
        public PelbenorTaskDomain TaskDomain
        { get { return PelbenorTaskDomain.Economy; } }

        /// <summary>
        /// Beskrivelse av Tasken
        /// </summary>
        public string TaskDescription
        { get { return "Purring"; } }

        /// <summary>
        /// Bitmap som inneholder bilde av Tasken
        /// </summary>
        public Image TaskImage
        { get { return PELBENORHelper.GetImageFromIconID("trafficlight_yellow", new Size(16, 16)); } }


        /// <summary>
        /// Return true if you can enable/activate the task
        /// </summary>
        public bool CanActivateTask()
        { return true; }

        /// <summary>
        /// Return true if you can execute the task
        /// </summary>
        public bool CanExecuteTask()
        {
            // Holds the COM object only for this probe; the finally block releases it whether or
            // not creation succeeded.
            object uf_purring = null;
            try
            {
                var activexHelper = new ActivexHelper();
                // Creation counts as successful only if it leaves a non-null object, so a null
                // result is turned into an exception and reaches the same catch.
                activexHelper.CreateObject("uPurringLib.uPurring", ref uf_purring);
                if (uf_purring == null)
                    throw new Exception("CreateObject failed");
            }
            catch (Exception)
            {
                // Every failure, the null case included, is rethrown with one licence message.
                throw new Exception("Du mangler lisens på purring");
            }
            finally
            {
                // The null check also covers the case where creation threw before assigning
                // anything; only real COM wrappers are released.
                if (uf_purring != null && Marshal.IsComObject(uf_purring))
                    Marshal.ReleaseComObject(uf_purring);
                uf_purring = null;
            }

            // The method never returns false: it either returns true or throws.
            return true;
        }

        /// <summary>
        /// Execute the task
        /// </summary>
        public bool Execute()
        {
            object uf_purring = null;
            object retvalue = null;
            object stdlib = null;
            object uf_printrep = null;
            // The report layout, the returned invoice table, and a four-column interest table
            // built from the flagged rows, which is later passed on as text.
            var report_layout_from_db = new CText();
            var fakturalist = new CText();
            var renteverdier = new CText();
            var fakturanrlist = new List<string>();
            // Zero-based column indexes into fakturalist, filled from row positions found in the
            // layout.
            int purres_pos = 0, fakturanr_pos = 0, rente_pos = 0, renteertildato_pos = 0, kundenr_pos = 0;
            int jobid = 0;

            try
            {
                // Called only for its exception, because its return value is always true. Without
                // a licence it throws, and the catch at the end logs the error and returns false.
                CanExecuteTask();

                // Legacy object (compiled & licensed module)
                var activexHelper = new ActivexHelper();
                activexHelper.CreateObject("uf_purringlib.uf_purring", ref uf_purring);
                // The component gets the shared V3 context through its us property before any
                // other call.
                activexHelper.SetRefProperty(uf_purring, "us", PelbenorContextSingleton.Get().GetV3Context());

                // Beløpsgrense
                int minsum = this.p_GetOptionValue<int>("min_sum", 10);
                // Uses the min_sum option, or 10 when it is unset.
                activexHelper.SetProperty(uf_purring, "Minimum_sum", minsum);

                // Hent purrelisten
                string dato = DateTime.Now.ToShortDateString();
                // Passes today's date as a culture-formatted short date. A false return means the
                // call itself failed and leads to the throw in the final else.
                if (activexHelper.CallFunction(uf_purring, "GetPurreFakturaListe", ref retvalue, dato))
                {
                    // Rows counts the returned invoices, and the loop below addresses them from 1.
                    fakturalist.TextData = retvalue.SafeToString();
                    if (fakturalist.Rows > 0)
                    {
                        #region henter layout fra databasen
                        // stdlib is read from the same V3 context; the layout cannot be loaded
                        // without it.
                        activexHelper.GetProperty(PelbenorContextSingleton.Get().GetV3Context(), "stdlib", ref stdlib);
                        if (stdlib == null) 
                            throw new Exception("Standard bibliotek (stdlib) er null");

                        // retvalue is reused for every call, so each result is copied out before
                        // the next call.
                        activexHelper.CallFunction(stdlib, "getLayout", ref retvalue, "purreliste", "latList");

                        report_layout_from_db.TextData = retvalue.SafeToString();
                        #endregion

                        // henter inn nytt job-id
                        activexHelper.CallFunction(uf_purring, "GetNewPurreJob", ref retvalue, DateTime.Now);
                        // jobid stays 0 when nothing is returned, and the check below then throws.
                        if (retvalue != null)
                            jobid = (int)retvalue;

                        if (jobid <= 0)
                            throw new Exception("Kunne ikke opprette ny jobbid: "
                                + AutomationUtils.SafeGetErrorMessage(uf_purring, "Feilmelding ikke spesifisert"));

                        // Hack because of fixed keys & column indexes in uf_purre.cls
                        purres_pos = report_layout_from_db.FindRow("purres", 1, 1) - 1;
                        // FindRow looks in column 1 from row 1 and returns the 1-based layout row
                        // of the field name. Subtracting 1 gives the column index in fakturalist.
                        // For example, "Fakturanr" on layout row 3 gives fakturanr_pos 2.
                        fakturanr_pos =
                            report_layout_from_db.FindRow("Fakturanr", 1, 1) - 1;
                        rente_pos = report_layout_from_db.FindRow("Rente", 1, 1) - 1;
                        renteertildato_pos =
                            report_layout_from_db.FindRow("RenterTilDato", 1, 1) - 1;
                        kundenr_pos = report_layout_from_db.FindRow("Kundenr", 1, 1) - 1;

                        // Rows are 1-based, so the loop runs up to and including Rows.
                        for (int i = 1; i <= fakturalist.Rows; i++)
                        {
                            // A non-zero value in the purres column selects the invoice; a value
                            // that does not convert counts as 0 and is skipped.
                            if (PELBENORConvert.ToInt(fakturalist[purres_pos, i], 0) != 0)
                            {
                                fakturanrlist.Add(fakturalist[fakturanr_pos, i]);

                                // Writing at Rows + 1 appends a row, and the next three writes use
                                // Rows, which now points at that new row. With 2 rows present,
                                // invoice, interest, date and customer all land in row 3.
                                renteverdier[1, renteverdier.Rows + 1] =
                                    fakturalist[fakturanr_pos, i];
                                renteverdier[2, renteverdier.Rows] =
                                    fakturalist[rente_pos, i];
                                renteverdier[3, renteverdier.Rows] =
                                    fakturalist[renteertildato_pos, i];
                                renteverdier[4, renteverdier.Rows] =
                                    fakturalist[kundenr_pos, i];
                            }
                        }
                        // Rows were returned, but none were flagged for a notice.
                        if (fakturanrlist.Count == 0)
                        {
                            p_LogTaskItemProcessed(this, new StackFrame(), 
                                "Ingen faktura klare for purring. Purrestopp aktivert på aktuelle faktura", 
                                0, AutomationLogType.TypeInformation);
                        }
                        else
                        {
                            // Invoice numbers are passed as one comma-joined string, for example
                            // "1001,1002".
                            activexHelper.CallFunction(uf_purring, "RunPurring", ref retvalue, jobid, DateTime.Now, String.Join(",", fakturanrlist));

                            // Anything other than a non-null true is a failure, and the error text
                            // is read from the component.
                            if (retvalue == null || !(Boolean)retvalue) 
                                throw new Exception("Kjøring av purring feilet: "
                                    + AutomationUtils.SafeGetErrorMessage(uf_purring, "Feilmelding ikke spesifisert"));

                            activexHelper.CallFunction(uf_purring, "UpdatePurreJobStatus", ref retvalue, jobid, 2); // Go to step 3: Print letters
                            if (retvalue == null || !(Boolean)retvalue) 
                                throw new Exception($"Oppdatering av status på purrejobb {jobid} feilet: "
                                    + AutomationUtils.SafeGetErrorMessage(uf_purring, "Feilmelding ikke spesifisert"));

                            // The interest table built in the loop is passed as text, keyed by the
                            // same job.
                            activexHelper.CallFunction(uf_purring, "UpdateRenteBelop", ref retvalue, jobid, renteverdier.TextData);
                            if (retvalue == null || !(Boolean)retvalue) 
                                throw new Exception($"Oppdatering av rentebeløp på purrejobb {jobid} feilet: "
                                    + AutomationUtils.SafeGetErrorMessage(uf_purring, "Feilmelding ikke spesifisert"));

                            // Send to printer
                            activexHelper.CreateObject("uprintreplib.uprintrep", ref uf_printrep);
                            if (uf_printrep == null)
                                throw new Exception("Opprettelse av objekt feilet. (Type: uprintreplib.uprintrep)");

                            // The print object gets the same context and is limited to this one
                            // job by giving the same id for from and to.
                            activexHelper.SetRefProperty(uf_printrep, "us", PelbenorContextSingleton.Get().GetV3Context());
                            activexHelper.SetProperty(uf_printrep, "reportgroup", "sys_purring");
                            activexHelper.SetProperty(uf_printrep, "m_param_from", jobid);
                            activexHelper.SetProperty(uf_printrep, "m_param_to", jobid);
                        }
                    }
                    else
                    {
                        // The component returned an empty list, so there is nothing to send.
                        p_LogTaskItemProcessed(this, new StackFrame(),
                                "Ingen faktura klare for purring", 
                                0, AutomationLogType.TypeInformation);
                    }
                }
                else
                {
                    throw new Exception("Metodekall uf_purring.GetPurreFakturaListe feilet");
                }

                // Also reached in the cases where nothing was sent, so true means only that no
                // error occurred.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including the licence check, ends here; it is logged against this
                // task and the method returns false.
                p_LogTaskItemError(this, new StackFrame(), ex, 0);
            }

            return false;
        }

        

        /// <summary>
        /// Hvis tasken oppretter egne brukerinputkontroller i UI'et, kan disse hentes ut for dette.
        /// I UI'et vil uinputkontrollene presenteres i en egen fane ("Hjelp/info osv").
        /// </summary>
        /// <returns>en liste av IAutomationCustomControl, som innholder kontrollen + evt andre attributter</returns>
        public List<IAutomationCustomControl> GetCustomControls()
        { return null; }

        /// <summary>
        /// Hvis tasken har muligheten for å utlede løsninger på feilsituasjoner, er dette tasken som beskriver løsningene.
        /// </summary>
        /// <returns>en liste av typen PelbenorTaskSolution som inneholde selve logikken for løsningen</returns>
        public List<PelbenorTaskSolution> GetSolutionAlternatives()
        { return null; }

        /// <summary>
        /// En liste som inneholder valgfrie innstillinger konfigurert for Tasken
        /// </summary>
        /// <returns>en liste med PelbenorTaskOptions</returns>
        public List<PelbenorTaskOption> GetTaskOptions()
        {
            // The options are built once and cached in _options, so later calls return the same
            // list.
            if (_options == null)
            {
                _options = new List<PelbenorTaskOption>();
                // The key and default here must match the p_GetOptionValue call in Execute.
                var min_sum = new PelbenorTaskOption("min_sum", 10)
                {
                    DataType = typeof(decimal),
                    Description = "Minste sum"
                };
                _options.Add(min_sum);

                var flerepurringer = new PelbenorTaskOption("samlepurring", false)
                {
                    DataType = typeof(bool),
                    Description = "Bruk samlepurring"
                };
                _options.Add(flerepurringer);

                var purringblanketter = new PelbenorTaskOption("report_name", "")
                {
                    DataType = typeof(string)
                };
                // The allowed values come from p_GetPurreBlanketter.
                purringblanketter.AddValueAlternatives(p_GetPurreBlanketter());
                purringblanketter.Description = "Blankett";
                _options.Add(purringblanketter);

            }
            return _options;
        }


        /// <summary>
        /// Returns a fixed one-item list of form names.
        /// </summary>
        private List<string> p_GetPurreBlanketter()
        {
            return new List<string>() { "blankett" };
        }


    }
}
