/*
 * Copies a file's bytes between disk and a blob column of the table selected by DBTable,
 * optionally packing them as a single-entry zip archive. GetFileFromDB reads a blob with
 * Extensions.GetBlob and writes it to a path, and StoreFileInDB reads a file and writes it with
 * Extensions.UpdateBlob; UseZip must match on both sides, because the stored bytes are either a
 * zip archive or the raw file. Each public operation clears LastException first, and p_ReportError
 * logs and records any failure so callers can check LastErrorMessage after a false result instead
 * of catching.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Documents
{
  public class BinDataHelper
  {
    #region Propertes

    /// <summary>
    /// Holds the last failure recorded by p_ReportError; SetDBTable, GetFileFromDB and
    /// StoreFileInDB reset it to null at their start, so it only describes the most recent call.
    /// </summary>
    public Exception LastException { get; private set; }

    public string LastErrorMessage => LastException?.Message;

    public DocumentTable DBTable { get; set; }

    public bool UseZip { get; set; }

    #endregion

    #region Contruktor

    public BinDataHelper(DocumentTable useTable)
    {
      DBTable = useTable;
    }

    public BinDataHelper() : this(DocumentTable.dok) { }

    #endregion

    #region Public methods

    public string GetLastErrorMessage() 
    {
      return LastErrorMessage;
    }
    public void SetUseZip(bool zipEnabled)
    {
      UseZip = zipEnabled;
    }
    /// <summary>
    /// Returns true and switches DBTable only when the name parses to a DocumentTable member;
    /// otherwise DBTable keeps its old value and false is returned.
    /// </summary>
    public bool SetDBTable(string tableName)
    {
      try 
      {
        LastException = null;
        // A null tableName throws here; the catch reports it and the method returns false.
        string sourceString = tableName.ToLower();
        // Keeps only the part after the last dot, so "Dbo.Dok" becomes "dok"; a dot at position 0
        // is not stripped, so ".dok" stays as it is and fails to parse.
        int dotPos = sourceString.LastIndexOf('.');
        if (dotPos > 0)
        {
          sourceString = sourceString.Substring(dotPos + 1);
        }
        sourceString = sourceString.Trim();

        DocumentTable docTable; 
        // The parse ignores case, and Enum.TryParse also accepts numeric strings.
        if (Enum.TryParse<DocumentTable>(sourceString, true, out docTable))
        {
          DBTable = docTable;
          return true;
        }
      }
      catch (Exception exc)
      {
        p_ReportError(new StackFrame(), exc);
      }
      return false;
    }
    /// <summary>
    /// Rejects a key of zero or below, and throws when the table has no blob for the key; the
    /// destination file is opened only after the blob has been found.
    /// </summary>
    public bool GetFileFromDB(string storeInFullPath, int primaryKey, string password, bool throwExceptions)
    {
      FileStream fsDest = null;
      LastException = null;
      try 
      {
        if (primaryKey <= 0)
        {
          throw new ArgumentException(string.Format("Can not get file from database. Invalid primary key provided ({0})", primaryKey));
        }

        byte[] fileContent = Extensions.GetBlob(DBTable, primaryKey);
        if (fileContent == null)
        {
          throw new Exception(string.Format("No bindata found for id {0}. Document table type: {1}", primaryKey, DBTable.ToString()));
        }

        using (MemoryStream msDBContent = new MemoryStream(fileContent))
        {
          msDBContent.Seek(0, SeekOrigin.Begin);
          // An existing file is truncated with SetLength(0) so that shorter content leaves no
          // trailing bytes from the old file.
          if (File.Exists(storeInFullPath))
          {
            fsDest = File.OpenWrite(storeInFullPath);
            fsDest.SetLength(0);
          }
          else
          {
            fsDest = File.Create(storeInFullPath);
          }

          if (UseZip)
          {
            using (ZipFile zf = ZipFile.Read(msDBContent))
            {
              // Only single-entry archives are accepted; an archive with no entries makes First()
              // below throw, and the exception goes to the same catch.
              if (zf.Entries.Count > 1)
              {
                throw new Exception(string.Format("Zip file contains more than 1 entry. This is not supported. Primary key: {0}. Datatable: {1}", primaryKey, DBTable.ToString()));
              }
              ZipEntry ze = zf.Entries.First();

              // The password is applied only to encrypted entries, so an unencrypted archive
              // extracts whatever password is passed.
              if (ze.Encryption != EncryptionAlgorithm.None)
              {
                ze.Password = password;
              }

              ze.Extract(fsDest);
            }
          }
          else 
          {
            msDBContent.CopyTo(fsDest);
          }
        }
        return true;
      }
      catch (Exception exc)
      {
        p_ReportError(new StackFrame(), exc);
        if (throwExceptions)
          throw;
      }
      finally 
      {
        // The destination stream is closed on every path, including when the catch rethrows.
        if (fsDest != null)
        {
          fsDest.Dispose();
        }
      }

      return false;
    }

    /// <summary>
    /// Validates the key and the file's existence before anything is written; with UseZip the file
    /// is zipped in memory, otherwise its raw bytes are sent, and the result of UpdateBlob becomes
    /// the return value.
    /// </summary>
    public bool StoreFileInDB(string fileName, int primaryKey, string password, bool useAsync, bool throwExceptions)
    {
      try 
      {
        LastException = null;
        if (primaryKey <= 0)
        {
          throw new ArgumentException(string.Format("Can not store file in database. Invalid primary key provided ({0})", primaryKey));
        }
        if (string.IsNullOrEmpty(fileName))
        {
          throw new ArgumentException("Can not store file in datbase. Argument \"fileName\" is empty");
        }
        if (!File.Exists(fileName))
        {
          throw new ArgumentException("Can not store file in datbase. File not found. Filename given: " + fileName);
        }
        if (UseZip)
        {
          using (ZipFile zf = new ZipFile())
          {
            using (MemoryStream ms = new MemoryStream())
            {
              // A blank or whitespace password leaves the archive unencrypted.
              if (!string.IsNullOrWhiteSpace(password))
              {
                zf.Password = password;
              }

              // The empty directory argument stores the entry under its bare file name, without
              // the source folder path.
              zf.AddFile(fileName, string.Empty);
              zf.Save(ms);
              return Extensions.UpdateBlob(DBTable, primaryKey, ms.ToArray(), useAsync);
            }
          }
        }
        else
        {
          return Extensions.UpdateBlob(DBTable, primaryKey, File.ReadAllBytes(fileName), useAsync);
        }
      }
      catch (Exception exc)
      {
        p_ReportError(new StackFrame(), exc);
        if (throwExceptions)
          throw;
      }
      return false;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Logs with the caller's stack frame and then records the exception for LastException and
    /// LastErrorMessage.
    /// </summary>
    private void p_ReportError(StackFrame sf, Exception ex)
    {
      PELBENORHelper.LogException(sf, ex);
      LastException = ex;
    }
    
    #endregion
  }
}
