using System;
using System.Data;
using pelbenor.edag.lps;

namespace pelbenor.edag.data
{
    /// <summary>
    /// The log of A-meldinger (c..EDAG_Message): one row per message built for sending, with its period, type, user,
    /// the Altinn receipt once sent, its status from the feedback and the message that replaced it. A message is
    /// named by its prefix and id ("AB42"). Status: 0 unknown, 1 ok, 2/3 with deviations, 4 replaced, 5 rejected.
    /// </summary>
    public class MessageLog
    {
        protected const string Sent = "ReceiptID > 0";

        protected static int Year => Pelbenor.BizFactory.PelbenorContextSingleton.Get().Year;

        /// <summary>Sent messages of the year (period, receiptid, edagstatus, id, prefix), the replaced ones only when asked.</summary>
        public DataTable GetValidReceiptList(int year, bool bIncludeReplaced)
            => Db.Query("SELECT Period AS period, ReceiptID AS receiptid, Status AS edagstatus, ID AS id, Prefix AS prefix FROM c..EDAG_Message WHERE Year = @p0 AND "
                + Sent + (bIncludeReplaced ? "" : " AND ISNULL(ReplacedBy,0) = 0") + " ORDER BY ID", year);

        /// <summary>False when a sent message of the period (this year) has no feedback stored yet.</summary>
        public bool HasDownloadedAllReceiptsForPeriod(int period)
            => Db.Value("SELECT COUNT(*) FROM c..EDAG_Message M WHERE Year = @p0 AND Period = @p1 AND " + Sent
                + " AND NOT EXISTS (SELECT 1 FROM c..EDAG_Feedback F WHERE F.ReceiptID = M.ReceiptID)", Year, period).GetSafeInt() == 0;

        public bool PeriodReportedEarlier(int period, int year)
            => Db.Value("SELECT COUNT(*) FROM c..EDAG_Message WHERE Year = @p0 AND Period = @p1 AND " + Sent, year, period).GetSafeInt() > 0;

        public bool PeriodReportedEarlier(int period, int year, MELDINGSTYPE type)
            => Db.Value("SELECT COUNT(*) FROM c..EDAG_Message WHERE Year = @p0 AND Period = @p1 AND MsgType = @p2 AND " + Sent,
                year, period, (int)type).GetSafeInt() > 0;

        public DataTable GetOldMessageInfo(int id)
            => Db.Query("SELECT ReplacedBy AS replaced_by, Period AS period, Year AS year, Prefix AS prefix, ID FROM c..EDAG_Message WHERE ID = @p0 AND "
                + Sent, id);

        /// <summary>Removes a message that was not sent, with the rows logged for it.</summary>
        public void RollBackJob(int id)
        {
            Db.Execute("DELETE FROM c..EDAG_MessageRow WHERE JobID = @p0", id);
            Db.Execute("DELETE FROM c..EDAG_Message WHERE ID = @p0 AND ISNULL(ReceiptID,0) = 0", id);
        }

        public void SetReceiptID(int job, int receipt) => Db.Execute("UPDATE c..EDAG_Message SET ReceiptID = @p0 WHERE ID = @p1", receipt, job);

        /// <summary>Marks message oldId as replaced by newId.</summary>
        public void ReplaceMessage(int oldId, int newId) => Db.Execute("UPDATE c..EDAG_Message SET ReplacedBy = @p0 WHERE ID = @p1", newId, oldId);

        public void RemoveReplacementMessage(int id) => Db.Execute("UPDATE c..EDAG_Message SET ReplacedBy = NULL WHERE ID = @p0", id);

        public int MessageReceiptId(int id) => Db.Value("SELECT ReceiptID FROM c..EDAG_Message WHERE ID = @p0", id).GetSafeInt();

        /// <summary>The receipt of the message named meldingsId (prefix and id).</summary>
        public int MessageReceiptId(string meldingsId) => MessageReceiptId(MessageID(meldingsId));

        /// <summary>The id of the message named meldingsId (prefix and id), or 0.</summary>
        public int MessageID(string meldingsId)
        {
            int id = 0;
            GetMeldingsStatus(meldingsId, ref id);
            return Math.Max(id, 0);
        }

        /// <summary>The status of the message named meldingsId; id becomes its row id, or -1 when there is none.</summary>
        public int GetMeldingsStatus(string meldingsId, ref int id)
        {
            foreach (DataRow r in Db.Query("SELECT ID, Prefix, Status FROM c..EDAG_Message ORDER BY ID").Rows)
                if (Name(r) == meldingsId?.Trim())
                {
                    id = r["ID"].GetSafeInt();
                    return r["Status"].GetSafeInt();
                }
            id = -1;
            return 0;
        }

        /// <summary>The last sent and not replaced message of the period, named with its prefix ("AB42"), or "".</summary>
        public string GetLastValidIDForPeriodWithPrefix(int period, int year)
        {
            DataTable dt = Db.Query("SELECT TOP 1 ID, Prefix FROM c..EDAG_Message WHERE Year = @p0 AND Period = @p1 AND " + Sent
                + " AND ISNULL(ReplacedBy,0) = 0 ORDER BY ID DESC", year, period);
            return dt.Rows.Count > 0 ? Name(dt.Rows[0]) : "";
        }

        public int GetLastValidIDForPeriod(int period, int year)
            => Db.Value("SELECT TOP 1 ID FROM c..EDAG_Message WHERE Year = @p0 AND Period = @p1 AND " + Sent
                + " AND ISNULL(ReplacedBy,0) = 0 ORDER BY ID DESC", year, period).GetSafeInt();

        /// <summary>
        /// The year's messages for the overview: type {R} full month, {AA} employments only, {N} emptied; Action
        /// {download} for a receipt without feedback, {show} when the feedback is stored.
        /// </summary>
        public DataTable GetCorrespondenceList(int year)
        {
            DataTable dt = Db.Query("SELECT M.ID AS id, M.Prefix, '' AS Meldingsid,"
                + " CASE M.MsgType WHEN @p1 THEN '{R}' WHEN @p2 THEN '{AA}' ELSE '{N}' END AS type, M.ReceiptID AS receiptID,"
                + " M.Created AS Dato, M.Period AS Periode, M.Year AS Aar, R.Prefix AS ReplacedPrefix, '' AS replaced, M.ReplacedBy AS replacedby_id,"
                + " M.UserName AS username, ISNULL(M.Status,0) AS Status,"
                + " CASE WHEN ISNULL(M.ReceiptID,0) = 0 THEN '---' WHEN F.ReceiptID IS NULL THEN '{download}' ELSE '{show}' END AS Action"
                + " FROM c..EDAG_Message M LEFT JOIN c..EDAG_Message R ON R.ID = M.ReplacedBy"
                + " LEFT JOIN (SELECT DISTINCT ReceiptID FROM c..EDAG_Feedback) F ON F.ReceiptID = M.ReceiptID"
                + " WHERE M.Year = @p0 ORDER BY M.ID", year, (int)MELDINGSTYPE.INNTEKT, (int)MELDINGSTYPE.kontrollsum);
            foreach (DataRow r in dt.Rows)
            {
                r["Meldingsid"] = Name(r);
                if (r["replacedby_id"] != DBNull.Value)
                    r["replaced"] = r["ReplacedPrefix"].ts() + r["replacedby_id"].ts();
            }
            return dt;
        }

        /// <summary>A message's name: its prefix and id.</summary>
        protected static string Name(DataRow r) => r["Prefix"].ts() + r["ID"].ts();

        public bool HasFeedbackMessage(int receiptId)
            => receiptId > 0 && Db.Value("SELECT COUNT(*) FROM c..EDAG_Feedback WHERE ReceiptID = @p0", receiptId).GetSafeInt() > 0;

        /// <summary>Sets the status; bByUser tells a change made in the overview from one read from the feedback.</summary>
        public void UpdateCorrespondenceStatus(int id, int status, bool bByUser)
            => Db.Execute("UPDATE c..EDAG_Message SET Status = @p0, StatusByUser = @p1 WHERE ID = @p2", status, bByUser, id);
    }

    /// <summary>
    /// The message being built: Init opens it in the log, AddLogEntry records each database row (employee,
    /// employment, leave, transaction, stay) that went into it (c..EDAG_MessageRow).
    /// </summary>
    public class ReportedLog : MessageLog
    {
        public int CurrentJobId { get; private set; }
        public int currentPeriod { get; private set; }
        public int currentYear { get; private set; }

        public void Init(string user, int period, int year, string prefix, MELDINGSTYPE type)
        {
            currentPeriod = period;
            currentYear = year;
            CurrentJobId = Db.Value("INSERT INTO c..EDAG_Message (Prefix, Period, Year, MsgType, UserName, Created, Status) OUTPUT INSERTED.ID"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, 0)", prefix ?? "", period, year, (int)type, user ?? "", DateTime.Now).GetSafeInt();
        }

        public void AddLogEntry(LOG_DBTABLE table, int id)
            => Db.Execute("INSERT INTO c..EDAG_MessageRow (JobID, TableType, RowID) VALUES (@p0, @p1, @p2)", CurrentJobId, (int)table, id);
    }
}
