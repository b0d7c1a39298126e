/*
 * Checks the locks that keep users and tasks apart. UserSync keeps one row per locked entity in
 * SyncUser; TaskLockSlim and SyncLock hold a named task lock in NettSync. ArchiveLinkLock and
 * TaskSync draw numbers from NrSerie, and InsertLock guards a table against new rows. The tests
 * act as a second user by changing the user object that Connect returns. They count rows in the
 * lock tables to see when locks are taken and dropped.
 */
using NUnit.Framework;
using Pelbenor.BizFactory;
using Pelbenor.Mapping.Data;
using Pelbenor.NetSync;
using Pelbenor.NetSync.NonContext;
using Pelbenor.NumberSeries;

namespace Tests.Libraries
{
    [TestFixture, NonParallelizable]
    public class NetSyncTests
    {
        /// <summary>
        /// The connected user; tests rename it or set ReadOnly to act as someone else.
        /// </summary>
        private V3Host.US _us;

        [SetUp]
        public void Connect() => _us = TestHost.Connect(client: 4, year: 2024);

        [Test]
        public void UserSync_LockIsRefusedToASecondUserUntilReleased()
        {
            var mine = new UserSync();
            Assert.IsTrue(mine.LockEntity(10, UserSyncRegister.Ordre));
            // A UserSync built from another shares its lock, so locking the same entity again
            // succeeds.
            Assert.IsTrue(new UserSync(mine).LockEntity(10, UserSyncRegister.Ordre), "a child editor shares its parent's lock");

            // From here the calls run as user kari, id 2, while the first user's lock is still
            // held.
            _us.UserName = "kari"; _us.UserId = 2;
            var theirs = new UserSync();
            // SafeLockEntity reports a refusal by its return value and fills LockedByUserName and
            // ErrorMessage; LockEntity throws instead.
            Assert.IsFalse(theirs.SafeLockEntity(10, UserSyncRegister.Ordre));
            Assert.AreEqual("tester", theirs.LockedByUserName);
            StringAssert.StartsWith("ORDRE 10 er for øyeblikket låst av tester", theirs.ErrorMessage);
            Assert.Throws<NetSyncException>(() => theirs.LockEntity(10, UserSyncRegister.Ordre));
            // Locks are kept per register, so id 10 in Tilbud is still free.
            Assert.IsTrue(theirs.LockEntity(10, UserSyncRegister.Tilbud));

            // Disposing the holder releases its lock.
            mine.Dispose();
            Assert.IsTrue(theirs.LockEntity(10, UserSyncRegister.Ordre));
            // Taking the Ordre lock released theirs's Tilbud lock, so one row remains.
            Assert.AreEqual(1, PelbenorContextSingleton.Get().RunSingleResultSqlQuery("SELECT COUNT(*) FROM c..SyncUser", -1), "autoReleaseCurrent dropped the Tilbud lock");
            theirs.ReleaseSync();
            Assert.AreEqual(0, PelbenorContextSingleton.Get().RunSingleResultSqlQuery("SELECT COUNT(*) FROM c..SyncUser", -1));

            // With a read-only user, both the dummy and a real UserSync report success but write
            // no row.
            _us.ReadOnly = 1;
            Assert.IsTrue(new DummyUserSync().LockEntity(1, UserSyncRegister.Ordre) && new UserSync().LockEntity(10, UserSyncRegister.Ordre));
            Assert.AreEqual(0, PelbenorContextSingleton.Get().RunSingleResultSqlQuery("SELECT COUNT(*) FROM c..SyncUser", -1));
        }

        [Test]
        public void TaskLockSlim_WaitsForTheHolderAndGivesUpAtTimeout()
        {
            // Holds the invoicing lock. The last argument is how long a constructor waits for a
            // lock of the same type held elsewhere.
            var first = new TaskLockSlim(SyncLockType.LOCK_FAKT, "fakturering", 1000);
            // The same lock type is held, so this waits 200 and then throws.
            Assert.Throws<NetSyncException>(() => new TaskLockSlim(SyncLockType.LOCK_FAKT, "fakturering", 200));
            // A different lock type is free.
            new TaskLockSlim(SyncLockType.LOCK_PURRING, "purring", 200).Dispose();
            first.Dispose();
            // One NettSync row exists while the lock is held, and none after dispose.
            using (new TaskLockSlim(SyncLockType.LOCK_FAKT, "fakturering", 200))
                Assert.AreEqual(1, PelbenorContextSingleton.Get().RunSingleResultSqlQuery("SELECT COUNT(*) FROM c..NettSync", -1));
            Assert.AreEqual(0, PelbenorContextSingleton.Get().RunSingleResultSqlQuery("SELECT COUNT(*) FROM c..NettSync", -1));
        }

        [Test]
        public void SyncLock_SecondOfATypeIsRefusedWhileHeld_ArchiveLinkLockNumbersANewKeyFromTheSeries()
        {
            var held = new SyncLock(SyncLockType.LOCK_DOKUMENT, "dokument");
            // SyncLock takes no timeout, and a second lock of a held type throws with a message
            // naming the task.
            var ex = Assert.Throws<NetSyncException>(() => new SyncLock(SyncLockType.LOCK_DOKUMENT, "dokument"));
            StringAssert.Contains("dokument er i bruk av en annen bruker", ex.Message);
            held.ReleaseLock();
            using (new SyncLock(SyncLockType.LOCK_DOKUMENT, "dokument"))
                Assert.AreEqual(1, PelbenorContextSingleton.Get().RunSingleResultSqlQuery("SELECT COUNT(*) FROM c..NettSync", -1));
            Assert.AreEqual(0, PelbenorContextSingleton.Get().RunSingleResultSqlQuery("SELECT COUNT(*) FROM c..NettSync", -1));

            // Series Arkivkode: next number 500, range 1 to 9999.
            Assert.IsTrue(PelbenorContextSingleton.Get().ExecuteNonQueries("INSERT INTO c..NrSerie (ID, Navn, Neste, Laveste, Hoyeste) VALUES (2, 'Arkivkode', 500, 1, 9999)"));
            var con = new V3SharedConnection();
            // The new key 77 draws 500 from the series, moving Neste to 501. On commit the added
            // document 12 gets the same archive code.
            using (var links = new ArchiveLinkLock(con, LinkType.Kunde, 77, "Arkivkode", "tester", 1))
            {
                links.AddLink(12, LinkType.Document);
                links.CommitChanges();
            }
            Assert.AreEqual(501, PelbenorContextSingleton.Get().RunSingleResultSqlQuery("SELECT Neste FROM c..NrSerie", -1));
            var repo = new ArchiveLinkRepository(con);
            Assert.AreEqual(500, repo.GetByForeignKey(77, LinkType.Kunde).ArchiveCode);
            Assert.AreEqual(500, repo.GetByForeignKey(12, LinkType.Document).ArchiveCode);
            // Key 77 already has a code, so a second lock draws no number and adds no link.
            using (var again = new ArchiveLinkLock(con, LinkType.Kunde, 77, "Arkivkode", "tester", 1))
                again.CommitChanges();
            // The two rows are the customer link and the document link that share code 500.
            Assert.AreEqual(2, repo.GetAllByForeignKey(77, LinkType.Kunde).Count, "a known key keeps its code and adds nothing");
            // Disposing the archive link locks leaves no NettSync rows.
            Assert.AreEqual(0, PelbenorContextSingleton.Get().RunSingleResultSqlQuery("SELECT COUNT(*) FROM c..NettSync", -1));
        }

        [Test]
        public void TaskSync_HandsOutTheSeriesNumberAndAdvancesItOnRelease()
        {
            Assert.IsTrue(PelbenorContextSingleton.Get().ExecuteNonQueries("INSERT INTO c..NrSerie (ID, Navn, Neste) VALUES (1, 'Faktura', 300)"));
            using (var sync = new TaskSync { SilentMode = true })
            {
                Assert.IsTrue(sync.SilentMode);
                // GetSeries hands out Neste, and releasing with true advances it, so the next call
                // gets 301.
                Assert.AreEqual(300, sync.GetSeries("Faktura", SyncLockType.LOCK_FAKT));
                sync.ReleaseSeries(true, "Faktura");
                Assert.AreEqual(301, sync.GetSeries("Faktura", SyncLockType.LOCK_FAKT));
                // Releasing with false leaves Neste at 301, as the check after the block shows.
                sync.ReleaseSeries(false);
                // A name with no series throws, and in silent mode the message is not shown.
                var ex = Assert.Throws<NetSyncException>(() => sync.GetSeriesUndefined("Mangler", 4));
                Assert.AreEqual("Fant ikke nummerserie Mangler", ex.Message);
                Assert.IsFalse(ex.MessageShown);
            }
            Assert.AreEqual(301, PelbenorContextSingleton.Get().RunSingleResultSqlQuery("SELECT Neste FROM c..NrSerie", -1));
        }

        [Test]
        public void InsertLock_TableIsLockedForOneSessionAtATime()
        {
            // An open InsertSession holds the table's insert lock.
            var session = new InsertSession("y..Kundefaktura");
            var other = new InsertLock();
            // A second locker is refused and told who holds the table. A second InsertSession
            // throws a plain Exception.
            Assert.IsFalse(other.LockForInsert("y..Kundefaktura"));
            Assert.AreEqual("Tabellen y..Kundefaktura er låst for nye rader av tester", other.LastErrorMessage);
            Assert.Throws<System.Exception>(() => new InsertSession("y..Kundefaktura"));

            session.Dispose();
            Assert.IsTrue(other.LockForInsert("y..Kundefaktura"));
            // A lock taken by LockForInsert here uses the shared connection.
            Assert.IsFalse(other.UseSeparateConnection);
            other.ReleaseLock();
            // After the release, a new session can lock the table again.
            new InsertSession("y..Kundefaktura").Dispose();
        }
    }
}
