/*
 * Extension methods on PlatformSession that pull payroll runs, payments and one journal entry from
 * the platform's HTTP API, check the entry's lines against the y.. account and dimension tables,
 * and post the lines through late-bound objects created by p_setUpDynamicObj. Every piece of state
 * lives in static fields, so all sessions share the current entry, the layout in latData, the
 * cached VAT types, the cached c..TransImportLog rows and the last error text. GetJounalEntry must
 * run first: it loads current_jounalEntry, attaches account, dimension and VAT data, and fills the
 * line messages and the error list. UpdateV3 and MapAccount then act on those error objects, and
 * BokforBilag turns lines into layout-shaped rows, saves them, logs the run and refreshes the
 * cache that PayRollIsPosted reads.
 */
using AdoWrapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Pelbenor.BizFactory;
using Pelbenor.Common.CTextInterop;
using Pelbenor.Platform.Helpers;
using Pelbenor.Platform.Models;
using Pelbenor.Platform.Models.Statistics;
using Pelbenor.Platform.Transformers;

namespace Pelbenor.Platform.ExtensionsPayRoll
{
    public static class PayRollExtensions
    {
        /// <summary>
        /// Written only by BokforBilag, on a failed save or on an exception, and read through
        /// GetError; a later successful posting leaves the previous text in place.
        /// </summary>
        static string m_error = "";
        /// <summary>
        /// Layout table loaded once by GetLayoutData. Row 1 holds the column headers, and columns
        /// are found by header name, such as "db field" and "PelbenorToV3Fields"; the posting
        /// helpers walk rows 2 and up.
        /// </summary>
        static CText latData = new CText();
        /// <summary>
        /// Cached rows of c..TransImportLog. PayRollIsPosted loads them when the table is empty,
        /// BokforBilag reloads them after a successful save, and ClearCurrentData empties them.
        /// </summary>
        static DataTable HistoricTransImp = new DataTable();
        /// <summary>
        /// The entry loaded by the last GetJounalEntry call. The private helpers read and change
        /// its Data lines in place, and the value stays null until the first load.
        /// </summary>
        static JounalEntry current_jounalEntry = null;
        /// <summary>
        /// Fetched on the first p_CheckVatTypes call and then reused for the rest of the process,
        /// whatever session asks.
        /// </summary>
        static VatTypes vatTypes = null;
        /// <summary>
        /// Returns the shared static entry rather than one kept per session, so it is null until
        /// GetJounalEntry has run once.
        /// </summary>
        public static JounalEntry GetCurrentJounal(this PlatformSession session) {
            return current_jounalEntry;
        }
        public static void ClearCurrentData(this PlatformSession session)
        {
            // Needs a prior GetJounalEntry, because current_jounalEntry is dereferenced here. The
            // entry object itself is kept and only its lines are dropped.
            current_jounalEntry.Data = null;
            // Emptying the cache makes the next PayRollIsPosted call reload the log from the
            // database.
            HistoricTransImp.Clear();
        }
        public static async Task<PayRoll[]> GetPayRollData(this PlatformSession session)
        {
            // Fetches payroll runs newest first through the statistics-style route of
            // UMPayRollTransformer. Any failure, including the "No payroll found" case below,
            // comes back as a new exception whose message is prefixed "GetPayRollData: ".
            try
            {
                var transformer = new UMPayRollTransformer();
                var APIRoute = transformer.APIRoute + "?model=payrollrun&select=ID as ID, Description as Description,FromDate as FromDate,ToDate as ToDate,StatusCode as StatusCode,JournalEntryNumber as JournalEntryNumber&orderby=ID desc";
                var payRoll = await session.Get<PayRollList>(APIRoute);

                // An empty or missing result, as judged by IsNullOrEmplty, gives null rather than
                // an exception.
                if (payRoll.IsNullOrEmplty())
                    return null;

                // Reached only when the first check passed. A Data array with no element is then
                // treated as an error.
                if (payRoll.Data.Count() < 1)
                    throw new Exception("No payroll found");

                return payRoll.Data;
            }
            catch (Exception e) { throw new Exception("GetPayRollData: " + e.Message); }
        }

        public static async Task<List<Payment>> GetPaymentData(this PlatformSession session)
        {
            // Loads the payments that the filter selects, then fills EmployeeNumber and
            // PayrollNumber on each one from two Tracelink statistics queries that are keyed on
            // the payment IDs.
            try
            {
                var transformer = new UMPayRollTransformer();
                var urlToCore = "api/biz/payments?expand=CurrencyCode,FromBankAccount,BusinessRelation.InvoiceAddress,ToBankAccount.Bank.Address&filter=IsCustomerPayment eq 'false' and StatusCode eq '44001' and isPaymentClaim eq 'false' and isPaymentCancellationRequest eq 'false'&orderby=ID desc";
                var payments = await session.Get<List<Payment>>(urlToCore);

                // Builds one OR clause over all payment IDs. For example, IDs 5 and 9 give
                // "DestinationInstanceID eq 5 or DestinationInstanceID eq 9".
                string queryFilter = "";
                foreach (var payment in payments)
                {
                    if (!string.IsNullOrEmpty(queryFilter))
                        queryFilter += " or ";
                    queryFilter += "DestinationInstanceID eq " + payment.ID;
                }
                // With no payments the empty clause would leave "()" in the filter, so the list is
                // returned before any Tracelink query is sent.
                if (string.IsNullOrEmpty(queryFilter))
                    return payments;
                // {0} is the OR clause and {1} sets top to the payment count. The join to Employee
                // supplies EmployeeNumber for links whose source is an employee.
                var apiUrlToTracelink = string.Format("api/statistics?skip=0&top={1}&model=Tracelink" +
                    "&select=tracelink.DestinationInstanceID as PaymentID,Tracelink.SourceEntityName as TracelinkSourceEntityName" +
                    ",Tracelink.SourceInstanceID as TracelinkSourceInstanceID,SourceInstanceID as EmployeeID,Employee.EmployeeNumber as EmployeeNumber" +
                    "&filter=DestinationEntityName eq 'Payment' and ({0})  and SourceEntityName eq 'Employee'" +
                    "&distinct=false&join=Tracelink.SourceInstanceID eq Employee.Id&wrap=false", queryFilter, payments.Count);
                var employeeTracelinks = await session.Get<List<TracelinkElement>>(apiUrlToTracelink);
                foreach (var tracelink in employeeTracelinks)
                {
                    // The filter asks only for the listed payment IDs, so each link is expected to
                    // find its payment. When a payment has several links, the last one processed
                    // wins.
                    var matchPayment = payments.Find(x => x.ID == tracelink.PaymentID);
                    matchPayment.EmployeeNumber = tracelink.EmployeeNumber;
                }
                // Same filter and page size as the query above, but links from PayrollRun carry no
                // join, and their SourceInstanceID becomes PayrollNumber.
                apiUrlToTracelink = string.Format("api/statistics?skip=0&top={1}&model=Tracelink" +
                                    "&select=tracelink.DestinationInstanceID as PaymentID,Tracelink.SourceEntityName as TracelinkSourceEntityName" +
                                    ",Tracelink.SourceInstanceID as TracelinkSourceInstanceID,SourceInstanceID as PayrollRunID" +
                                    "&filter=DestinationEntityName eq 'Payment' and ( {0} )  and SourceEntityName eq 'PayrollRun'" +
                                    "&distinct=false&wrap=false", queryFilter, payments.Count);
                var payrollTraceLinks = await session.Get<List<TracelinkElement>>(apiUrlToTracelink);
                foreach (var tracelink in payrollTraceLinks)
                {
                    var matchPayment = payments.Find(x => x.ID == tracelink.PaymentID);
                    matchPayment.PayrollNumber = tracelink.PayrollRunID;
                }

                return payments;

            }
            catch (Exception e) { throw new Exception("GetPaymentData: " + e.Message); }
           
        }
        public static async Task<APIResponse> SetPaymentsAsCompleted(this PlatformSession session, int[] paymentsids)
        {
            try { 
                // The IDs go as a JSON array body, for example [3,7], in a PUT to the action
                // endpoint, and the APIResponse is returned without being checked.
                return await session.Send(JsonConvert.SerializeObject(paymentsids), "api/biz/paymentbatches?action=update-payments-to-completed", "PUT"); 
            }
            catch (Exception e) { throw new Exception("SetPaymentsAsCompleted: " + e.Message); }
        }
        
        public static string GetError(this PlatformSession session)
        {
            // Holds the message from the last failed BokforBilag. An empty string means none has
            // failed since startup.
            return m_error;
        }
        public static async Task<JounalEntry> GetJounalEntry(this PlatformSession session, int jounalNo, string JournalEntryNumber = "")
        {
            try {
                // The dimension mapping is rebuilt on every call, so mapping changes made in
                // y..Dimensjonstype take effect on the next load. The number is placed inside
                // quotes in the filter, and the default "" asks for entries with an empty number.
                var transformer = new UMPayRollTransformer();
                _dimensionMapper = new DimensionMapper();
                _dimensionMapper.LoadMapping();

                var api = transformer.APIRoute +
                    "?model=JournalEntry&select=JournalEntry.*,Lines.*,Lines.Dimensions.*,Lines.Dimensions.info.*,Lines.Account.*,Lines.SubAccount.*" +
                    "&expand=Lines,Lines.Dimensions.info,Lines.Account,Lines.SubAccount&filter=JournalEntryNumber eq '" + JournalEntryNumber + "'";
                // Order matters: the account and dimension objects and the VAT codes must be
                // attached to the lines before the checks, because the checks read
                // pelbenorAccounts2 and PelbenorDims2.
                current_jounalEntry = await session.Get<JounalEntry>(api);

                // jounalNo is later stored as the PayRollID of every error record that the checks
                // create.
                current_jounalEntry.JounalNo = jounalNo;

                p_toPelbenorAccount();
                p_toPelbenorDim();
                await p_CheckVatTypes(session);

                p_checkAccount(jounalNo);
                p_checkDim(jounalNo);

                return current_jounalEntry;
            }
            catch (Exception e) { throw new Exception("GetJounalEntry: " + e.Message); }
        }

        static async Task p_CheckVatTypes(this PlatformSession session)
        {
            // Copies VatCode from the matching VAT type onto each line that has a VatTypeID. A
            // line with no VatTypeID, or with an ID matched by no type, keeps whatever VatCode it
            // had.
            try { 
                if (vatTypes == null) { 
                    var transformer = new UMPayRollTransformer();
                    var APIRoute = transformer.APIRoute + "?model=VatType" + "&select=VatType.*";
                    vatTypes = await session.Get<VatTypes>(APIRoute);
                }
                foreach (var jounalEntryPostList in current_jounalEntry.Data)
                {
                    if (jounalEntryPostList.Lines_VatTypeID.HasValue)
                    {
                        // Only the first match is used. The null check skips empty slots in the
                        // cached array.
                        foreach (var vatType in vatTypes.Data.Where(x => x != null && x.ID == jounalEntryPostList.Lines_VatTypeID))
                        { 
                            jounalEntryPostList.VatCode = vatType.VatCode;
                            break;
                        }
                    }
                }

            } catch(Exception e) { throw new Exception("p_CheckVatTypes: " + e.Message); }
        }

        public static bool PayRollIsPosted(this PlatformSession session, int PayRollID)
        {
            // True when any cached log row carries this PayRollID. The cache loads only when it is
            // empty, so with an empty log table the query runs again on every call.
            try {
                if (HistoricTransImp.Rows.Count == 0)
                    HistoricTransImp = p_getTransLog();


                // Field<int> relies on PayRollID being an INT column, as p_CheckLoggTable creates
                // it.
                int count = HistoricTransImp.Rows.OfType<DataRow>().Where(x => x.Field<int>("PayRollID") == PayRollID).ToList().Count();
                if (count == 0)
                    return false;

                return true;
            }
            catch (Exception e) { throw new Exception("PayRollIsPosted: " + e.Message); }
        }

        public static string PayRollIsPostedV3JounaleNo(this PlatformSession session, int PayRollID)
        {
            try
            {
                // Reads BilagNrList straight from c..TransImportLog, without going through the
                // HistoricTransImp cache.
                return PelbenorContextSingleton.Get().RunSingleResultSqlQuery<string>("SELECT BilagNrList FROM c..TransImportLog where PayRollID = " + PayRollID, "");
            }
            catch (Exception e) { throw new Exception("PayRollIsPostedV3JounaleNo: " + e.Message); }
        }

        static PayRollErrors2 p_addToError(int? PayRollID, string JournalEntryNumber, string LineMessage, object objToFix)
        {
            try { 
                // A null PayRollID turns into an empty string. FixItObject is the object whose
                // runtime type UpdateV3 later uses to choose the repair action.
                return new PayRollErrors2 { PayRollID = PayRollID.ToString(), JournalEntryNumber = JournalEntryNumber, Description = LineMessage, FixItObject = objToFix };
            } catch (Exception e) { throw new Exception("p_addToError: " + e.Message); }
        }

        static void p_toPelbenorAccount()
        {
            // Gives each line a PelbenorAccount2 built from its Account_ fields. p_checkAccount
            // attaches that object to missing-account errors, and UpdateV3 and MapAccount receive
            // it from there.
            try { 
                // idx follows the foreach position so that the element in Data is written by
                // index.
                int idx = 0;
                foreach (var line in current_jounalEntry.Data)
                {
                    var pelbenorAccounts = new PelbenorAccount2
                    {
                        AccountID = line.Account_AccountID,
                        AccountName = line.Account_AccountName,
                        AccountNumber = line.Account_AccountNumber,
                        Description = line.Description
                    };
                    current_jounalEntry.Data[idx].pelbenorAccounts2 = pelbenorAccounts;
                    idx++;
                }
            } catch (Exception e) { throw new Exception("p_toPelbenorAccount: " + e.Message); }
        }

        static EntityLinkLookup _entityLinkLookup;
        /// <summary>
        /// Replaced by a new, freshly loaded mapper in each GetJounalEntry call, and read only by
        /// p_toPelbenorDim.
        /// </summary>
        static DimensionMapper _dimensionMapper;
        
        static void p_toPelbenorDim()
        {
            // Turns each line's platform dimension values 1 to 10 into PelbenorDim2 entries typed
            // by the mapped V3 type. For example, a mapping from platform type 2 to V3 type 4 on a
            // line with Info_DepartmentNumber 300 adds PelbenorDim2(4, 300, department name) and
            // sets Dim4 to 300.
            try { 
                    int idx = 0;
                    foreach (var line in current_jounalEntry.Data)
                    {
                        // Mappings are walked in V3 type order, so PelbenorDims2 is built in that
                        // order. A mapping with platform type 0 has no source field and is
                        // skipped.
                        foreach (var map in _dimensionMapper.Mappings.OrderBy(z => z.V3TypeID))
                        {
                            if (map.PlatformTypeNumber == 0)
                            { 
                                continue;
                            }
                            UmDim umdim = null;
                            // A null or zero number counts as "no dimension" for that type, so no
                            // entry is made. Platform type 4 takes its number from
                            // Dimensions_ResponsibleID and its name from Info_ResponsibleName.
                            // Types above 10 match no branch.
                            if (map.PlatformTypeNumber == 1 && (line.Info_ProjectNumber ?? 0) != 0)
                                umdim = new UmDim(map.PlatformTypeNumber, line.Info_ProjectNumber, line.Info_ProjectName);
                            if (map.PlatformTypeNumber == 2 && (line.Info_DepartmentNumber ?? 0) != 0)
                                umdim = new UmDim(map.PlatformTypeNumber, line.Info_DepartmentNumber, line.Info_DepartmentName);
                            if (map.PlatformTypeNumber == 3 && (line.Info_RegionCode ?? 0) != 0)
                                umdim = new UmDim(map.PlatformTypeNumber, line.Info_RegionCode, line.Info_RegionName);
                            if (map.PlatformTypeNumber == 4 && (line.Dimensions_ResponsibleID ?? 0) != 0)
                                umdim = new UmDim(map.PlatformTypeNumber, line.Dimensions_ResponsibleID, line.Info_ResponsibleName);
                            if (map.PlatformTypeNumber == 5 && (line.Info_Dimension5Number ?? 0) != 0)
                                umdim = new UmDim(map.PlatformTypeNumber, line.Info_Dimension5Number, line.Info_Dimension5Name);
                            if (map.PlatformTypeNumber == 6 && (line.Info_Dimension6Number ?? 0) != 0)
                                umdim = new UmDim(map.PlatformTypeNumber, line.Info_Dimension6Number, line.Info_Dimension6Name);
                            if (map.PlatformTypeNumber == 7 && (line.Info_Dimension7Number ?? 0) != 0)
                                umdim = new UmDim(map.PlatformTypeNumber, line.Info_Dimension7Number, line.Info_Dimension7Name);
                            if (map.PlatformTypeNumber == 8 && (line.Info_Dimension8Number ?? 0) != 0)
                                umdim = new UmDim(map.PlatformTypeNumber, line.Info_Dimension8Number, line.Info_Dimension8Name);
                            if (map.PlatformTypeNumber == 9 && (line.Info_Dimension9Number ?? 0) != 0)
                                umdim = new UmDim(map.PlatformTypeNumber, line.Info_Dimension9Number, line.Info_Dimension9Name);
                            if (map.PlatformTypeNumber == 10 && (line.Info_Dimension10Number ?? 0) != 0)
                                umdim = new UmDim(map.PlatformTypeNumber, line.Info_Dimension10Number, line.Info_Dimension10Name);

                            if (umdim != null)
                            {
                                // PelbenorDims2 stays null on lines where no mapping produced a
                                // value, and p_checkDim skips such lines.
                                if (current_jounalEntry.Data[idx].PelbenorDims2 == null)
                                    current_jounalEntry.Data[idx].PelbenorDims2 = new List<PelbenorDim2>();
                                current_jounalEntry.Data[idx].PelbenorDims2.Add(new PelbenorDim2(map.V3TypeID, umdim.UmDimTall, umdim.UmDimName));
                                // The value is also copied to the matching Dim1..Dim10 field. V3
                                // types outside 1 to 10 only get the PelbenorDims2 entry.
                                p_setV3Dim(idx, map.V3TypeID, umdim.UmDimTall);
                            }
                                
                        }


                        
                        idx++;
                    }
            } catch (Exception e) { throw new Exception("p_toPelbenorDim: " + e.Message); }
        }

        static void p_setV3Dim(int idx, int? v3DimType, int? dimTall)
        {
            // A null type returns at once. Types outside 1 to 10 fall through the switch and leave
            // every DimN unchanged.
            if (v3DimType == null)
                return;
            switch (v3DimType)
            {
                case 1: { current_jounalEntry.Data[idx].Dim1 = dimTall; break; }
                case 2: { current_jounalEntry.Data[idx].Dim2 = dimTall; break; }
                case 3: { current_jounalEntry.Data[idx].Dim3 = dimTall; break; }
                case 4: { current_jounalEntry.Data[idx].Dim4 = dimTall; break; }
                case 5: { current_jounalEntry.Data[idx].Dim5 = dimTall; break; }
                case 6: { current_jounalEntry.Data[idx].Dim6 = dimTall; break; }
                case 7: { current_jounalEntry.Data[idx].Dim7 = dimTall; break; }
                case 8: { current_jounalEntry.Data[idx].Dim8 = dimTall; break; }
                case 9: { current_jounalEntry.Data[idx].Dim9 = dimTall; break; }
                case 10: { current_jounalEntry.Data[idx].Dim10 = dimTall; break; }
            }
        }

        public static DataTable GetV3SerieNumberAccounting(this PlatformSession session)
        {
            // Returns the Navn and Beskrivelse columns of y..NrSerie as they are stored.
            try { 
                var dt = new DataTable();
                PelbenorContextSingleton.Get().RunSqlQuery("Select Navn, Beskrivelse from y..NrSerie", out dt);
                return dt;
            }
            catch (Exception e) { throw new Exception("GetV3SerieNumberAccounting: " + e.Message); }
        }

        public static void makeSureDimTypeMatchingColumnExists(this PlatformSession session)
        {
            try
            {
                // COL_LENGTH gives the column's byte length when the column exists and NULL when
                // it does not. Reading from sys.columns with top 1 only serves to return a single
                // row.
                var count = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<int>("select top 1 COL_LENGTH('y..Dimensjonstype', 'PlatformTypeNumber') from sys.columns",0);
                // Only a result of 0 leads to the ALTER TABLE, which adds the PlatformTypeNumber
                // column.
                if (count == 0)
                    PelbenorContextSingleton.Get().ExecuteNonQueries("alter table y..Dimensjonstype add PlatformTypeNumber int");
            }
            catch (Exception e) { throw new Exception("makeSureDimTypeMatchingColumnExists: " + e.Message); }
        }

        public static string BokforBilag(this PlatformSession session, int? PayRollID, JounalEntryPostList[] draftJournalEntry, string numberSerie)
        {
            try { 
                // Called with no arguments, GetLayoutData only makes sure latData is loaded, and
                // returns "".
                session.GetLayoutData();
                CText ctJounaleData = new CText();
                // p_getActiveColHeaders then sets the header text from the layout's "db field"
                // column, and p_getDataToActiveHeaders appends one row per merged line after the
                // existing rows.
                ctJounaleData.InsertRow(1);
                p_getActiveColHeaders(ref ctJounaleData);

                p_getDataToActiveHeaders(ref ctJounaleData, draftJournalEntry);
                dynamic us = p_setUpDynamicObj("uf_BilagsregLib.uf_Bilagsreg");

                us.m_bilagSerieName = numberSerie;

                // SaveBilag gets the filled rows, the whole layout and the number series. The list
                // of created document numbers is read back from m_bilagsnrList.
                if (us.SaveBilag(ctJounaleData.TextData, latData.TextData, numberSerie))
                {
                    string bilagnrList = us.m_bilagsnrList;
                    
                    // The log row takes the journal entry number of the first draft line, so an
                    // empty array throws here and the method returns "0".
                    p_CreateLogg(PayRollID, draftJournalEntry[0].JournalEntryNumber, bilagnrList);
                    // Reloading the cache lets PayRollIsPosted see this run without a separate
                    // refresh.
                    HistoricTransImp = p_getTransLog();
                    

                    return bilagnrList;

                }
                else
                {
                    // A failed save returns "0" and keeps the object's own error text for
                    // GetError.
                    m_error = us.m_error;
                    return "0";
                }


            }
            catch (Exception e) { m_error = e.Message; return "0"; }
        }

        static void p_getDataToActiveHeaders(ref CText ctJounaleData, JounalEntryPostList[] postLists)
        {
            // Writes one CText row per line left after p_mergeLineDraftId, and one column for each
            // layout row that names a PelbenorToV3Fields source.
            try { 
                
                // jounalenIdx is incremented before each write, so the first line lands on row
                // Rows + 1, right after the header rows.
                int jounalenIdx = ctJounaleData.Rows;
                bool isResContraLine = false;
                foreach (var draftPost in p_mergeLineDraftId(postLists))
                {
                    jounalenIdx++;
                    // A positive sub-account makes the Kontonr column use SubAccount_AccountNumber
                    // for this line. The flag is cleared once Kontonr has been written.
                    if(draftPost.SubAccount_AccountNumber !=null && draftPost.SubAccount_AccountNumber > 0)
                    { 
                        isResContraLine = true;
                    }
                    for (int i = 2; i <= latData.Rows; i++)//first row is header info
                    {
                        //Kontonr, Inpartikulnr, Beloep, Mengde, Prosent, Beskrivelse, Referanse, Betalingsreferanse, Linjeerefanse, Forfallsdato, Dato,Fakturaref_navn,VirksomhetID,ProsjektID,DepartementID,Dim5,Dim6,Dim7,Dim8,Dim9,Dim10 ,Momskode
                        string layoutDbField = latData.TextArray(latData.FindColumn("db field", 1, 1), i).Trim();
                        // Only layout rows with a PelbenorToV3Fields name are filled. Any other
                        // field is read by reflection from a JounalEntryPostList property of that
                        // name, and a null value is written as an empty string.
                        string usValueName = latData.TextArray(latData.FindColumn("PelbenorToV3Fields", 1, 1), i).Trim();
                        if (usValueName != "")
                        {
                            string dataValue;
                            if(layoutDbField == "Kontonr"){
                                if (isResContraLine) { 
                                    int? testValue  = draftPost.SubAccount_AccountNumber;
                                    // p_getSystemAccount swaps a mapped number for its real
                                    // account. Numbers with no mapping pass through unchanged.
                                    dataValue = p_getSystemAccount(testValue.ToString());
                                    isResContraLine = false;
                                }
                                else { 
                                    int? testValue = draftPost.Account_AccountNumber;
                                    dataValue = p_getSystemAccount(testValue.ToString());
                                }
                                
                            }
                            else if (layoutDbField == "Momskode")
                            {
                                // A null VatCode is written as an empty string.
                                int? testValue = draftPost.VatCode;
                                dataValue = testValue.ToString();
                            }
                            else { dataValue = draftPost.GetType().GetRuntimeProperty(usValueName).GetValue(draftPost)?.ToString() ?? ""; }
                            // The value is written under the "db field" name, and
                            // p_getActiveColHeaders built the header row from that same column.
                            ctJounaleData.SetValue(layoutDbField, dataValue, jounalenIdx);
                            dataValue = "";
                        }
                        
                    }
                       
                }
            } catch (Exception e) { throw new Exception("p_getDataToActiveHeaders: " + e.Message); }
        }

        static JounalEntryPostList[] p_mergeLineDraftId(JounalEntryPostList[] postLists)
        {
            try {
                // Works on a copy of the list, so the caller's array keeps all its elements.
                List<JounalEntryPostList> fullList = postLists.ToList();

                // Only draft IDs that occur more than once are merged. Lines with a unique draft
                // ID stay as they are and in their original order.
                foreach (var jounalID in fullList.GroupBy(x => x.Lines_JournalEntryLineDraftID).Where(g => g.Count() > 1).Select(g => g.Key))
                {

                    // Lines that share a draft line ID are collapsed into one. The line with the
                    // highest account number is kept, and the amounts of the others are added to
                    // it. For example, amounts 100 and -40 on one draft ID give a single line of
                    // 60. The kept line is a copy, so the lines in the caller's array keep
                    // their own Lines_Amount.
                    var orderedLines = postLists.Where(x => x != null && x.Lines_JournalEntryLineDraftID == jounalID).OrderByDescending(x => x.Account_AccountNumber);
                    List<JounalEntryPostList> newMergedList = new List<JounalEntryPostList>();
                    foreach (var line in orderedLines)
                    {
                        if (newMergedList.Count() == 0)
                            newMergedList.Add(JsonConvert.DeserializeObject<JounalEntryPostList>(JsonConvert.SerializeObject(line)));
                        else
                            newMergedList[0].Lines_Amount += line.Lines_Amount;
                    }
                    // Every line of the group is removed, the one that was copied included, and
                    // the merged copy goes to the end. For example, lines A, B1, C, B2 come back
                    // as A, C, B-merged.
                    fullList.RemoveAll(x => x.Lines_JournalEntryLineDraftID == jounalID);
                    fullList.Add(newMergedList[0]);
                    newMergedList.Clear();

                }
               
                // With no repeated draft ID the result has the same elements, in the same order,
                // as the input.
                return fullList.ToArray();
            } catch(Exception e) { throw new Exception("p_mergeLineDraftId: " + e.Message); }
        }

        static JounalEntryPostList p_makeResKontroData(JounalEntryPostList pl) {
            try { 
                pl.Account_AccountNumber = pl.SubAccount_AccountNumber;
                var returnList = pl;
                pl.SubAccount_AccountNumber = null;
                var amount = pl.Lines_Amount * -1;
                returnList.Lines_Amount = amount;
                returnList.VatCode = null;
                return returnList;
            } catch (Exception e) { throw new Exception("p_makeResKontroData: " + e.Message); }
        }

        static void p_getActiveColHeaders(ref CText colHeaders)
        {
            try { 
                string dataHeader = "";
                for (int i = 2; i <= latData.Rows; i++)//first row is header info
                {
                    var ColName = latData.TextArray(latData.FindColumn("db field", 1, 1), i);
                    if(ColName != "")
                    {                   
                        dataHeader += latData.TextArray(latData.FindColumn("db field", 1, 1), i);
                        dataHeader += "\u0006";
                    }
                }
                colHeaders.TextData = dataHeader;
            } catch (Exception e) { throw new Exception("p_getActiveColHeaders: " + e.Message); }
        }
            
        public static string GetLayoutData(this PlatformSession session, string colHeader = "", string rowName = "", string returnCol = "")
        {
            try
            {
                // The layout is fetched from UF_Std only while latData is empty, so later calls
                // reuse the first copy.
                if (latData == null || latData.Rows == 0)
                {
                    dynamic us = p_setUpDynamicObj("UF_StdLib.UF_Std");
                    latData.TextData = us.getlayout("Bilagsreg", "latData");
                }
                // An empty argument returns "" even after loading, which is how BokforBilag uses
                // this method to load the layout alone.
                if (latData == null || latData.Rows == 0 || colHeader == "" || rowName == "" || returnCol == "")
                    return "";

                // Looks for rowName in the colHeader column from row 2 on. If nothing is found, it
                // searches the "db field" column, and the returnCol cell of the row found is
                // returned.
                int cols = latData.FindColumn(colHeader, 1, 1);//Find col from latData
                var rows = latData.FindRow(rowName, 2, cols);//Find Rows from latData
                if (rows == 0)
                {//db field
                    cols = latData.FindColumn("db field", 1, 1);//Find col from latData
                    rows = latData.FindRow(rowName, 2, cols);//Find Rows from latData
                }
                int retCol = latData.FindColumn(returnCol, 1, 1);
                // An empty cell for a name such as "Dim3" falls back to the type name stored in
                // y..Dimensjonstype under ID 3.
                if (latData.TextArray(retCol, rows) == "" && rowName.StartsWith("Dim"))
                {
                    return p_getDimensionsTypeName(rowName);
                }
                else
                {
                    return latData.TextArray(retCol, rows);
                }
            }
            catch (Exception e) { throw new Exception("GetLayoutData: " + e.Message); }
        }
        /// <summary>
        /// Upadate post overview in V3
        /// </summary>
        /// <param name="session"></param>
        /// <param name="payRollErrors"></param>
        /// <returns></returns>
        public static bool UpdateV3(this PlatformSession session, PayRollErrors2 payRollErrors, bool UseMapping = false)
        {
            // Picks the repair by the runtime type of FixItObject: a dimension is created, or an
            // account is either mapped or saved. Other types match neither branch and return true.
            try {
                dynamic us = null;
                bool success = true;
                if (payRollErrors.FixItObject.GetType() == typeof(PelbenorDim2))
                {
                    var pelbenorDim2 = (PelbenorDim2)payRollErrors.FixItObject;
                    us = p_setUpDynamicObj("uf_DimViewerLib.uf_DimViewer");
                        // A result of 0 from MakeNewDimension marks the repair as failed.
                        if (us.MakeNewDimension(pelbenorDim2.DimType, 0, pelbenorDim2.DimTall, pelbenorDim2.DimName, "Opprettet fra Alridor", 0, 0, true) == 0){
                            success = false;
                            
                        }
                }
                if (payRollErrors.FixItObject.GetType() == typeof(PelbenorAccount2))
                {
                    // In mapping mode success stays true whether or not the user picked an account
                    // in the dialog.
                    if (UseMapping) {
                        MapAccount(session, (PelbenorAccount2)payRollErrors.FixItObject);
                    }
                    else
                    {
                        us = p_setUpDynamicObj("uKontoLib.uKonto");
                        var pelbenorAccount2 = (PelbenorAccount2)payRollErrors.FixItObject;
                        if (!us.AccountExistsAndSave(pelbenorAccount2.AccountNumber, pelbenorAccount2.AccountName))
                        { success = false; }
                    }
                    
                }
                // A failure is thrown with the object's error text as its message. The catch below
                // prefixes it with "UpdateV3: ".
                if (!success){ throw new Exception(us.m_error()); }

                return success;
            }
            catch (Exception e) { throw new Exception("UpdateV3: " + e.Message); }
        }
        /// <summary>
        /// Velg V3 konto fra kontoplan og opprett mapping
        /// </summary>
        public static void MapAccount(this PlatformSession session, PelbenorAccount2 account, int mappedID = 0 )
        {
            try { 
                // Opens the account search with the account name as search text. Only a non-empty
                // selection is stored, and it must parse as an integer.
                dynamic us = p_setUpDynamicObj("uAccSearchLib.uAccSearch");
                us.SuggestedRegister = 1;
                string orgAccount = "";
                if (us.Show("", account.AccountName.Trim(), true)) { orgAccount = us.m_returnedvalue(); }
                if (orgAccount != null && orgAccount != "")
                    p_UpdateAccountMap(int.Parse(orgAccount), account.AccountNumber, account.AccountName, mappedID);
            }
            catch (Exception e) { throw new Exception("MapAccount: " + e.Message); }
        }
        public static void DeleteMapAccount(this PlatformSession session, int mappedID)
        {
            try { 
                string SaveQuery = "";
                // The row is deleted by its ID column. When ExecuteNonQueries returns false, the
                // last database error becomes the exception message.
                if (mappedID != 0)
                    SaveQuery = string.Format("DELETE c..TransImportAccoutMap WHERE id = {0}", mappedID);

                if (!PelbenorContextSingleton.Get().ExecuteNonQueries(SaveQuery))
                    throw new Exception(PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
            }
            catch (Exception e) { throw new Exception("DeleteMapAccount: " + e.Message); }
        }
        static bool p_checkAccount(int jounalNo)
        {
            // Checks each line's account against y..konto and records a problem only when the
            // account neither exists nor has a mapping. Returns false when at least one such
            // account was found.
            try { 
                bool issues = true;
                int idx = 0;
                foreach (var line in current_jounalEntry.Data)
                {
                    // COUNT(*) is read as a bool, so 0 rows means the account is missing.
                    var kontoCount = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<bool>(string.Format("SELECT COUNT(*) FROM y..konto where kontonr = {0}", line.Account_AccountNumber), false);
                    if (!kontoCount)
                    {
                        var mappedAccount = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<string>(string.Format("SELECT isnull(OrgAccount,'') FROM c..TransImportAccoutMap where MapAccount = {0}", line.Account_AccountNumber), "");
                        if (string.IsNullOrWhiteSpace(mappedAccount))
                        {
                            var lnMsg = string.Format("Konto ({0}),  {1} mangler", line.Account_AccountNumber, line.Account_AccountName);
                            if (current_jounalEntry.Data[idx].LineMessage == null)
                                current_jounalEntry.Data[idx].LineMessage = new List<LineMessages>();
                            current_jounalEntry.Data[idx].LineMessage.Add(new LineMessages("Account_AccountNumber", lnMsg));
                            if (current_jounalEntry.PayRollErrorList2 == null)
                                current_jounalEntry.PayRollErrorList2 = new List<PayRollErrors2>();
                            // The error list is de-duplicated by description. For example, three
                            // lines on the same missing account add one error but three line
                            // messages.
                            if (current_jounalEntry.PayRollErrorList2.Where(x => x.Description == lnMsg).Count() == 0)
                                current_jounalEntry.PayRollErrorList2.Add(p_addToError(jounalNo, line.JournalEntryNumber, lnMsg, line.pelbenorAccounts2));
                            issues = false;
                        }
                        else
                        {
                            if (current_jounalEntry.Data[idx].LineMessage == null)
                                current_jounalEntry.Data[idx].LineMessage = new List<LineMessages>();
                            // A mapped account is only noted on the line. The leading "*" marks
                            // the message as information rather than an error.
                            current_jounalEntry.Data[idx].LineMessage.Add(new LineMessages("Account_AccountNumber", $"*Konto {line.Account_AccountNumber} er koblet til konto {mappedAccount}."));
                        }

                    }
                    idx++;
                }
                return issues;
            } catch (Exception e) { throw new Exception("p_checkAccount: " + e.Message); }
        }

        static string p_getSystemAccount(string mappedAccount)
        {
            try { 
                // For example, a mapping row with OrgAccount 5000 for MapAccount 5001 turns "5001"
                // into "5000", while an unmapped "6000" comes back as "6000".
                var realAccount = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<string>("SELECT isnull(OrgAccount,'') FROM c..TransImportAccoutMap where MapAccount = " + mappedAccount, mappedAccount);
                if (string.IsNullOrWhiteSpace(realAccount))
                    realAccount = mappedAccount;
                return realAccount;
            } catch (Exception e) { throw new Exception("p_getSystemAccount: " + e.Message); }
        }

        static void p_UpdateAccountMap(int orgAccount, int? mapAccount, string mappedAccName, int mappadID = 0)
        {

            try { 
                // The mapping table is created first if INFORMATION_SCHEMA does not list it.
                if (!p_existMappadTable()) {
                    if (!p_CreateAccountMapTable()) 
                        throw new Exception(PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
                }

                string SaveQuery = "";
                if (mappadID == 0)
                {
                    // Single quotes in the name are doubled so the name stays one SQL string
                    // literal.
                    var safeAccName = mappedAccName?.Replace("'", "''");
                    SaveQuery = $"INSERT INTO c..TransImportAccoutMap(OrgAccount,MapAccount,MapAccountName,LastEdit) VALUES({orgAccount},{mapAccount},'{safeAccName}','{DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture)}')";
                }
                else
                {
                    // An update changes only OrgAccount and LastEdit, so MapAccount and its name
                    // stay as they were first inserted.
                    SaveQuery = $"UPDATE c..TransImportAccoutMap SET OrgAccount={orgAccount}, LastEdit='{DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture)}'";
                    SaveQuery += string.Format(" WHERE id = {0}", mappadID);
                }

                if (!PelbenorContextSingleton.Get().ExecuteNonQueries(SaveQuery))
                    throw new Exception(PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
            }
             catch (Exception e) { throw new Exception("p_UpdateAccountMap: " + e.Message); }
        }

        static bool p_CreateAccountMapTable()
        {
            try { 
                // The IF NOT EXISTS guard lets the statement run again without error when the
                // table exists. The identity ID is the value that MapAccount and DeleteMapAccount
                // use as mappedID.
                string SaveQuery = "IF NOT EXISTS(SELECT * FROM sysobjects WHERE name = 'c..TransImportAccoutMap' and xtype = 'U')" +
                     "CREATE TABLE c..TransImportAccoutMap(ID INT IDENTITY(1,1) PRIMARY KEY, OrgAccount INT not null, MapAccount INT not null, MapAccountName VARCHAR(100), LastEdit DATE)";
                return PelbenorContextSingleton.Get().ExecuteNonQueries(SaveQuery);
            } catch (Exception e) { throw new Exception("p_CreateAccountMapTable: " + e.Message); }
        }

        static bool p_existMappadTable()
        {
            try { 
                string qry = "SELECT count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'TransImportAccoutMap'";
                // The count comes back as text. Only a non-null value other than "0" counts as
                // "table exists".
                string checkTable = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<string>(qry, "");

                if (checkTable != null && checkTable != "0")
                    return true;
                else
                    return false;
            } catch (Exception e) { throw new Exception("p_existMappadTable: " + e.Message); }
        }

        static bool p_checkDim(int jounalNo)
        {
            // For each line's mapped dimension with a number, checks y..Dimensjon. A missing
            // dimension gives an error and a line message, while an existing one is checked for a
            // name mismatch. Returns false when any dimension is missing.
            try { 
                bool issues = true;
                int idx = 0;
                foreach (var line in current_jounalEntry.Data)
                {
                    if(line.PelbenorDims2 == null)
                    {
                        idx++;
                        continue;
                    }
                    foreach (var dim in line.PelbenorDims2)
                    { 
                        // DimType is passed as bare digits, such as "4". p_getDimensionsTypeName
                        // finds no "Dim" to strip and looks up type 4 directly.
                        var dimTypeName = p_getDimensionsTypeName(dim.DimType.ToString());
                        string lnMsg = string.Empty;
                        // Dimensions without a number are skipped, so they never produce messages.
                        if (dim.DimTall != null)
                        {
                            var dimCount = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<bool>(string.Format("SELECT COUNT(*) FROM y..Dimensjon where DimType = {0} AND DimTall = {1}", dim.DimType, dim.DimTall), false);
                            if (!dimCount)
                            {
                                issues = false;
                                lnMsg = string.Format("Dimensjon {0} ({1}) - {2} mangler", dimTypeName, dim.DimTall, dim.DimName);
                                if (current_jounalEntry.PayRollErrorList2 == null)
                                    current_jounalEntry.PayRollErrorList2 = new List<PayRollErrors2>();
                                if (current_jounalEntry.PayRollErrorList2.Where(x => x.Description == lnMsg).Count() == 0)
                                    current_jounalEntry.PayRollErrorList2.Add(p_addToError(jounalNo, line.JournalEntryNumber, lnMsg, dim));
                                if (current_jounalEntry.Data[idx].LineMessage == null)
                                    current_jounalEntry.Data[idx].LineMessage = new List<LineMessages>();
                                current_jounalEntry.Data[idx].LineMessage.Add(new LineMessages(dimTypeName, lnMsg));
                            }
                            else
                            {
                                // A name mismatch is only noted on the line and adds no error
                                // entry.
                                lnMsg = p_checkV3DimentionName(dim.DimType, dim.DimTall, dim.DimName);
                                if (lnMsg != null)
                                {
                                    if (current_jounalEntry.Data[idx].LineMessage == null)
                                        current_jounalEntry.Data[idx].LineMessage = new List<LineMessages>();
                                    current_jounalEntry.Data[idx].LineMessage.Add(new LineMessages(dimTypeName, lnMsg));
                                }

                            }
                        }

                    }

                    idx++;


                }
                return issues;
            } catch (Exception e) { throw new Exception("p_checkDim: " + e.Message); }
        }
        static bool p_checkDim(PelbenorDim2 dim, string dimName, ref string lnMsg)
        {
            try { 
                var dimCount = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<bool>(string.Format("SELECT COUNT(*) FROM y..Dimensjon where DimType = {0} AND DimTall = {1}", dim.DimType, dim.DimTall), false);
                if (!dimCount)
                {
                    lnMsg = string.Format("Dimensjon {0} (dim{1}), {2} mangler", dimName, dim.DimType, dim.DimTall);
                    return false;
                }
                return true;

            }
            catch(Exception e) { throw new Exception("p_checkDim: " + e.Message); }
        }

        static string p_getDimensionsTypeName(string colHeader)
        {
            try { 
                // The text left after removing "Dim" must give a non-zero SFInt value. Otherwise
                // no query runs and the result is "".
                if (new Sub_mini().SFInt(colHeader.Replace("Dim", "")) != 0)
                    return PelbenorContextSingleton.Get().RunSingleResultSqlQuery<string>("Select Navn from y..Dimensjonstype where ID = " + colHeader.Replace("Dim", ""), "");
                else
                    return "";
            } catch (Exception e) { throw new Exception("p_getDimensionsTypeName: " + e.Message); }
        }

        static string p_checkV3DimentionName(int? dimttype, int? dimtall, string UmDimName)
        {
            try { 
                // Type 0 is never compared. For other types, any difference from the stored name,
                // letter case included, returns a message that starts with "*NB!".
                if (dimttype != 0)
                {
                    var V3DimName = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<string>(string.Format("Select Navn from y..Dimensjon where DimType = {0} AND DimTall = {1}", dimttype, dimtall), "");
                    if (V3DimName != UmDimName)
                        return $"*NB! Dimensjons navn er utlikt i systemene, V3: '{V3DimName}' / Alridor: '{UmDimName}'";

                }
                return null;

            }
            catch (Exception e) { throw new Exception("p_checkV3DimentionName: " + e.Message); }
        }
        static System.Data.DataTable p_getTransLog()
        {
            try { 
                var dt = new DataTable();
                // Reads the whole log table. PayRollIsPosted filters the rows in memory.
                PelbenorContextSingleton.Get().RunSqlQuery("Select * from c..TransImportLog", out dt);
                return dt;
            }
            catch (Exception e) { throw new Exception("p_getTransLog: " + e.Message); }
        }

        static bool p_CheckLoggTable()
        {
            try { 
                // Returns true whatever ExecuteNonQueries reports, so p_CreateLogg always goes on
                // to the insert, and a failure shows up there.
                string SaveQuery = "IF NOT EXISTS(SELECT * FROM sysobjects WHERE name = 'c..TransImportLog' and xtype = 'U')" +
                    "CREATE TABLE c..TransImportLog(PayRollID INT not null, JournalEntryNo VARCHAR(50) not null, ImportDate DATE, BilagNrList VARCHAR(250))";
                PelbenorContextSingleton.Get().ExecuteNonQueries(SaveQuery);
                return true;
            } catch (Exception e) { throw new Exception("p_CheckLoggTable: " + e.Message); }
        }
        static void p_CreateLogg(int? JournalNo, string journalEntryNumber, string bilagnrlist)
        {
            try { 
                if (p_CheckLoggTable())
                {
                    var safeEntryNumber = journalEntryNumber?.Replace("'", "''");
                    var safeBilagnrList = bilagnrlist?.Replace("'", "''");
                    // Values are given in table column order: PayRollID, JournalEntryNo,
                    // ImportDate as yyyyMMdd, and BilagNrList. The quotes in the entry number and
                    // in the list are doubled first.
                    var SaveQuery = $"INSERT INTO c..TransImportLog VALUES('{JournalNo}','{safeEntryNumber}','{DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture)}', '{safeBilagnrList}')";
                    var success = PelbenorContextSingleton.Get().ExecuteNonQueries(SaveQuery);
                    if (!success)
                        throw new Exception(PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse"));
                }
            } catch (Exception e) { throw new Exception("p_CreateLogg: " + e.Message); }
        }

        static dynamic p_setUpDynamicObj(string objStr)
        {
            try { 
                // Creates the named late-bound object through ActivexHelper and gives it the V3
                // context through its us property. Every object used in this class gets that
                // context before its first call.
                dynamic us = null;
                var activex = new ActivexHelper();
                activex.CreateObject(objStr, ref us);
                us.us = PelbenorContextSingleton.Get().GetV3Context();
                return us;
            } catch (Exception e) { throw new Exception("p_setUpDynamicObj: " + e.Message); }
        }
    }
}
