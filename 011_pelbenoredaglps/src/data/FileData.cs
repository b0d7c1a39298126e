using System;
using System.IO;
using System.Linq;

namespace pelbenor.edag.data
{
    /// <summary>
    /// The files of a sent message, by its Altinn receipt: the attachment that was sent, as the Altinn client keeps
    /// it in its archive (the folder named by the ALTINN_FOLDER setting, one folder per receipt), and the feedback
    /// downloaded for it, stored in c..EDAG_Feedback.
    /// </summary>
    public class FileData
    {
        internal static string ArchiveFolder => Environment.GetEnvironmentVariable("ALTINN_FOLDER")
            ?? Path.Combine(Path.GetTempPath(), "altinn");

        private static string Attachment(int receiptId)
        {
            string dir = Path.Combine(ArchiveFolder, receiptId.ToString(), "attachment");
            return Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault() : null;
        }

        public byte[] GetAttachementData(int receiptId)
        {
            string file = Attachment(receiptId);
            return file == null ? null : File.ReadAllBytes(file);
        }

        public string GetAttachmentFileName(int receiptId)
        {
            string file = Attachment(receiptId);
            return file == null ? null : Path.GetFileName(file);
        }

        public byte[] GetFeedbackData(int receiptId)
            => Db.Value("SELECT TOP 1 Data FROM c..EDAG_Feedback WHERE ReceiptID = @p0 ORDER BY Saved DESC", receiptId) as byte[];

        public void SaveFeedbackData(int receiptId, string archiveRef, byte[] data)
            => Db.Execute("INSERT INTO c..EDAG_Feedback (ReceiptID, ArchiveRef, Data, Saved) VALUES (@p0, @p1, @p2, @p3)",
                receiptId, archiveRef ?? "", data, DateTime.Now);
    }
}
