/*
 * Wraps a stored document row (DocumentData) and its archive-code link, and can also build a new,
 * unsaved document from a file, a FileInfo or a byte array. Loading goes through the static
 * GetDocument/GetDocuments methods and MapFromDataObject. Saving runs MapToDataObject, which
 * copies the properties back and zips the content into BinData, then saves the row and, once the
 * row has an ID, the archive-code link, all inside one transaction unless a caller's transaction
 * is already active. Reading content either unzips BinData, using the "documentkey" user setting
 * as the password, or falls back to the file named by binHeader. Extracted files go to a temp
 * folder whose path is cached in a static field shared by all instances.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Diagnostics;
using Vici.CoolStorage;
using Pelbenor.Common.HelpLib;
using Ionic.Zip;
using Pelbenor.BizFactory;
using Pelbenor.Documents.Data;
using System.Collections.Generic;
using System.Text;
using Pelbenor.ArchiveCode;
using System.Security.Cryptography;

namespace Pelbenor.Documents
{
  public class Document
  {
    internal static int DOCUMENT_CATEGORY = 2;

    #region private fieds

    private DocumentData _docData;
    private ArchiveCodeLink _archiveCodeLink;
    private byte[] _unsavedContent;

    static string _tmpFolder;

    #endregion

    #region Public properties
    
    /// <summary>
    /// Falls back to the file-name part of Path when Name is null or empty.
    /// </summary>
    public string DisplayName
    {
      get 
      {
        if (!string.IsNullOrEmpty(this.Name))
          return this.Name;

        return System.IO.Path.GetFileName(this.Path);
      }
    }

    public string Name { get; set; }
    public string Description { get; set; }
    public string Sign { get; set; }

    /// <summary>
    /// Stays 0 until a data object exists, either from loading or from the mapping step of the
    /// first Save.
    /// </summary>
    public int ID 
    {
      get 
      {
        if (_docData == null)
          return 0;

        return _docData.ID;
      }
    }

    public string Path { get; set; }
    public int AreaId { get; set; }
    public int FkCategory { get; set; }
    public int FkId { get; set; }
    public int StandardDocId { get; set; }
    public int FiletypeID { get; set; }
    public int ParentDocID { get; set; }
    public int Size { get; set; }
    public bool Incoming { get; set; }
    public bool ReadOnly { get; set; }
    public int SenderNameID { get; set; }
    public int Status { get; set; }
    public int CategoryID { get; set; }
    public DateTime Date { get; set; }
    public string ArchiveRef { get; set; }
    public string EmailSender { get; set; }
    public string MimeType { get; set; }

    /// <summary>
    /// Only true when the loaded or mapped row carries a non-empty BinData; a document whose
    /// content lives only at Path reports false.
    /// </summary>
    public bool HasBlobData 
    { 
      get 
      {
        if (_docData == null)
          return false;

        return _docData.BinData != null && _docData.BinData.Length > 0;
      } 
    }
    public ArchiveCodeLink ArchiveLink 
    {
      get { return _archiveCodeLink; }
      set { _archiveCodeLink = value; }
    }

    /// <summary>
    /// _docData is set by the loading constructor or by MapToDataObject during Save, so this
    /// becomes true once a save has mapped its data, even if the row save that follows fails.
    /// </summary>
    public bool ExistInDB 
    {
      get 
      {
        return this._docData != null;
      }
    }

    /// <summary>
    /// Uses integer division, so a Size of 500 bytes shows "0 KB". Size 3,145,728 gives kbSize
    /// 3072, which is above 1024, so it shows "3 MB". Size 1,048,576 gives kbSize 1024, which is
    /// not above 1024, so it shows "1024 KB".
    /// </summary>
    public string DisplaySize 
    {
      get 
      {
        if (this.Size == 0)
          return "0 KB";
        
        long kbSize = Size / 1024;
        if (kbSize > 1024)
        {
          return string.Format("{0} MB", Math.Round(kbSize / 1024d, 2));
        }
        return string.Format("{0} KB", kbSize);  
      }
    }
    #endregion

    #region Constructors

    public Document() 
    {
    }

    /// <summary>
    /// Used by the loaders; a positive archiveCode fetches the existing link for this document's
    /// ID, which is available because MapFromDataObject has already run.
    /// </summary>
    internal Document(DocumentData data, int archiveCode = 0)
    {
      _docData = data;
      MapFromDataObject();

      if (archiveCode > 0)
      {
        _archiveCodeLink = ArchiveCodeLink.Get(archiveCode, ArchiveCodeType.Document, ID);
      }
    }
    public Document(PELBENORFileInfo fi, string description, bool incoming, int archiveCode = 0)
    {
      if (fi == null)
        throw new ArgumentNullException("Fileinfo can not be null");

      this.Name = fi.Name;
      this.Path = fi.GetFullName();
      this.Size = PELBENORConvert.ToInt(fi.GetLength());
      this.Date = DateTime.Now;
      this.Sign = getCurrentUser();
      this.Description = description;
      this.Incoming = incoming;
      // Only the archive code is set on the new link; p_CheckArchiveCodeLink fills in the foreign
      // key and type and saves the link after the document row exists.
      if (archiveCode > 0)
      {
        this._archiveCodeLink = new ArchiveCodeLink();
        this._archiveCodeLink.ArchiveCode = archiveCode;
      }
    }
    public Document(FileInfo fi, string description, bool incoming, int archiveCode = 0)
    {
      if (fi == null)
        throw new ArgumentNullException("Fileinfo can not be null");

      this.Name = fi.Name;
      this.Path = fi.FullName;
      this.Size = PELBENORConvert.ToInt(fi.Length);
      this.Date = DateTime.Now;
      this.Sign = getCurrentUser();
      this.Description = description;
      this.Incoming = incoming;
      if (archiveCode > 0)
      {
        this._archiveCodeLink = new ArchiveCodeLink();
        this._archiveCodeLink.ArchiveCode = archiveCode;
      }
    }

    /// <summary>
    /// Keeps the bytes in _unsavedContent until a successful save; content must not be null because
    /// its length becomes Size.
    /// </summary>
    public Document(byte[] content, string name, string description, string path, DateTime date, bool incoming, int archiveCode = 0)
    {
      this._unsavedContent = content;
      this.Size = this._unsavedContent.Length;
      this.Name = name;
      this.Description = description;
      this.Path = path;
      this.Incoming = incoming;
      this.Date = date;
      this.Sign = getCurrentUser();
      if (archiveCode > 0)
      {
        this._archiveCodeLink = new ArchiveCodeLink();
        this._archiveCodeLink.ArchiveCode = archiveCode;
      }
    }

    public Document(string name, string description, string path, int size, DateTime date, bool incoming)
    {
      this.Name = name;
      this.Description = description;
      this.Path = path;
      this.Size = size;
      this.Incoming = incoming;
      this.Date = date;
      this.Sign = getCurrentUser();
    }

    #endregion

    #region public static Methods
    
    /// <summary>
    /// Validates both arguments, then collects the documents of every archive-code link for the
    /// foreign key. It returns null when there are no links and passes a single link straight
    /// through.
    /// </summary>
    public static List<Document> GetDocuments(int archCodeType, int foreignKey)
    {
      if (foreignKey <= 0)
      {
        throw new ArgumentException(string.Format("Invalid foreignkey: {0}", foreignKey));
      }
      if (!Enum.IsDefined(typeof(ArchiveCodeType), archCodeType))
      {
        throw new ArgumentException(string.Format("Arkivkodetype {0} er ikke definert", archCodeType));
      }

      var arLinks = ArchiveCodeLink.GetByForeignKey(foreignKey, (ArchiveCodeType)archCodeType);
      if (arLinks.IsNullOrEmplty())
      {
        return null;
      }
      if (arLinks.Count == 1)
      {
        return GetDocuments(arLinks[0].ArchiveCode);
      }
      List<Document> docList = new List<Document>();
      foreach (var link in arLinks)
      {
        docList.AddRange(GetDocuments(link.ArchiveCode));
      }
      return docList;
    }

    /// <summary>
    /// Returns null rather than throwing when no row has the ID.
    /// </summary>
    public static Document GetDocument(int id)
    {
      if (id <= 0)
      {
        throw new ArgumentException("Invalid ID, must be greater than zero");
      }
      DocumentData data = CSObject<DocumentData, int>.ReadSafe(id);
      if (data == null)
      {
        return null;
      }
      return new Document(data);
    }

    /// <summary>
    /// A null result from the data layer is passed through as null; each document is built with the
    /// archive code, so its link is loaded too.
    /// </summary>
    public static List<Document> GetDocuments(int archiveCode)
    {
      if (archiveCode <= 0)
      {
        throw new ArgumentException("ArchiveCode must be greater than zero");
      }
      var dataElements = DocumentData.GetDocuments(archiveCode);
      if (dataElements == null)
      {
        return null;
      }
      List<Document> returnList = new List<Document>(dataElements.Count);
      foreach (var docData in dataElements)
      {
        returnList.Add(new Document(docData, archiveCode));
      }
      return returnList;
    }

    #endregion

    #region public Methods
    public bool Save(bool throwExceptions)
    {
      return p_Save(throwExceptions);
    }

    public bool Save()
    {
      return p_Save(false);
    }

    /// <summary>
    /// Order matters. The row must save first because p_CheckArchiveCodeLink needs the new ID.
    /// Commit runs only if both the row and the link saved, and only for a transaction created
    /// here; under a caller's transaction, committing is left to that caller. _unsavedContent is
    /// cleared only on full success, so a retry zips it again.
    /// </summary>
    private bool p_Save(bool throwExceptions)
    {
      StringBuilder logBuilder = new StringBuilder("Entering Document.Save() Method > ");
      CSTransaction trans = null;
      bool returnValue = false;
      try
      {
        logBuilder.Append(string.Format(" Mapping to dataobject. Blob in memory={0} > ", _unsavedContent != null));
        if (MapToDataObject())
        {
          if (!PelbenorContextSingleton.Get().IsTransActive)
          {
            logBuilder.Append(" Transaction is not active - Creating own trans > ");
            trans = new CSTransaction(IsolationLevel.ReadCommitted);
          }
          else
          {
            logBuilder.Append(" Transaction ALREADY active > ");
          }
          logBuilder.Append(" Calling SaveWithAutoID on documentData > ");
          if (_docData.SaveWithAutoID(false))
          {
            logBuilder.Append(" checking ArchiveCodeLink > ");
            if (p_CheckArchiveCodeLink())
            {
              returnValue = true;
              this._unsavedContent = null;
              if (trans != null)
              {

                logBuilder.Append(" Save OK - Commiting Transaction > ");
                trans.Commit();
              }
            }
          }
        }

      }
      catch (Exception exc)
      {
        // Unless throwExceptions is set, a failure is only logged and the method returns false.
        PELBENORHelper.LogException(new StackFrame(), exc);
        if (throwExceptions)
          throw;
      }
      finally
      {
        // Dispose runs whether or not Commit was reached, which ends a transaction created here
        // that was not committed.
        if (trans != null)
        {
          logBuilder.Append(" Disposing transaction (rollback if not commited) > ");
          trans.Dispose();
        }

        logBuilder.Append(" End of Document.Save() Method ");

        // The step trail is written through the exception logger only when detailed logging is on.
        if (PelbenorContextSingleton.Get().IsDetailedLoggingEnabled)
        {
          PELBENORHelper.LogException(new StackFrame(), new Exception(logBuilder.ToString()));
        }
      }

      return returnValue;
    }

    /// <summary>
    /// A document that was never loaded or saved counts as deleted. The link is removed before the
    /// row, and the row is deleted only if the link deletion succeeded. Errors are logged and
    /// always rethrown.
    /// </summary>
    public bool Delete()
    {
      if (_docData == null)
        return true;

      bool result = true;
      CSTransaction trans = null;
      try
      {
        if (!PelbenorContextSingleton.Get().IsTransActive)
          trans = new CSTransaction(IsolationLevel.ReadCommitted);

        if (this._archiveCodeLink != null)
        {
          result = _archiveCodeLink.Delete();
        }
        if (result)
          result = _docData.Delete();

        if (result && trans != null)
        {
          trans.Commit();
        }
      }
      catch (Exception excp)
      {
        PELBENORHelper.LogException(new StackFrame(), excp);
        throw;
      }
      finally
      {
        if (trans != null)
          trans.Dispose();
      }
      return result;
    }

    /// <summary>
    /// Produces a temp-file copy and returns its path. Without BinData it copies the file named by
    /// binHeader, and it throws if that file is gone. With BinData it extracts the first zip entry
    /// into memory and writes it to a uniquely named file. Either way, the name gets the extension
    /// from Path, and ChangeNameIfExist avoids overwriting earlier copies.
    /// </summary>
    public string GetBinDataFile()
    {
      StringBuilder sb = new StringBuilder("Entering GetBinDataFile()");
      try
      {
        string fullPath = GetTempFolder();
        string storedFn = string.Empty;
        string returnValue = null;
        sb.Append(string.Format(" > ID: {0}, Full path (when stored): {1}", ID, Path));
        sb.Append(" > found tmp-folder: " + fullPath);
        if (_docData.BinData == null || _docData.BinData.Length == 0)
        {
          sb.Append(" > NO BINDATA, loading file from disk");
          if (File.Exists(this._docData.binHeader))
          {
            sb.Append(" > File found from binheader: " + _docData.binHeader);
            returnValue = PELBENORFileInfo.ChangeNameIfExist(System.IO.Path.Combine(fullPath, System.IO.Path.GetFileName(_docData.binHeader)));
            sb.Append(" > Full path for TMP-file: " + returnValue);
            File.Copy(_docData.binHeader, returnValue);
          }
          else
          {
            throw new Exception(string.Format("No bindata was found on document with id: {0}. File not found from BinHeader-value: \"{1}\". Reason: Document is moved or deleted",
              _docData.ID, _docData.binHeader));
          }
        }
        else
        {
          sb.Append(" > bindata found, loading stream");
          using (Stream ms = new MemoryStream(_docData.BinData))
          {
            sb.Append(" > loading stream into ZIP-component");
            using (ZipFile zf = ZipFile.Read(ms))
            {
              // The password comes from the "documentkey" user setting, defaulting to empty, and
              // is applied only to encrypted entries.
              string key = PelbenorContextSingleton.Get().GetUSProp<string>("documentkey", "");
              ZipEntry ze = zf.Entries.First();
              ze.FileName = p_SetExtension(System.IO.Path.GetFileName(ze.FileName));
              string tmpFN = System.IO.Path.Combine(fullPath, ze.FileName);
              if (ze.Encryption != EncryptionAlgorithm.None)
              {
                ze.Password = key;
              }

              sb.Append(" > TMP file, fullpath: " + tmpFN);
              using (MemoryStream ms1 = new MemoryStream())
              {
                sb.Append(" > Memorystream created, extracting to stream");
                ze.Extract(ms1);

                storedFn = PELBENORFileInfo.ChangeNameIfExist(tmpFN);

                sb.Append(" > Writing unzipped stream to filename: " + storedFn);
                using (FileStream fs = System.IO.File.Create(storedFn))
                {

                  ms1.Seek(0, SeekOrigin.Begin);
                  ms1.CopyTo(fs);
                }
              }
            }
          }
          returnValue = storedFn;
        }
        return returnValue;
      }
      catch (Exception exc)
      {
        // The rethrown exception is the original one; the logged copy adds the step trail from sb
        // to show how far the method got.
        PELBENORHelper.LogException(new StackFrame(), new Exception("Message: " + exc.Message + ". Inner exception:" + exc.InnerException?.Message + ". DebugInfo: " + sb.ToString()));
        throw;
      }
    }

    /// <summary>
    /// The caller owns the returned stream, which is positioned at 0. It is either a read-only
    /// FileStream opened with FileShare.ReadWrite, so other handles may still write to the file, or
    /// a MemoryStream holding the extracted first zip entry; filename receives the matching name.
    /// </summary>
    public Stream GetBinData(out string filename)
    {
      Stream retVal = null;
      filename = null;
      try
      {

        if (_docData.BinData == null || _docData.BinData.Length == 0)
        {
          //load file from filesystem pointed to by header-value
          if (File.Exists(this._docData.binHeader))
          {
            retVal = new FileStream(_docData.binHeader, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            filename = System.IO.Path.GetFileName(_docData.binHeader);
          }
          else
          {
            throw new Exception(string.Format("No bindata was found on document with id: {0}. File not found from BinHeader-value: \"{1}\". Reason: Document is moved or deleted",
              _docData.ID, _docData.binHeader));
          }
        }
        else
        {
          using (Stream ms = new MemoryStream(_docData.BinData))
          {
            using (ZipFile zf = ZipFile.Read(ms))
            {
              string key = PelbenorContextSingleton.Get().GetUSProp<string>("documentkey", "");
              ZipEntry ze = zf.Entries.First();
              ze.FileName = p_SetExtension(System.IO.Path.GetFileName(ze.FileName));
              if (ze.Encryption != EncryptionAlgorithm.None)
              {
                ze.Password = key;
              }
              filename = ze.FileName;
              retVal = new MemoryStream();
              ze.Extract(retVal);
            }
          }
        }
        retVal.Seek(0, SeekOrigin.Begin);
        return retVal;
      }
      catch (Exception exc)
      {
        // A partly filled stream is disposed before rethrowing, so the caller never receives an
        // unusable stream.
        if (retVal != null)
          retVal.Dispose();

        PELBENORHelper.LogException(new StackFrame(), exc);
        throw;
      }
    }

    #endregion

    #region private methods
    /// <summary>
    /// Replaces the extension of tmpFN with the one from Path, so entry "scan.tmp" with Path
    /// "C:\x\report.pdf" becomes "scan.pdf". When Path is empty, has no extension or causes an
    /// error, tmpFN is returned unchanged.
    /// </summary>
    private string p_SetExtension(string tmpFN) 
    {
      try
      {
        if (!string.IsNullOrEmpty(this.Path))
        {
          string ext = System.IO.Path.GetExtension(Path);
          if (!string.IsNullOrEmpty(ext))
          {
            return System.IO.Path.ChangeExtension(tmpFN, ext);
          }
        }
      }
      catch (Exception exc)
      {
        PELBENORHelper.LogException(new StackFrame(), exc);
      }

      return tmpFN;
    }

    /// <summary>
    /// Uses the context's user name. When that is empty or "0", it looks up the name by
    /// CurrentUserId, and the value may still be empty if no row is found.
    /// </summary>
    private string getCurrentUser()
    {
      string retVal = PelbenorContextSingleton.Get().CurrentUserName;
      if (string.IsNullOrEmpty(retVal) || retVal == "0")
      {
        DataTable dt = new DataTable();
        PelbenorContextSingleton.Get().RunSqlQuery("Select Name from uniadmin..adm_User where id =" + PelbenorContextSingleton.Get().CurrentUserId, out dt);
        if (dt != null && dt.Rows.Count > 0 && dt.Rows[0][0] != null)
        {
          retVal = dt.Rows[0][0].ToString();
        }
      }
      return retVal;
    }

    private string generateTmpFileName()
    {
      return PELBENORFileInfo.ChangeNameIfExist(System.IO.Path.Combine(GetTempFolder(), System.IO.Path.GetFileName(this.Path)));
    }

    /// <summary>
    /// The folder is computed once and cached in a static field for all instances. GetTempPath ends
    /// with a separator, so the concatenation names a subfolder; if creating it fails, the temp
    /// root itself is cached.
    /// </summary>
    private static string GetTempFolder()
    {
      if (!string.IsNullOrEmpty(_tmpFolder))
        return _tmpFolder;

      try
      {
        _tmpFolder = System.IO.Path.GetTempPath() + @"pelbenorDocuments";
        if (!Directory.Exists(_tmpFolder))
        {
          Directory.CreateDirectory(_tmpFolder);
        }
      }
      catch (Exception exc)
      {
        PELBENORHelper.LogException(new StackFrame(), exc);
        _tmpFolder = System.IO.Path.GetTempPath();
      }
      return _tmpFolder;
    }
    
    /// <summary>
    /// Runs only when the document's archive code has OCRCache entries. It finds the OCR record
    /// whose hash matches the file at Path and points that record at this document's ID. Any error,
    /// such as Path not being readable, is logged and ignored.
    /// </summary>
    private void p_CheckUpdateOCRCacheLink()
    {
      try 
      {
        if (ArchiveLink != null && ArchiveLink.ArchiveCode > 0 && ArchiveCodeLink.GetEntries(ArchiveLink.ArchiveCode, ArchiveCodeType.OCRCache) != null)
        {
          
          var ocrData = OcrDocData.GetByMD5(p_GenerateMD5(this.Path));
          if (ocrData != null)
          {
              ocrData.DokID = this.ID;
              ocrData.Save();
          }
        }
      }
      catch (Exception exc)
      {
        PELBENORHelper.LogException(new StackFrame(), exc);
      }
    }

    /// <summary>
    /// Returns the MD5 of the file as 32 lowercase hex characters with the dashes removed.
    /// </summary>
    private string p_GenerateMD5(string filePath)
    {
      using (var md5 = MD5.Create())
      {
          using (var stream = File.OpenRead(filePath))
          {
              var hash = md5.ComputeHash(stream);
              return BitConverter.ToString(hash).Replace("-", "").ToLower();
          }
      }
    }
    
    /// <summary>
    /// Returns true without doing anything when there is no link, the link has no archive code, or
    /// the link already has a positive ID. Otherwise it confirms the document row exists, binds the
    /// link to this document and saves it. Errors are logged and give false, so p_Save does not
    /// commit.
    /// </summary>
    private bool p_CheckArchiveCodeLink()
    {
      if (_archiveCodeLink == null || _archiveCodeLink.ArchiveCode <= 0 || _archiveCodeLink.ID > 0)
        return true;

      //try to make sure Document is saved on dabase. If not, something is wrong
      try 
      {
        if (!p_IsDocumentSavedInDB())
        {
          throw new Exception("The method p_CheckArchiveCodeLink was called in Pelbenor.Documents.Document before document was saved or the saveprocess has failed");
        }

        _archiveCodeLink.ForeignKey= this.ID;
        _archiveCodeLink.Type = ArchiveCodeType.Document;
        return _archiveCodeLink.Save();
      }
      catch (Exception exc)
      {
        PELBENORHelper.LogException(new StackFrame(), exc);
      }
      return false;
    }

    /// <summary>
    /// An ID of zero or below means the row was never saved, so no query is run.
    /// </summary>
    private bool p_IsDocumentSavedInDB()
    {
      if (this.ID <= 0)
        return false;

      string sql = string.Format("Select top 1 ID from c..Dok where ID = {0}", this.ID);

      return PelbenorContextSingleton.Get().RunSingleResultSqlQuery<int>(sql) > 0;
    }

    /// <summary>
    /// Copies every column of the row into the public properties; binHeader becomes Path, and the
    /// integer flags become booleans when they are above zero.
    /// </summary>
    private void MapFromDataObject()
    {
      if (_docData == null)
        return;

      this.Path = _docData.binHeader;
      this.AreaId = _docData.bruksomradeId;
      this.FkCategory = _docData.Fk_kategori;
      this.FkId = _docData.Fk_Id;
      this.StandardDocId = _docData.StdDokId;
      this.FiletypeID = _docData.FiltypeID;
      this.ParentDocID = _docData.ParentDokID;
      this.Size = _docData.Storrelse;
      this.Incoming = _docData.Incoming > 0;
      this.ReadOnly = _docData.ReadOnly > 0;
      this.SenderNameID = _docData.AvsenderNameID;
      this.Status = _docData.Status;
      this.CategoryID = _docData.DokKategoriID;
      this.Date = _docData.Dato;
      this.Name = _docData.doknavn;
      this.Description = _docData.Beskrivelse;
      this.Sign = _docData.Signatur;
      this.ArchiveRef = _docData.Arkivref;
      this.EmailSender = _docData.EmailAvsender;
      this.MimeType = _docData.MimeType;
    }

    /// <summary>
    /// Creates the data object on first save and copies the properties back. The four text fields
    /// are cut to their column lengths. Content is zipped into BinData from _unsavedContent if
    /// present, otherwise from the file at Path, and the archive is encrypted when "documentkey" is
    /// not blank. When Path points nowhere, the failure is only logged and existing BinData is
    /// kept. The method returns true in all cases, and exceptions are rethrown.
    /// </summary>
    private bool MapToDataObject()
    {
      try 
      {
        if (_docData == null)
          _docData = CSObject<DocumentData>.New();

        _docData.bruksomradeId = this.AreaId;
        _docData.Fk_kategori = this.FkCategory;
        _docData.Fk_Id = this.FkId;
        _docData.StdDokId = this.StandardDocId;
        _docData.FiltypeID = this.FiletypeID;
        _docData.ParentDokID = this.ParentDocID;
        _docData.Storrelse = this.Size;
        _docData.Incoming = this.Incoming ? 1 : 0;
        _docData.ReadOnly = this.ReadOnly ? 1 : 0;
        _docData.AvsenderNameID = this.SenderNameID;
        _docData.Status = this.Status;
        _docData.DokKategoriID = this.CategoryID;
        _docData.Dato = this.Date;
        _docData.binHeader = this.Path;
        _docData.doknavn = this.Name;
        _docData.Beskrivelse = this.p_CropField(this.Description, nameof(_docData.Beskrivelse));
        _docData.Signatur = this.p_CropField(this.Sign, nameof(_docData.Signatur));
        _docData.Arkivref = this.p_CropField(this.ArchiveRef, nameof(_docData.Arkivref));
        _docData.EmailAvsender = this.p_CropField(this.EmailSender, nameof(_docData.EmailAvsender));
        _docData.MimeType = this.MimeType;

        string key = PelbenorContextSingleton.Get().GetUSProp<string>("documentkey", "");
        if (this._unsavedContent != null)
        {
          using (var zf = new ZipFile())
          {
            using (MemoryStream ms = new MemoryStream())
            {
              if (!string.IsNullOrWhiteSpace(key))
              {
                zf.Password = key;
              }

              // In-memory content is stored under Name, which becomes the entry name that
              // GetBinData and GetBinDataFile later read.
              zf.AddEntry(this.Name, this._unsavedContent);
              zf.Save(ms);
              _docData.BinData = ms.ToArray();
            }
          }
          return true;
        }
        else if (!string.IsNullOrEmpty(this.Path))
        {
          if (File.Exists(this.Path))
          {
            using (var zf = new ZipFile())
            {
              using (MemoryStream ms = new MemoryStream())
              {
                if (!string.IsNullOrWhiteSpace(key))
                {
                  zf.Password = key;
                }

                // The empty directory argument keeps only the file's own name inside the archive.
                zf.AddFile(this.Path, string.Empty);
                zf.Save(ms);
                _docData.BinData = ms.ToArray();
              }
            }
            return true;
          }
          PELBENORHelper.LogException(new StackFrame(), new Exception("Could not save bindata. File not found: " + this.Path));
        }
        
        return true;
      }
      catch (Exception exc) 
      {
        PELBENORHelper.LogException(new StackFrame(), exc);
        throw;
      }
    }

    /// <summary>
    /// Truncates only when the data layer reports a positive maximum length for the column; for
    /// example, with a limit of 50 a 70-character description keeps its first 50 characters. Null
    /// or empty values pass through unchanged.
    /// </summary>
    private string p_CropField(string value, string dbField)
    {
      if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(dbField))
        return value;

      string returnValue = value;
      int maxLength = DocumentData.GetColumnMaxLength(dbField);
      if (maxLength > 0 && returnValue.Length > maxLength)
      {
        returnValue = returnValue.Substring(0, maxLength);
      }

      return returnValue;
    }

    #endregion
  }
}
