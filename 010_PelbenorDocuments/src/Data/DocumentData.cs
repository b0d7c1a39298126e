using Vici.CoolStorage;

namespace Pelbenor.Documents.Data
{
    /// <summary>A document of the archive (c..Dok); only the blob is read and written here.</summary>
    [MapTo("c..Dok")]
    public abstract class DocumentData : CSObject<DocumentData, int>
    {
        public abstract int ID { get; set; }
        public abstract byte[] BinData { get; set; }
    }

    public static class DataRecordExtensions
    {
        /// <summary>Saves the record before returning (Save may be left to the storage layer to finish).</summary>
        public static bool SaveSynchronous<T>(this CSObject<T, int> record) where T : CSObject<T, int>
        {
            return record.Save();
        }
    }
}
