/*
 * Loads and saves AccountMapping rows in TransImportAccoutMap through a DBTableMapper. The static
 * constructor first forces AccountMapping's table check, then registers the column-to-property
 * mapping once for the type; each instance creates its own mapper afterwards. Save splits a batch
 * into deletes, inserts and updates by Id and the delete flag, and runs them in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;

using Pelbenor.Mapping;
using Pelbenor.Mapping.Extensions;

namespace Pelbenor.Platform.Accounting
{
    public class AccountMappingRepository
    {
        private DBTableMapper<AccountMapping> _mapper;

        static AccountMappingRepository()
        {
            // The table is made by AccountMapping's static constructor, which must run before the first load.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(AccountMapping).TypeHandle);
            DBTableMapper<AccountMapping> configMapper = new DBTableMapper<AccountMapping>(null);
            // OrgAccount holds the local number and MapAccount the platform number; ID is mapped
            // for reading only and converts with 0 as the fallback.
            configMapper
                .AddReadOnlyMapping("ID", (mapping, val) => mapping.Id = PELBENORConvert.ToInt(val, 0))
                .AddMapping("OrgAccount", "LocalAccountNumber")
                .AddMapping("MapAccount", "PlatformAccountNumber")
                .AddMapping("MapAccountName", "PlatformAccountName")
                .AddMapping("LastEdit", "LastEdit")
                .RegisterMappingForType();
        }

        public AccountMappingRepository()
        {
            _mapper = new DBTableMapper<AccountMapping>();
        }

        public List<AccountMapping> GetAll()
        {
            var sql = $@"Select Id, OrgAccount, MapAccount, MapAccountName, LastEdit
                        from c..TransImportAccoutMap";
            return _mapper.Load(sql);
        }

        public void Save(List<AccountMapping> mappingList)
        {
            // A null or empty list is a no-op.
            if (mappingList.IsNullOrEmpty())
                return;

            // Two live mappings may not point at the same platform account: two rows that both
            // have PlatformAccountNumber 3000 throw before anything is written, while a deleted
            // row next to a live one with the same number is allowed.
            var duplicateMappings = mappingList
                .Where(m => !m.IsMarkedForDelete)
                .GroupBy(m => m.PlatformAccountNumber)
                .Any(g => g.Count() > 1);

            if (duplicateMappings)
                throw new Exception("Kan ikke lagre. En eller flere kontoer er koblet til flere kontoer i V3");


            var mappingsToInsert = new List<AccountMapping>();
            var mappingsToUpdate = new List<AccountMapping>();
            var mappingsToDelete = new List<AccountMapping>();

            foreach (var mapping in mappingList)
            {
                if (mapping.IsMarkedForDelete)
                {
                    // A row marked for delete that was never saved (Id 0) is just dropped.
                    if (mapping.Id > 0)
                        mappingsToDelete.Add(mapping);
                }
                else
                {
                    // LastEdit is stamped on every live row, whether it is new or changed.
                    mapping.LastEdit = DateTime.Now;

                    if (mapping.Id == 0)
                        mappingsToInsert.Add(mapping);
                    else
                        mappingsToUpdate.Add(mapping);
                }
            }


            if (mappingsToDelete.Any())
            {
                // Ids 4 and 9 give the condition id in (4,9).
                string idList = string.Join(",", mappingsToDelete.Select(m => m.Id));
                _mapper.Delete("c..TransImportAccoutMap", $"id in ({idList})");
            }

            if (mappingsToInsert.Any())
            {
                _mapper.InsertNew(mappingsToInsert, "c..TransImportAccoutMap");
            }

            if (mappingsToUpdate.Any())
            {
                // Rows are matched on the Id column.
                _mapper.Update(mappingsToUpdate, "c..TransImportAccoutMap", new TableMapping<AccountMapping>("Id", typeof(int), m => m.Id));
            }
        }

    }
}
