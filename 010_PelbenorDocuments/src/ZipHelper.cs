/*
 * Wraps DotNetZip (Ionic.Zip) to create archives from a list of files, extract archives to a
 * folder, and read an archive's comment. It can also store a file in the dok table through
 * BinDataHelper. Each public method clears LastErrorMessage on entry, catches every exception,
 * records its message and returns "" or false instead of throwing. The exception is StoreFileInDB
 * when throwExceptions is set. Callers therefore test for the empty result and then read
 * LastErrorMessage. Zip and UnZip build the archive or entry in a MemoryStream before writing to
 * disk, so a failure in the library surfaces before any output file is opened.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ionic.Zip;
using Pelbenor.Common.CTextInterop;
using Pelbenor.Common.HelpLib;
using System.IO;
using Vici.CoolStorage;
using Pelbenor.Documents.Data;

namespace Pelbenor.Documents
{
    public class ZipHelper
    {
        /// <summary>
        /// Message of the most recent failure. It is reset to "" at the start of every public
        /// operation, so it only describes the last call.
        /// </summary>
        public string LastErrorMessage { get; private set; }

        public string GetLastErrorMessage()
        {
            return LastErrorMessage;
        }

        /// <summary>
        /// Returns the path actually written, which may differ from destinationFile, or "" on
        /// failure. Optional comment and password are applied to the archive, and a blank or
        /// whitespace-only password leaves it unencrypted.
        /// </summary>
        public string Zip(string filesCSV, string destinationFile, bool allowAlterDestination = true,
            string comment = "", string password = "")
        {


            FileStream destinationFileStream = null;
            try
            {
                LastErrorMessage = "";
                if (string.IsNullOrEmpty(filesCSV))
                {
                    throw new Exception("Parameter filesCSV is missing");
                }
                // Splits on commas only, drops empty entries and does not trim. For example,
                // "a.txt,,b.txt" gives two names, but "a.txt, b.txt" gives a second name with a
                // leading space.
                string[] names = filesCSV.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Every input is checked before anything is created. A missing file therefore
                // fails without touching the destination.
                foreach (string fname in names)
                {
                    if (!File.Exists(fname))
                    {
                        throw new Exception("Can not ZIP. File not found. Filaname given: " + fname);
                    }
                }
                string destFile = destinationFile;
                // With allowAlterDestination true, an empty destination becomes a temp file name
                // and an existing one goes through ChangeNameIfExist. When it is false, the given
                // path is used as is and an existing file there is overwritten.
                if (allowAlterDestination)
                {
                    if (string.IsNullOrEmpty(destFile))
                    {
                        destFile = Path.GetTempFileName();
                    }
                    else
                    {
                        destFile = PELBENORFileInfo.ChangeNameIfExist(destFile);
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(destFile))
                    {
                        throw new ArgumentException("Can not Zip. Destination file is missing");
                    }
                }
                using (var zip1 = new ZipFile())
                {
                    using (MemoryStream memstream = new MemoryStream())
                    {
                        if (!String.IsNullOrWhiteSpace(password))
                            zip1.Password = password;
                        zip1.Comment = comment;
                        foreach (string fname in names)
                        {
                            // The empty directory path stores each file at the archive root
                            // without its folder path.
                            zip1.AddFile(fname, string.Empty);
                        }

                        // The complete archive is saved into memory first. The destination is
                        // opened only after this succeeds.
                        zip1.Save(memstream);

                        if (File.Exists(destFile))
                        {
                            // OpenWrite does not truncate, so SetLength(0) is needed to stop a
                            // shorter new archive from keeping trailing bytes of the old file.
                            destinationFileStream = File.OpenWrite(destFile);
                            destinationFileStream.SetLength(0);
                        }
                        else
                        {
                            destinationFileStream = File.Create(destFile);
                        }

                        memstream.Seek(0, SeekOrigin.Begin);
                        memstream.CopyTo(destinationFileStream);
                        // The stream is closed by the finally block after this return, both here
                        // and when the copy throws part way.
                        return destFile;
                    }
                }
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
                LastErrorMessage = ex.Message;
            }
            finally
            {
                if (destinationFileStream != null) destinationFileStream.Dispose();
            }
            return "";
        }

        /// <summary>
        /// Returns CText TextData listing the names of the extracted files, or "" on failure. An
        /// empty destination means the system temp folder.
        /// </summary>
        public string UnZip(string zipFileName, string destination, string password = "")
        {
            try
            {
                LastErrorMessage = "";
                if (string.IsNullOrEmpty(zipFileName))
                {
                    throw new ArgumentException("Can not unzip. Filename missing (parameter)");
                }
                if (!File.Exists(zipFileName))
                {
                    throw new ArgumentException("Can not unzip. File not found. Filename given: " + zipFileName);
                }
                string dest = destination;
                if (string.IsNullOrEmpty(dest))
                {
                    dest = Path.GetTempPath();
                }

                CText ret = new CText();
                using (var zip = Ionic.Zip.ZipFile.Read(zipFileName))
                {

                    foreach (ZipEntry e in zip.Entries)
                    {
                        if (e.Encryption != Ionic.Zip.EncryptionAlgorithm.None)
                        {
                            // The password is assigned only to encrypted entries, and the same one
                            // is used for all of them.
                            e.Password = password;
                        }
                        string fileName = Path.Combine(dest, e.FileName);
                        // Aborts the whole extraction at the first entry that resolves outside
                        // dest, while files already written stay on disk. For example, dest
                        // "C:\out" with entry "../x.txt" resolves to "C:\x.txt", which does not
                        // start with "C:\out\", so it throws.
                        if (!p_IsInsideFolder(dest, fileName))
                        {
                            throw new Exception("Can not unzip. Entry lies outside the destination folder: " + e.FileName);
                        }
                        if (e.IsDirectory)
                        {
                            Directory.CreateDirectory(fileName);
                            continue;
                        }
                        // Creates parent folders for files whose directory entries were not listed
                        // before them.
                        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                        using (MemoryStream memstream = new MemoryStream())
                        {
                            // Extracting into memory means a wrong password or corrupt entry fails
                            // before the existing file on disk is deleted.
                            e.Extract(memstream);
                            
                            // The delete result is ignored. ChangeNameIfExist then decides the
                            // final name, and that name is what gets written and listed.
                            p_TryDelete(fileName);

                            string fileName2 = PELBENORFileInfo.ChangeNameIfExist(fileName);
                            using (FileStream fstream = File.Create(fileName2))
                            {

                                memstream.Seek(0, SeekOrigin.Begin);
                                memstream.CopyTo(fstream);
                                // Cols + 1 appends each name as a new column in row 1. Only the
                                // bare file name is recorded, without its folder.
                                ret[ret.Cols + 1, 1] = Path.GetFileName(fileName2);
                            }
                        }
                    }
                }                
                return ret.TextData;
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
                LastErrorMessage = ex.Message;
            }
            return "";
        }

        

        /// <summary>
        /// An empty result can mean either an error or an archive without a comment.
        /// LastErrorMessage tells the two apart.
        /// </summary>
        public string GetZipComment(string zipFileName)
        {
            try
            {
                LastErrorMessage = "";
                if (string.IsNullOrEmpty(zipFileName))
                {
                    throw new ArgumentException("Can not get comment from zipfile. Filename missing (parameter)");
                }
                if (!File.Exists(zipFileName))
                {
                    throw new ArgumentException("Can not get comment from zipfile. File not found. Filename given: " + zipFileName);
                }
                using (var zip = Ionic.Zip.ZipFile.Read(zipFileName))
                {
                    return zip.Comment;
                }                
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
                LastErrorMessage = ex.Message;
            }
            return "";
        }

        /// <summary>
        /// Delegates to BinDataHelper for the dok table with UseZip set and forwards the password.
        /// The final true makes the helper throw so that errors reach this catch. Unlike the other
        /// methods it does not log, and it rethrows when throwExceptions is true.
        /// </summary>
        public bool StoreFileInDB(string fileName, int primaryKey, string password, bool useAsync, bool throwExceptions)
        {
            try
            {
                LastErrorMessage = "";
                BinDataHelper helper = new BinDataHelper(DocumentTable.dok) { UseZip = true };
                return helper.StoreFileInDB(fileName, primaryKey, password,
                    useAsync, true);
                
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;                
                if (throwExceptions)
                    throw;
            }
            return false;
        }
        private static bool p_IsInsideFolder(string folder, string fullFileName)
        {
            string root = Path.GetFullPath(folder);
            // The trailing separator stops a sibling folder from matching. For example,
            // "C:\outside\x" does not start with "C:\out\". The comparison ignores case.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(fullFileName).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true when the file is absent or was deleted, and false if any exception
        /// occurred.
        /// </summary>
        private bool p_TryDelete(string fullFileName)
        {
            try
            {
                if (File.Exists(fullFileName))
                {
                    File.Delete(fullFileName);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Selects which table and data class the Extensions methods and BinDataHelper work on. The
    /// explicit values 1 to 4 fix each member's number.
    /// </summary>
    public enum DocumentTable
    {
        dok = 1,
        rep_report = 2,
        rep_report_local = 3,
        reporttemplate = 4
    }
    
}
