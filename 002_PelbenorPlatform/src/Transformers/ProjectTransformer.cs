/*
 * Transformer for projects, which are rows of dimension type 1 in the Dimensjon table. It loads
 * those rows by SQL through a DBTableMapper and keys them by numeric project number. It also
 * reports the API route and the display names, and TransformerFactory matches on
 * EntityDisplayName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Pelbenor.Common;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Transformers
{
    public class ProjectTransformer : IV3EntityTransformer
    {
        private DBTableMapper<Project> _mapper;
        public string APIRoute { get { return "api/biz/projects"; } }

        public string EntityDisplayName { get { return "Prosjekt"; } }

        public string V3KeyDisplayName { get { return "Prosjektnummer"; } }

        public string EntityName
        {
            get { return "dim1"; }
        }
        public ProjectTransformer()
        {
            _mapper = new DBTableMapper<Project>();
        }

        /// <summary>
        /// isNumeric is always true; a null or non-Project entity yields key 0.
        /// </summary>
        public object GetV3Key(object entity, out bool isNumeric)
        {
            isNumeric = true;
            var pr = entity as Project;
            return pr == null ? 0 : pr.ProjectNumberNumeric;
        }

        public Task<IList> LoadFromV3(List<string> pkList, PlatformSession session)
        {
            return LoadFromV3(pkList, session, CancellationToken.None);
        }

        /// <summary>
        /// Never reports a problem: the returned list is always empty, and webID is the project's
        /// ID, or 0 when the entity is not a Project.
        /// </summary>
        public List<TransformValidationResult> IsValidForSend(object entity, out int webID)
        {
            webID = (entity as Project)?.ID ?? 0;
            return new List<TransformValidationResult>();
        }

        /// <summary>
        /// With a null or empty key list, every dimension type 1 row is loaded. Otherwise the query
        /// is narrowed with an IN clause, so ["10","x"] adds " and dimTall in (10, NULL)".
        /// </summary>
        public async Task<IList> LoadFromV3(List<string> pkList, PlatformSession session, CancellationToken cancelToken)
        {
            var sql = @"SELECT navn, dimtall, FromDate, ToDate from y..Dimensjon 
                             where dimtype = 1";
            if (!pkList.IsNullOrEmplty())
            {
                // Each key is re-emitted as a parsed long, so "42" stays 42 and "abc" becomes
                // NULL, which matches no row inside IN.
                var safeKeys = pkList.Select(pk => long.TryParse(pk, out var number) ? number.ToString(CultureInfo.InvariantCulture) : "NULL");
                sql += " and dimTall in (" + String.Join(", ", safeKeys) + ")";
            }
            return _mapper.Load(sql);
        }
    }
}
