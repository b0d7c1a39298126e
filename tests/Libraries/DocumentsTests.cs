/*
 * Checks storing files as database blobs and reading them back. BinDataHelper writes a file into a
 * row's BinData, zipped or plain and with an optional password, and writes it back to disk.
 * ZipHelper builds and unpacks password archives and can store into the same table. Each test gets
 * its own temp folder from Connect and inserts its target rows before storing into them.
 */
using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using Pelbenor.BizFactory;
using Pelbenor.Common.CTextInterop;
using Pelbenor.Documents;

namespace Tests.Libraries
{
    [TestFixture, NonParallelizable]
    public class DocumentsTests
    {
        /// <summary>
        /// Temp folder for one test, named with a fresh GUID so runs do not share files.
        /// </summary>
        private string _dir;

        [SetUp]
        public void Connect()
        {
            TestHost.Connect(client: 5, year: 2024);
            _dir = Path.Combine(Path.GetTempPath(), "doctest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
        }

        /// <summary>
        /// Writes the text to a file in the test's folder and returns the file's full path.
        /// </summary>
        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        [Test]
        public void BinDataHelper_StoresAZippedBlobAndReadsItBack()
        {
            Assert.IsTrue(PelbenorContextSingleton.Get().ExecuteNonQueries("INSERT INTO c..Dok (ID) VALUES (5); INSERT INTO c..Rep_Report_Local (ID) VALUES (8)"));
            string source = WriteFile("brev.txt", "Hei og hå");

            var helper = new BinDataHelper();
            helper.SetUseZip(true);
            Assert.IsTrue(helper.StoreFileInDB(source, 5, "hemmelig", false, true), helper.GetLastErrorMessage());
            byte[] stored = PelbenorContextSingleton.Get().RunSingleResultSqlQuery<byte[]>("SELECT BinData FROM c..Dok WHERE ID = 5", null);
            // A zip archive begins with the bytes "PK", so a leading 'P' shows the blob was
            // zipped.
            Assert.AreEqual((byte)'P', stored[0], "stored as a zip archive");

            string back = Path.Combine(_dir, "tilbake.txt");
            // The wrong password "feil" gives false rather than an exception.
            Assert.IsFalse(helper.GetFileFromDB(back, 5, "feil", false));
            Assert.IsTrue(helper.GetFileFromDB(back, 5, "hemmelig", true), helper.GetLastErrorMessage());
            Assert.AreEqual("Hei og hå", System.IO.File.ReadAllText(back));

            // Points the helper at the local report table; the ids that follow refer to that
            // table.
            Assert.IsTrue(helper.SetDBTable("dbo.Rep_Report_Local"));
            helper.UseZip = false;
            Assert.IsTrue(helper.StoreFileInDB(source, 8, "", true, true));
            Assert.IsTrue(helper.GetFileFromDB(back, 8, "", true));
            Assert.AreEqual("Hei og hå", System.IO.File.ReadAllText(back));
            // No row has id 9, and the error message names the table.
            Assert.IsFalse(helper.GetFileFromDB(back, 9, "", false));
            StringAssert.Contains("No local report (table: Rep_Report_Local) found with id 9", helper.LastErrorMessage);
        }

        [Test]
        public void ZipHelper_ZipsUnzipsAndStoresFiles()
        {
            string a = WriteFile("a.txt", "første"), b = WriteFile("b.txt", "andre");
            var zip = new ZipHelper();
            // Source files are passed as one comma-separated string. On success Zip returns the
            // archive path; otherwise LastErrorMessage says why.
            string archive = zip.Zip(a + "," + b, Path.Combine(_dir, "pakke.zip"), true, "to filer", "pw");
            Assert.AreEqual(Path.Combine(_dir, "pakke.zip"), archive, zip.LastErrorMessage);
            Assert.AreEqual("to filer", zip.GetZipComment(archive));
            // Zipping onto an existing archive name writes a new file with " (1)" before the
            // extension instead of overwriting.
            Assert.AreEqual(Path.Combine(_dir, "pakke (1).zip"), zip.Zip(a, archive));
            // A missing source file gives an empty string and an error naming that file.
            Assert.AreEqual("", zip.Zip(a + ",mangler.txt", archive));
            StringAssert.Contains("mangler.txt", zip.GetLastErrorMessage());

            string outDir = Directory.CreateDirectory(Path.Combine(_dir, "ut")).FullName;
            // UnZip returns the extracted names as a CText, read here one per column from row 1.
            var names = new CText(zip.UnZip(archive, outDir, "pw"));
            CollectionAssert.AreEqual(new[] { "a.txt", "b.txt" }, Enumerable.Range(1, names.Cols).Select(c => names[c, 1]).ToArray());
            Assert.AreEqual("andre", System.IO.File.ReadAllText(Path.Combine(outDir, "b.txt")));

            Assert.IsTrue(PelbenorContextSingleton.Get().ExecuteNonQueries("INSERT INTO c..Dok (ID) VALUES (6)"));
            Assert.IsTrue(zip.StoreFileInDB(a, 6, "", false, true));
            string back = Path.Combine(_dir, "dok6.txt");
            // BinDataHelper with UseZip set reads back the blob that ZipHelper stored.
            Assert.IsTrue(new BinDataHelper { UseZip = true }.GetFileFromDB(back, 6, "", true));
            Assert.AreEqual("første", System.IO.File.ReadAllText(back));
        }
    }
}
