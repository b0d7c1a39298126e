using System;
using System.Collections.Generic;

namespace Pelbenor.Platform.Models.Statistics
{
    // Rows of the web platform's statistics route (api/statistics?model=...&select=...): the reply
    // is {"Data":[...]} with one flat object per row, named by the select's aliases, or by
    // {Path}_{Field} (last path part) for fields of expanded paths such as Lines.Account.*.

    public class PayRollList
    {
        public PayRoll[] Data { get; set; }
    }

    public class PayRoll
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public int? StatusCode { get; set; }
        public string JournalEntryNumber { get; set; }
    }

    /// <summary>The lines of one journal entry, with the problems found when checking them against V3.</summary>
    public class JounalEntry
    {
        public JounalEntryPostList[] Data { get; set; }
        public int JounalNo { get; set; }
        public List<PayRollErrors2> PayRollErrorList2 { get; set; }
    }

    /// <summary>One journal entry line (model JournalEntry, expanded Lines, Dimensions, Account, SubAccount), plus what is set here.</summary>
    public class JounalEntryPostList
    {
        public string JournalEntryNumber { get; set; }
        public string Description { get; set; }
        public int? Lines_JournalEntryLineDraftID { get; set; }
        public decimal? Lines_Amount { get; set; }
        public int? Lines_VatTypeID { get; set; }
        public int? Account_AccountID { get; set; }
        public int? Account_AccountNumber { get; set; }
        public string Account_AccountName { get; set; }
        public int? SubAccount_AccountNumber { get; set; }
        public int? Dimensions_ResponsibleID { get; set; }
        public int? Info_ProjectNumber { get; set; }
        public string Info_ProjectName { get; set; }
        public int? Info_DepartmentNumber { get; set; }
        public string Info_DepartmentName { get; set; }
        public int? Info_RegionCode { get; set; }
        public string Info_RegionName { get; set; }
        public string Info_ResponsibleName { get; set; }
        public int? Info_Dimension5Number { get; set; }
        public string Info_Dimension5Name { get; set; }
        public int? Info_Dimension6Number { get; set; }
        public string Info_Dimension6Name { get; set; }
        public int? Info_Dimension7Number { get; set; }
        public string Info_Dimension7Name { get; set; }
        public int? Info_Dimension8Number { get; set; }
        public string Info_Dimension8Name { get; set; }
        public int? Info_Dimension9Number { get; set; }
        public string Info_Dimension9Name { get; set; }
        public int? Info_Dimension10Number { get; set; }
        public string Info_Dimension10Name { get; set; }

        // Set locally from the lines and the mappings
        public int? VatCode { get; set; }
        public int? Dim1 { get; set; }
        public int? Dim2 { get; set; }
        public int? Dim3 { get; set; }
        public int? Dim4 { get; set; }
        public int? Dim5 { get; set; }
        public int? Dim6 { get; set; }
        public int? Dim7 { get; set; }
        public int? Dim8 { get; set; }
        public int? Dim9 { get; set; }
        public int? Dim10 { get; set; }
        public PelbenorAccount2 pelbenorAccounts2 { get; set; }
        public List<PelbenorDim2> PelbenorDims2 { get; set; }
        public List<LineMessages> LineMessage { get; set; }
    }

    public class LineMessages
    {
        public string Field { get; set; }
        public string Message { get; set; }

        public LineMessages(string field, string message)
        {
            Field = field;
            Message = message;
        }
    }

    public class VatTypes
    {
        public VatTypeRow[] Data { get; set; }
    }

    public class VatTypeRow
    {
        public int ID { get; set; }
        public int? VatCode { get; set; }
    }

    /// <summary>A problem found in a journal entry, with the object that fixes it in V3 (PelbenorDim2 or PelbenorAccount2).</summary>
    public class PayRollErrors2
    {
        public string PayRollID { get; set; }
        public string JournalEntryNumber { get; set; }
        public string Description { get; set; }
        public object FixItObject { get; set; }
    }

    /// <summary>An account the journal uses that V3 lacks.</summary>
    public class MissingAccountInfo
    {
        public int? AccountNumber { get; set; }
        public string AccountName { get; set; }
    }

    public class PelbenorAccount2 : MissingAccountInfo
    {
        public int? AccountID { get; set; }
        public string Description { get; set; }
    }

    /// <summary>A dimension value in V3's terms: V3 dimension type, number and name.</summary>
    public class PelbenorDim2
    {
        public int? DimType { get; set; }
        public int? DimTall { get; set; }
        public string DimName { get; set; }

        public PelbenorDim2(int? dimType, int? dimTall, string dimName)
        {
            DimType = dimType;
            DimTall = dimTall;
            DimName = dimName;
        }
    }

    /// <summary>A dimension value in the platform's terms: platform dimension type, number and name.</summary>
    public class UmDim
    {
        public int UmDimType { get; set; }
        public int? UmDimTall { get; set; }
        public string UmDimName { get; set; }

        public UmDim(int umDimType, int? umDimTall, string umDimName)
        {
            UmDimType = umDimType;
            UmDimTall = umDimTall;
            UmDimName = umDimName;
        }
    }

    /// <summary>A trace link between a payment and its employee or payroll run (model Tracelink, wrap=false).</summary>
    public class TracelinkElement
    {
        public int PaymentID { get; set; }
        public string TracelinkSourceEntityName { get; set; }
        public int TracelinkSourceInstanceID { get; set; }
        public int EmployeeID { get; set; }
        public int EmployeeNumber { get; set; }
        public int PayrollRunID { get; set; }
    }
}
