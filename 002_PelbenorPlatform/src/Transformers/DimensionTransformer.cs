/*
 * DimensionTransformer is set up for one dimension type and then loads that type's dimensions from
 * the local database, matching them against the same dimensions on the web client.
 * SetDimensionType must be called first: it validates both type numbers, stores the display names
 * and route, and creates exactly one table mapper. LoadFromV3 builds a SQL query from the V3 type
 * number, fetches a slim list from the web client through PlatformSession, and loads local rows
 * with the active mapper. Any unlinked local row whose number also exists on the web client takes
 * over the web ID, and the new links are saved together at the end.
 */
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping;
using Pelbenor.Platform.Helpers;
using Pelbenor.Platform.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pelbenor.Platform.Transformers
{
    public class DimensionTransformer : ProgressReportingTransformerBase, IProgressReportingEntityTansformer, IV3EntityTransformer, IDimensionEntityTransformer
    {
        #region private members
        /// <summary>
        /// After SetDimensionType exactly one of these three mappers is non-null: project for
        /// platform type 1, department for type 2, custom for every other type.
        /// </summary>
        private DBTableMapper<Project> _projectTableMapper = null;
        private DBTableMapper<Department> _departmentTableMapper = null;
        private DBTableMapper<CustomDimension> _customDimTableMapper = null;

        /// <summary>
        /// The V3 type number is put into the SQL text as the dim{n} column name and the 'dim{n}'
        /// link table name, and the platform type number picks the model info and route.
        /// </summary>
        private int _v3DimTypeNumber;
        private int _platformDimTypeNumber;
        private string _entityDisplayName;
        private string _v3KeyDisplayName;
        private string _route;
        #endregion

        #region public members
        public int V3DimensionTypeID { get { return _v3DimTypeNumber; } }
        public string APIRoute { get { return _route; } }
        public string EntityDisplayName { get { return _entityDisplayName; } }

        /// <summary>
        /// Matches the TableName used for the link records created in LoadFromV3, e.g. V3 type 6
        /// gives "dim6".
        /// </summary>
        public string EntityName { get { return "dim" + _v3DimTypeNumber; } }

        public string V3KeyDisplayName { get { return _v3KeyDisplayName; } }
        #endregion


        /// <summary>
        /// Only the type is checked: webID is the dimension's ID on success and 0 when the object
        /// is null or not an IDimensionModel.
        /// </summary>
        public List<TransformValidationResult> IsValidForSend(object entity, out int webID)
        {
            webID = 0;

            if (!(entity is IDimensionModel dimension))
                return new List<TransformValidationResult>() { TransformValidationResult.Error("Kan ikke validere for sending. Objekt er null eller implementerer ikke IDimensionModel") };

            webID = dimension.ID;
            return new List<TransformValidationResult>(); 
        }

        /// <summary>
        /// A null entity returns 0 with isNumeric true, and any type other than IDimensionModel
        /// throws.
        /// </summary>
        public object GetV3Key(object entity, out bool isNumeric)
        {
            isNumeric = true;
            if (entity == null) return 0;

            if (entity is IDimensionModel dimension)
                return dimension.GetDimensionNumber();

            throw new Exception($"Dimension type {entity.GetType().FullName} is not handled in method GetV3Key");
        }

        public async Task<IList> LoadFromV3(List<string> pkList, PlatformSession session)
        {
            // The token source is created here and nothing cancels it.
            System.Threading.CancellationTokenSource cancellationToken = new System.Threading.CancellationTokenSource();
            return await LoadFromV3(pkList, session, cancellationToken.Token);
        }

        public async Task<IList> LoadFromV3(List<string> pkList, PlatformSession session, System.Threading.CancellationToken cancelToken)
        {
            // Loading needs a V3 type of 1 to 10, so a transformer whose SetDimensionType was
            // never called (type 0) stops here.
            if (_v3DimTypeNumber <= 0 || _v3DimTypeNumber > 10)
                throw new Exception($"Could not load local dimension data. Dim type {_v3DimTypeNumber} is not a valid type");

            OnTransformProgressChanged("Klargjør hjelpeobjeter", 0);
            // row_number over (dimtype, dimtall) with RowNo>1 filtered out keeps one row per
            // dimension number. The left join fills PlatformID from an existing link, and the
            // three OUTER APPLYs only test whether the number is used in transactions or
            // templates, for the where clause.
            var query = $@"
                SELECT sub.* FROM 
                (
                    SELECT  row_number() over(partition by dimtype, dimtall order by dimtype, dimTall) RowNo,  
                        l.WebID as PlatformID, navn, dimtall, dimtype, FromDate, ToDate, '' as DummyDesc
                    FROM y..Dimensjon d
                    LEFT JOIN c..PlatformEntityLink l on l.TableName COLLATE DATABASE_DEFAULT = 'dim{_v3DimTypeNumber}' COLLATE DATABASE_DEFAULT and l.localID = d.dimTall 
                    OUTER APPLY (select top 1 ID FROM y..LN_Trans tr where tr.dim{_v3DimTypeNumber} = d.dimTall) lt   
                    OUTER APPLY (select top 1 ID FROM y..LN_TransTemplate tr where tr.dim{_v3DimTypeNumber} = d.dimTall) ltt                              
                    OUTER APPLY (select top 1 ID FROM y..Trans tr where tr.dim{_v3DimTypeNumber} = d.dimTall) t
                    {getWhereClause(pkList)}          
                ) sub
                where not sub.RowNo>1";


            var createdLinks = new List<PlatformEntityLink>();
            // With a key list, the web client request is filtered to the same numbers as the SQL
            // query, except for platform types 3 and 4.
            var modelInfo = GetModelInfo(_platformDimTypeNumber, pkList);

            OnTransformProgressChanged($"Henter eksisterende {_entityDisplayName} på webklient", 10);
            var platformList = await session.GetSlimEntityList(modelInfo.Name, modelInfo.NumberField, modelInfo.NameField, modelInfo.Filter, modelInfo.ExpandProperty);

            OnTransformProgressChanged($"Laster liste med {_entityDisplayName} fra databasen", 30);

            #region Load from local database
            // Only one mapper is non-null, so exactly one of these loads runs.
            IList localDimensionList = null;
            if (_projectTableMapper != null)
                localDimensionList = _projectTableMapper.Load(query);

            if (_departmentTableMapper != null)
                localDimensionList = _departmentTableMapper.Load(query);

            if (_customDimTableMapper != null)
                localDimensionList = _customDimTableMapper.Load(query);
            #endregion

            OnTransformProgressChanged($"Kontrollerer eksisterende {_entityDisplayName} på webklient", 80);
            // When the web client has none of these dimensions, nothing is matched and an empty
            // link list is passed on.
            if (platformList.Any())
            {
                foreach (IDimensionModel dim in localDimensionList)
                {
                    int localPlatformID = dim.ID;

                    // Matching is by numeric dimension number, and the first web entry with that
                    // number wins.
                    var platformDimension = platformList.FirstOrDefault(e => e.NumberValueNumeric == dim.GetDimensionNumber());
                    if (platformDimension == null) continue;

                    int webclientPlatformID = platformDimension.ID;
                    if (localPlatformID != webclientPlatformID)
                    {
                        // A row already linked to a different web ID throws. Links are saved only
                        // after the loop, so none from this call are stored.
                        if (localPlatformID != 0)
                            throw new Exception($"Local link does not match link found on web client. {_entityDisplayName} is locally linked to {localPlatformID}. Local links should be cleared");

                        //Set ID and add link
                        dim.ID = webclientPlatformID;
                        // An unlinked row (ID 0) takes the web ID, and a link keyed by dimension
                        // number is queued.
                        createdLinks.Add(new PlatformEntityLink($"dim{_v3DimTypeNumber}", dim.GetDimensionNumber(), null, dim.ID));
                    }
                }
            }

            PlatformEntityLinkHelper.AddLinks(createdLinks);

            return localDimensionList;
        }

        private string getWhereClause(List<string> pkList)
        {
            // Without keys, the query returns dimensions that are not ended and have no ToDate or
            // a ToDate after today. It also returns ended or expired ones still referenced in
            // LN_Trans, LN_TransTemplate or Trans, so those stay loadable.
            if (pkList.IsNullOrEmplty())
                return $@" where dimtype = {_v3DimTypeNumber}
                        and 
                        (
                            (IsNull(Ended,0) = 0 and (Todate is null Or Cast(Todate as date) > cast(getdate() as date)))
                            OR lt.ID is not null 
                            OR ltt.ID is not null
                            OR t.ID is not null
                        )";
            else
                return $@" where dimtype = {_v3DimTypeNumber} 
                        and dimTall in ({joinNumericKeys(pkList, ", ")})";
        }

        /// <summary>
        /// Each key is parsed as a long with invariant culture and keys that fail are dropped, so
        /// only parsed integers are written into the SQL text. NumberStyles.Integer allows
        /// surrounding spaces, e.g. ["12", " 7", "x"] with ", " gives "12, 7".
        /// </summary>
        private static string joinNumericKeys(List<string> pkList, string separator)
        {
            return string.Join(separator, pkList
                .Select(pk => long.TryParse(pk, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number) ? number.ToString(CultureInfo.InvariantCulture) : null)
                .Where(pk => pk != null));
        }

        public void SetDimensionType(int v3DimensionTypeNumber, int platformDimensionTypeNumber, string displayName)
        {
            // The V3 type may be 0 to 10. The platform type may be 0 to 10 except 3 and 4, and a
            // blank display name is rejected.
            if (v3DimensionTypeNumber < 0 || v3DimensionTypeNumber > 10)
                throw new ArgumentException($"Invalid V3 dimension type number. Given type {v3DimensionTypeNumber}");

            if (platformDimensionTypeNumber < 0 || platformDimensionTypeNumber > 10)
                throw new ArgumentException($"Invalid platform dimension type number. Given type {platformDimensionTypeNumber}");

            if (platformDimensionTypeNumber == 3 || platformDimensionTypeNumber == 4)
                throw new ArgumentException("Platform dimension 3 and 4 are currently not in use. Map to custom dimensions");

            if (string.IsNullOrWhiteSpace(displayName))
                throw new ArgumentException("No dimension displayname given. Argument missing or null");

            // All mappers are reset before one is created, so calling this again switches the
            // active table cleanly.
            _projectTableMapper = null;
            _departmentTableMapper = null;
            _customDimTableMapper = null;

            this._v3DimTypeNumber = v3DimensionTypeNumber;
            this._platformDimTypeNumber = platformDimensionTypeNumber;
            // e.g. a display name "Avdeling" gives the key display name "Avdeling-nummer".
            this._v3KeyDisplayName = $"{displayName}-nummer";
            this._entityDisplayName = displayName;
            _route = RouteHelper.GetDimensionRoute(platformDimensionTypeNumber);

            if (platformDimensionTypeNumber == 1)
                _projectTableMapper = new DBTableMapper<Project>();

            else if (platformDimensionTypeNumber == 2)
                _departmentTableMapper = new DBTableMapper<Department>();

            else _customDimTableMapper = new DBTableMapper<CustomDimension>();
        }

        /// <summary>
        /// Maps the platform type to the web entity name, number field and optional numeric filter:
        /// 1 Project, 2 Department, 3 Responsible, 4 Region, 5–10 Dimension{n}. Types 3 and 4
        /// ignore the key filter, and any other number throws.
        /// </summary>
        internal static PlatformModelInfo GetModelInfo(int platformDimTypeNumber, List<string> pkFilter)
        {
            if (platformDimTypeNumber == 1)
                return new PlatformModelInfo("Project", "ProjectNumberNumeric", "Name", pkFilter.IsNullOrEmplty() ? null : "ProjectNumberNumeric in (" + joinNumericKeys(pkFilter, ",") + ")", null);

            if (platformDimTypeNumber == 2)
                return new PlatformModelInfo("Department", "DepartmentNumberNumeric", "Name", pkFilter.IsNullOrEmplty() ? null : "DepartmentNumberNumeric in (" + joinNumericKeys(pkFilter, ",") + ")", null);

            if (platformDimTypeNumber == 3)
                return new PlatformModelInfo("Responsible", "ResponsibleNumberNumeric", "Name", null, null);

            if (platformDimTypeNumber == 4)
                return new PlatformModelInfo("Region", "RegionNumberNumeric", "Name", null, null);

            if (platformDimTypeNumber >= 5 && platformDimTypeNumber <= 10)
                return new PlatformModelInfo($"Dimension{platformDimTypeNumber}", "NumberNumeric", "Name", pkFilter.IsNullOrEmplty() ? null : "NumberNumeric in (" + joinNumericKeys(pkFilter, ",") + ")", null);

            throw new ArgumentException($"Could not find modelinfo. \"{platformDimTypeNumber}\" is a invalid dimensiontype");
        }
    }
}
