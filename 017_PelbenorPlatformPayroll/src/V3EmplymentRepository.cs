/*
 * Loads and saves employment records in the LN_Employment table, joining PlatformEntityLink so
 * each row also carries its platform id. A static constructor registers the column mapping for
 * V3Employment, and every loader builds its query through GetSQL with an optional where and order
 * clause. Save splits entities by Id: nonzero ones are updated, while zero ones get consecutive
 * new keys and are inserted, with link rows added for those holding a positive PlatformId. All of
 * this happens inside one transaction, and the non-generic interface members forward to the typed
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping;
using Pelbenor.Mapping.Data;

namespace Pelbenor.Platform.Payroll
{
    public class V3EmplymentRepository : IV3EntityRepository<V3Employment>, IV3EntityRepository
    {
        private DBTableMapper<V3Employment> _dbMapper;
        private PlatformEntityLinkHelper _linkHelper;

        /// <summary>
        /// Runs once per type: it maps columns automatically except ID and PlatformId, then adds ID
        /// as the key column and PlatformId as read-only, converted with default 0, and registers
        /// the result for V3Employment.
        /// </summary>
        static V3EmplymentRepository()
        {
            DBTableMapper<V3Employment> dbMapper = new DBTableMapper<V3Employment>((IPelbenorDBConnection)null);
            dbMapper.AutoBuildMapping(true, new string[] { "ID", "PlatformId" }).AddMapping("ID", "ID",true)
                .AddReadOnlyMapping("PlatformId", (emp, val) =>  emp.PlatformId = PELBENORConvert.ToInt(val, 0)).RegisterMappingForType();

        }
        public V3EmplymentRepository()
        {
            _dbMapper = new DBTableMapper<V3Employment>();
            _linkHelper = new PlatformEntityLinkHelper();
        }

        object IV3EntityRepository.Get(int id)
        {
            return this.Get(id);
        }

        IList IV3EntityRepository.GetAll()
        {
            return this.GetAll();
        }

        /// <summary>
        /// Only a List&lt;V3Employment&gt; is accepted; any other IList, even one holding
        /// employments, is rejected before database work.
        /// </summary>
        public void Save(IList entities)
        {
            if (entities == null) throw new ArgumentException("entities");
            var newPeriods = entities as List<V3Employment>;
            if (newPeriods == null) throw new Exception("Entity list contains objects of wrong type");
            this.Save(newPeriods);
        }

        public V3Employment Get(int id)
        {
            return _dbMapper.LoadSingle(GetSQL($"where e.ID = {id}",""));
        }

        public List<V3Employment> GetAll()
        {
            return _dbMapper.Load(GetSQL("", "Order by e.id"));
        }

        
        /// <summary>
        /// Entities to save
        /// </summary>
        public void Save(List<V3Employment> entities)
        {
            // A list that IsNullOrEmplty reports as null or empty returns before a transaction is
            // opened.
            if (entities.IsNullOrEmplty()) return;

            // An Id of 0 marks an employment not yet stored.
            var newEmployments = entities.Where(e => e.Id == 0).ToList();
            var updatedEmployments = entities.Where(e => e.Id != 0).ToList();

            using (var trans = _dbMapper.Connection.SafeBeginTransaction())
            {
                if (updatedEmployments.Any())
                {
                    _dbMapper.Update(updatedEmployments, "c..LN_Employment", new TableMapping<V3Employment>("ID", typeof(int), e => ((V3Employment)e).Id));
                }
                    
                if (newEmployments.Any())
                {
                    List<PlatformEntityLink> newLinks = new List<PlatformEntityLink>();
                    // Example: with a next key of 41 and three new employments, they receive 41,
                    // 42 and 43 in list order.
                    int newPK = MappingUtils.GetNextPK("c..LN_Employment", "ID");
                    foreach (V3Employment e in newEmployments)
                    {
                        e.Id = newPK++;
                        // Link rows use the name "LN_Employment", the same value GetSQL joins on.
                        if (e.PlatformId > 0)
                        {
                            newLinks.Add(new PlatformEntityLink("LN_Employment", e.Id, "", e.PlatformId));
                        }
                    }
                    _dbMapper.InsertNew(newEmployments, "c..LN_Employment");
                    PlatformEntityLinkHelper.AddLinks(newLinks);
                }

                // If any update, insert or link step throws, Commit is skipped.
                trans.Commit();
            }

        }

        /// <summary>
        /// where and orderBy are inserted verbatim, so pass empty strings to omit them; the left
        /// join keeps rows that have no link.
        /// </summary>
        private string GetSQL(string where, string orderBy)
        {
            string sql = $@"SELECT e.Hoursperweek, e.Empno, e.Jobtemplateid, e.Lr_account, e.Work_percent, e.Jobcode, e.Orgno, e.Jobtitle, e.Arbeidsforhold, e.Standard, e.Ansettelsesform, e.Hourrate, e.Monthrate, e.Userdefinedrate,
                             e.Startdate, e.Enddate, e.Stat_servicestart, e.Loennsendring, e.Work_percent_changed, e.Dim1, e.Dim2, e.Dim3, e.Dim4, e.Dim5, e.Dim6, e.Dim7, e.Dim8, e.Dim9, e.Dim10, e.ID, li.WebId as PlatformId, 
                             li.WebId as PlatformId from c..LN_Employment e
                             Left join c..PlatformEntityLink li on li.TableName COLLATE DATABASE_DEFAULT = 'LN_Employment' and li.LocalID = e.ID
                             {where}
                             {orderBy}";
            return sql;
        }

        /// <summary>
        /// fKey is matched against the empno column.
        /// </summary>
        public List<V3Employment> GetByForeignKey(int fKey)
        {
            return _dbMapper.Load(this.GetSQL($"WHERE empno = {fKey}", "Order by e.Id"));
        }

        IList IV3EntityRepository.GetByForeignKey(int fKey)
        {
            return GetByForeignKey(fKey);
        }
    }
}
