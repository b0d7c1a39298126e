using Vici.CoolStorage;

namespace Pelbenor.Documents.Data
{
    /// <summary>A standard report (a..Rep_Report); the blob holds the report file.</summary>
    [MapTo("a..Rep_Report")]
    public abstract class PelbenorReportData : CSObject<PelbenorReportData, int>
    {
        public abstract int ID { get; set; }
        public abstract byte[] FileBlob { get; set; }
    }

    /// <summary>A client's own report (c..Rep_Report_Local).</summary>
    [MapTo("c..Rep_Report_Local")]
    public abstract class PelbenorLocalReportData : CSObject<PelbenorLocalReportData, int>
    {
        public abstract int ID { get; set; }
        public abstract byte[] FileBlob { get; set; }
    }

    /// <summary>A client's report template (c..ReportTemplate); the blob is its logo image.</summary>
    [MapTo("c..ReportTemplate")]
    public abstract class PelbenorClientLogoData : CSObject<PelbenorClientLogoData, int>
    {
        public abstract int ID { get; set; }
        public abstract byte[] image { get; set; }
    }
}
