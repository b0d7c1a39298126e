/*
 * Links an entity, identified by a LinkType and a foreign key, to an archive code, and reads,
 * inserts and deletes those links in c..ArchiveCodeLink. The static constructor registers an
 * auto-built mapping for ArchiveLink once, before any repository instance loads rows through its
 * own connection-bound DBTableMapper. GetAllByForeignKey finds every link that shares an archive
 * code with the given entity. SaveNew gives new rows consecutive IDs starting at the next primary
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelbenor.Mapping;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping.Data;

namespace Pelbenor.NumberSeries
{
    public enum LinkType
    {
        /// <summary>
        /// The values are explicit integers because the queries write (int)type into SQL, so
        /// renumbering a member would stop it matching rows already stored.
        /// </summary>
        NotSet = 0, Postmottak = 1, Document = 2, InvoiceIncoming = 3, Ledger = 4, Kunde = 5, Supplier = 6, Dimension1 = 7
        , Dimension2 = 8, Dimension3 = 9, Dimension4 = 10, Dimension5 = 11, Dimension6 = 12, Dimension7 = 13, Dimension8 = 14, Dimension9 = 15
        , Dimension10 = 16, Anleggsregister = 17, Board = 18, Estate = 19, Orders = 20, Offer = 21, ContactPerson = 22, OrderBestilling = 23, Etasje = 24, Bygg = 25
        , Activity = 26, IndividVare = 27, ServiceAvtale = 28, Employee = 29, Payment = 30, NeringsKontakt = 31, FellesAreal = 32
        , HandyManDocId = 33, Application = 34, Forvaltning = 35, Oppdrag = 36, Area = 37, Faktura = 38, Email = 39, Akontofaktura = 40
        , Avstemming = 41, Sjekkliste = 42, Brannøvelse = 43, Sjekklistepunkt = 44, System = 45, Reiseregninger = 46, Leverandørfaktura = 47, Anleggsregister_paakostning = 48
    }

    public class ArchiveLink
    {
        public int ID { get; set; }
        public LinkType Type { get; set; }
        public int ForeignKey { get; set; }
        public int ArchiveCode { get; set; }
        /// <summary>
        /// Null unless a year is passed to the constructor.
        /// </summary>
        public int? ClientYear { get; set; }

        public ArchiveLink()
        {
        }

        /// <summary>
        /// ID stays 0, which SaveNew treats as a link that has not been stored yet.
        /// </summary>
        public ArchiveLink(LinkType lType, int fKey, int archCode, int? year = null)
        {
            Type = lType;
            ForeignKey = fKey;
            ArchiveCode = archCode;
            ClientYear = year;
        }
    }

    public class ArchiveLinkRepository
    {
        DBTableMapper<ArchiveLink> _tableMapper;

        /// <summary>
        /// A static constructor runs once, before the first use of the type, so the mapping is
        /// registered before any instance loads rows.
        /// </summary>
        static ArchiveLinkRepository()
        {
            new DBTableMapper<ArchiveLink>().AutoBuildMapping().RegisterMappingForType();
        }

        public ArchiveLinkRepository() : this(new V3SharedConnection()) { }

        public ArchiveLinkRepository(IPelbenorDBConnection con)
        {
            _tableMapper = new DBTableMapper<ArchiveLink>(con);
        }

        public ArchiveLink GetByForeignKey(int key, LinkType type)
        {
            // Both the key and the numeric type must match. The order-by part is empty, so no
            // order is imposed if several rows match.
            return _tableMapper.LoadSingle(GetSQL(string.Format("where ForeignKey = {0} and type = {1}", key, (int)type), ""));
        }

        public List<ArchiveLink> GetAllByForeignKey(int key, LinkType type)
        {
            // The self-join uses ac2 to find the given entity's rows and returns every ac row with
            // the same ArchiveCode, including the entity's own. For example, if Ledger 5 has
            // archive code 100, the links of every other entity on code 100 are returned too. If
            // the entity has two rows with the same code, each matching row is returned twice.
            string sql = string.Format(@"SELECT ac.{0}, ac.{1}, ac.{2}, ac.{3}, ac.{4} from c..ArchiveCodeLink ac
                            inner join c..ArchiveCodeLink ac2 on ac2.ArchiveCode = ac.ArchiveCode
                            where ac2.ForeignKey = {5} and ac2.Type = {6}", 
                            "ID",
                            "Type",
                            "ForeignKey",
                            "ArchiveCode",
                            "ClientYear",
                            key, (int)type);

            return _tableMapper.Load(sql);
        }

        /// <summary>
        /// Saves all links that does not have an ID given. Insert only
        /// </summary>
        /// <param name="link"></param>
        public void SaveNew(List<ArchiveLink> link)
        {
            // Only links with ID 0 are written. Links that already have an ID are neither inserted
            // nor updated.
            List<ArchiveLink> newObjects = link.Where(l => l.ID == 0).ToList();

            if (newObjects.Any())
            {
                // The next key is fetched once and then counted up. With startValue 40 and three
                // new links, they get IDs 40, 41 and 42, which are written into the caller's
                // objects before the insert.
                int startValue = MappingUtils.GetNextPK("c..ArchiveCodeLink", "ID");
                for (int ix = 0; ix < newObjects.Count(); ix++)
                {
                    newObjects[ix].ID = startValue + ix;
                }
                _tableMapper.InsertNew(newObjects, "c..ArchiveCodeLink");
            }
        }

        public void Delete(List<ArchiveLink> linksToRemove)
        {
            if (linksToRemove.IsNullOrEmplty())
                return;

            // Links with ID 0 are skipped, so IDs 7, 0 and 9 give "7,9". If every link has ID 0,
            // the string is empty and no delete is sent.
            string idCSV = string.Join(",", linksToRemove.Where(l => l.ID != 0).Select(l => l.ID));
            if (string.IsNullOrEmpty(idCSV))
                return;
            _tableMapper.Delete("c..ArchiveCodeLink", "id in (" + idCSV + ")");
        }

        #region "SQL"

        /// <summary>
        /// Both arguments are appended as written, so callers must pass whole clauses, including
        /// the "where" or "order by" keyword.
        /// </summary>
        string GetSQL(string where, string orderby)
        {
            return "SELECT ID, Type, ForeignKey, ArchiveCode, ClientYear from c..ArchiveCodeLink " + where + " " + orderby;
        }

        #endregion
    }
}
