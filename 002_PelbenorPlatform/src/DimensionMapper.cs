/*
 * Maps local (V3) dimension types onto platform dimension type numbers and translates dimension
 * values between the two sides. DimensionMapper loads the type mapping from the Dimensjonstype
 * table, applies defaults until a user has saved once, and validates and writes the mapping back
 * in Save. BuildLinkedDimensions turns up to ten local values into one LinkedDimensions object. It
 * asks each DimensionTypeMapping for a platform ID, trying cached links before the session, then
 * checks whether that combination already exists. GetV3DimensionsFromLinkedDimensions works in the
 * opposite direction, and DimensionValueMapping rows come from the PlatformEntityLink table, where
 * new value links are also recorded.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Pelbenor.Mapping;
using Pelbenor.Platform.Models;
using Pelbenor.Platform.Helpers;
using Pelbenor.Platform.Baseregisters;
using Pelbenor.Common.Settings;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.Platform
{
    public class DimensionMapper
    {
        
        /// <summary>
        /// Shared by LoadMapping and Save to read and update the Dimensjonstype table.
        /// </summary>
        DBTableMapper<DimensionTypeMapping> _tableMapper;
        public List<DimensionTypeMapping> Mappings { get; set; } = new List<DimensionTypeMapping>();

        /// <summary>
        /// Runs once, before the type is first used, and registers the column-to-property mapping
        /// that every DBTableMapper&lt;DimensionTypeMapping&gt; load relies on.
        /// </summary>
        static DimensionMapper()
        {
            new DBTableMapper<DimensionTypeMapping>()
                .AddMapping("ID", "V3TypeID")
                .AddMapping("Navn", "V3Name")
                .AddMapping("PlatformTypeNumber","PlatformTypeNumber")
                .RegisterMappingForType();
        }

        public DimensionMapper()
        {
            _tableMapper = new DBTableMapper<DimensionTypeMapping>();

        }

        /// <summary>
        /// Call this before the lookup methods below, because Mappings starts empty and they only
        /// find types present in it.
        /// </summary>
        public void LoadMapping()
        {
            // IsNull turns unlinked types into PlatformTypeNumber 0, which every method here
            // treats as not linked.
            this.Mappings = _tableMapper.Load("Select ID, Navn, IsNull(PlatformTypeNumber,0) as PlatformTypeNumber from y..Dimensjonstype");

            //Always apply lastest defauls if there are no mapping at all and nessecary dimensions degined by user
            if (!this.Mappings.Any(m=>m.PlatformTypeNumber > 0) &&
                !IsMappingSavedByUser())
            {
                // Defaults are applied in memory only; they reach the database only if Save is
                // called.
                this.SetMappingToDefault();
            }
        }

        /// <summary>
        /// Caches the settings lookup for the life of this instance; SetMappingSavedByUser sets it
        /// to true.
        /// </summary>
        private bool? _isMappingSavedByUserMinOnce = null;
        public bool IsMappingSavedByUser()
        {
            if (!_isMappingSavedByUserMinOnce.HasValue)
            {
                // A non-zero result from ToInt(0) on the setting's text counts as saved.
                _isMappingSavedByUserMinOnce = GSettings.Get("DimensionMapping", "SavedMinOnce", 0).TextData.ToInt(0) != 0;
            }
            return _isMappingSavedByUserMinOnce.Value;
        }

        /// <summary>
        /// Reads the setting on every call, unlike the cached instance method, so it can be used
        /// without a mapper instance.
        /// </summary>
        public static bool IsMappingSavedByUserMinimumOnce()
        {
            return GSettings.Get("DimensionMapping", "SavedMinOnce", 0).TextData.ToInt(0) != 0;
        }

        private void SetMappingToDefault()
        {
            // Type ID 1 is linked to platform type 1 only if its name is "prosjekt", ignoring
            // case; a renamed type keeps 0.
            var typeProject = this.Mappings.FirstOrDefault(m => m.V3TypeID == 1);

            if (typeProject != null && typeProject.V3Name.Equals("prosjekt", StringComparison.OrdinalIgnoreCase))
            {
                typeProject.PlatformTypeNumber = 1;
            }

            var typeDepartment = this.Mappings.FirstOrDefault(m => m.V3TypeID == 2);

            // Same rule for type ID 2 named "avdeling", which is linked to platform type 2.
            if (typeDepartment != null && typeDepartment.V3Name.Equals("avdeling", StringComparison.OrdinalIgnoreCase))
            {
                typeDepartment.PlatformTypeNumber = 2;
            }

            //Others is set not in use
        }

        private void SetMappingSavedByUser()
        {
            try
            {
                // The cache is set before writing, so if the save fails and is only logged, this
                // instance still reports saved.
                _isMappingSavedByUserMinOnce = true;
                GSettings set = GSettings.Get("DimensionMapping", "SavedMinOnce", 0);
                set.TextData = "1";
                set.Save();
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, so Save completes even if the flag was not
                // persisted.
                PELBENORHelper.LogException(new System.Diagnostics.StackFrame(), e);
            }
        }

        /// <summary>
        /// Returns null for an unknown type; a known but unlinked type still passes 0 to
        /// RouteHelper.
        /// </summary>
        public string GetPlatformRoute(int V3TypeID)
        {
            var mapping = Mappings.FirstOrDefault(m => m.V3TypeID == V3TypeID);

            if (mapping == null)
            {
                return null;
            }

            return RouteHelper.GetDimensionRoute(mapping.PlatformTypeNumber);
        }

        /// <summary>
        /// Writes either the existing combination ID or the new Dimensions object onto the entity;
        /// when no value was mapped, Dimensions is set to null.
        /// </summary>
        public async Task AddLinkedDimensions(
            PlatformSession session, 
            PlatformBaseEntity entity, 
            int v3Dim1, 
            int v3Dim2, 
            int v3Dim3, 
            int v3Dim4, 
            int v3Dim5 = 0, 
            int v3Dim6 = 0, 
            int v3Dim7 = 0, 
            int v3Dim8 = 0, 
            int v3Dim9 = 0, 
            int v3Dim10 = 0)
        {
            DimensionMappingResult  result = await this.BuildLinkedDimensions(
                session,
                v3Dim1,
                v3Dim2,
                v3Dim3,
                v3Dim4,
                v3Dim5,
                v3Dim6,
                v3Dim7,
                v3Dim8,
                v3Dim9,
                v3Dim10);

            if (result.CombinationExists)
            {
                entity.DimensionsID = result.DimensionsID;
            }
            else
            {
                entity.Dimensions = result.Dimensions;
            }

            return;
        }

        /// <summary>
        /// The array needs at least ten entries, one per local type ID in order; a shorter array
        /// throws IndexOutOfRangeException.
        /// </summary>
        public async Task AddLinkedDimensions(PlatformSession session, PlatformBaseEntity entity, Int32[] dimArray)
        {
            DimensionMappingResult result = await this.BuildLinkedDimensions(
                session,
                dimArray[0],
                dimArray[1],
                dimArray[2],
                dimArray[3],
                dimArray[4],
                dimArray[5],
                dimArray[6],
                dimArray[7],
                dimArray[8],
                dimArray[9]);

            if (result.CombinationExists)
            {
                entity.DimensionsID = result.DimensionsID;
            }
            else
            {
                entity.Dimensions = result.Dimensions;
            }

            return;
        }

        /// <summary>
        /// Same ten-entry requirement as the entity overload.
        /// </summary>
        public async Task<DimensionMappingResult> BuildLinkedDimensions(PlatformSession session, int[] dimArray)
        {
            return await this.BuildLinkedDimensions(
                session,
                dimArray[0],
                dimArray[1],
                dimArray[2],
                dimArray[3],
                dimArray[4],
                dimArray[5],
                dimArray[6],
                dimArray[7],
                dimArray[8],
                dimArray[9]);
        }

        /// <summary>
        /// Argument position n stands for local type ID n, and a value of 0 means no value for that
        /// type.
        /// </summary>
        public async Task<DimensionMappingResult> BuildLinkedDimensions(
            PlatformSession session,
            int v3Dim1,
            int v3Dim2,
            int v3Dim3,
            int v3Dim4,
            int v3Dim5 = 0,
            int v3Dim6 = 0,
            int v3Dim7 = 0,
            int v3Dim8 = 0,
            int v3Dim9 = 0,
            int v3Dim10 = 0)
        {
            LinkedDimensions linkedDims = null;
            List<int> valueList = new List<int>()
                    {
                        v3Dim1,
                        v3Dim2,
                        v3Dim3,
                        v3Dim4,
                        v3Dim5,
                        v3Dim6,
                        v3Dim7,
                        v3Dim8,
                        v3Dim9,
                        v3Dim10
                    };

            for (int i = 0; i < valueList.Count; i++)
            {
                int V3DimType = i + 1;

                // Zero values and types without a platform link are skipped, so they add nothing
                // to the combination.
                if (valueList[i] != 0)
                {
                    DimensionTypeMapping mapping = Mappings.FirstOrDefault(m => m.V3TypeID == V3DimType);

                    if (mapping != null && mapping.PlatformTypeNumber > 0)
                    {
                        if (linkedDims == null) {
                            // Created only on the first mapped value, so a call with nothing
                            // mapped returns a result with null Dimensions; each new object gets a
                            // fresh GUID in _createguid.
                            linkedDims = new LinkedDimensions() { _createguid = Guid.NewGuid().ToString() };
                        }
                       
                        int platformDimID = await mapping.GetPlatformID(session, valueList[i]);

                        // The first value without a platform match records MappingError and stops
                        // the loop. For example, if v3Dim1 = 100 has no link, the error is set and
                        // values for types 2 to 10 are never applied.
                        if (platformDimID <= 0)
                        {
                            linkedDims.MappingError = $"Det ble ikke funnet {mapping.V3Name} på web klient med verdi {valueList[i]}";
                            break;
                        }
                        else
                        {
                            // Throws for platform types 3 and 4 and for numbers outside 1 to 10.
                            mapping.ApplyValue(linkedDims, platformDimID);
                        }
                    }
                }
            }

            //No mapping if nothing is on linked dimensions
            if (linkedDims != null && String.IsNullOrWhiteSpace(linkedDims.MappingError))
            {
                // Only an error-free combination is looked up. Example: v3Dim1 = 12, with type 1
                // linked to platform type 1 and value link 12→55, gives ProjectID 55; if the
                // lookup returns 7, CombinationExists is true and callers use DimensionsID 7.
                LinkedDimensionsLookup _dimLookup = session.GetDimensionsLookup();
                linkedDims.ID = await _dimLookup.GetDimensionsID(linkedDims);
            }

            return new DimensionMappingResult(linkedDims);
        }


        /// <summary>
        /// Rejects duplicate links and links to platform types 3 or 4 before writing anything; e.g.
        /// local types 1 and 5 both linked to 6 throw.
        /// </summary>
        public void Save()
        {
            // Only positive numbers are compared, so any number of types may stay unlinked at 0.
            if (Mappings.Where(d => d.PlatformTypeNumber > 0).GroupBy(d => d.PlatformTypeNumber).Any(gr => gr.Count() > 1))
            {
                throw new Exception("Kan ikke lagre dimensjonskoblinger. En eller flere dimensjoner i V3 er koblet til samme dimensjon i web-klient");
            }
                

            if (Mappings.Any(m => m.PlatformTypeNumber == 3 || m.PlatformTypeNumber == 4))
            {
                throw new Exception("Kan ikke lagre dimensjonskoblinger. Det er satt opp kobling mot dimensjonstype 3 og/eller 4. Disse dimensjonene er ikke i bruk på Pelbenor Micro sin web-platform. Du kan koble mot egendefinerte dimensjoner som et alternativ");
            }

            // Rows are matched on the ID column through V3TypeID; the saved flag is set only if
            // the update returns without throwing.
            _tableMapper.Update(this.Mappings, "y..Dimensjonstype", new TableMapping<DimensionTypeMapping>("ID", typeof(Int32), d => d.V3TypeID));
            this.SetMappingSavedByUser();
        }

        /// <summary>
        /// For each linked type, reads the matching platform ID, translates it to a local value and
        /// stores it at index V3TypeID - 1, so V3TypeID must lie between 1 and 10. An entry stays 0
        /// when the platform ID is absent, the type is unlinked or linked to 3 or 4, or no local
        /// value is found.
        /// </summary>
        public async Task<int[]> GetV3DimensionsFromLinkedDimensions(LinkedDimensions platformDimensions, PlatformSession session)
        {
            if (platformDimensions == null)
            {
                throw new ArgumentNullException(nameof(platformDimensions));
            }

            int[] v3Dimensions = new int[10];


            foreach (DimensionTypeMapping mapping in this.Mappings)
            {
                int dimId = 0;
                switch (mapping.PlatformTypeNumber)
                {
                    case 1: 
                        dimId = platformDimensions.ProjectID.GetValueOrDefault();
                        break;
                    case 2:
                        dimId = platformDimensions.DepartmentID.GetValueOrDefault();
                        break;
                    case 5:
                        dimId = platformDimensions.Dimension5ID.GetValueOrDefault();
                        break;
                    case 6:
                        dimId = platformDimensions.Dimension6ID.GetValueOrDefault();
                        break;
                    case 7:
                        dimId = platformDimensions.Dimension7ID.GetValueOrDefault();
                        break;
                    case 8:
                        dimId = platformDimensions.Dimension8ID.GetValueOrDefault();
                        break;
                    case 9:
                        dimId = platformDimensions.Dimension9ID.GetValueOrDefault();
                        break;
                    case 10:
                        dimId = platformDimensions.Dimension10ID.GetValueOrDefault();
                        break;
                    default:
                        break;
                }

                if (dimId != 0)
                {
                    //Let's try local storage
                    DimensionValueMapping md=  DimensionValueMapping.GetValueMapping(mapping.V3TypeID).FirstOrDefault(m => m.PlatformID == dimId);

                    if (md != null)
                    {
                        v3Dimensions[mapping.V3TypeID - 1] = md.V3Value;
                    }
                    else
                    {
                        //Try hentting from remote
                        IDimensionModel dim = await session.GetDimension(mapping.PlatformTypeNumber, dimId);

                        if (dim != null)
                        {
                            v3Dimensions[mapping.V3TypeID-1] = dim.GetDimensionNumber();
                        }
                    }
                }
            }

            return v3Dimensions;
        }
    }

    /// <summary>
    /// One row of the type mapping, plus per-instance caching of the value links used when sending.
    /// </summary>
    public class DimensionTypeMapping
    {
        DBTableMapper<DimensionTypeMapping> _tableMapper;

        public int V3TypeID { get; set; }
        public string V3Name { get; set; }
        public int PlatformTypeNumber { get; set; }

        /// <summary>
        /// Loaded on the first GetPlatformID call and extended with each link found remotely; it
        /// lives as long as this mapping object.
        /// </summary>
        List<DimensionValueMapping> _valueMappings;
        public async Task<int> GetPlatformID(PlatformSession session, int dimValue)
        {
            if (_valueMappings == null) 
            { 
                _valueMappings = DimensionValueMapping.GetValueMapping(V3TypeID);
            }

            DimensionValueMapping map = _valueMappings.FirstOrDefault(v => v.V3Value == dimValue);

            if (map != null)
            {
                return map.PlatformID;
            }

            // Cache miss: ask the platform for the ID of this local value within the linked
            // platform type.
            int? platformID = await session.GetDimensionID(this.PlatformTypeNumber, dimValue);

            // A found ID is cached and written to the link table under the same dim{V3TypeID} name
            // that GetValueMapping reads, so later loads find it locally.
            if(MoveToHelpLib.HasNonZeroValue(platformID)){

                _valueMappings.Add(new DimensionValueMapping() { V3Value = dimValue, PlatformID = platformID.Value });

                //We will also add a link in entity link...
                PlatformEntityLinkHelper.AddLink($"dim{V3TypeID}", dimValue, null, platformID.Value);
                return platformID.Value;
            }

            // 0 tells BuildLinkedDimensions that no platform value exists.
            return 0;
        }

        /// <summary>
        /// Sets the LinkedDimensions property chosen by PlatformTypeNumber; types 3 and 4 and
        /// anything outside 1 to 10, including 0, throw.
        /// </summary>
        public void ApplyValue(LinkedDimensions linkedDims, int platformDimID)
        {
            if (linkedDims == null)
            {
                throw new Exception("Can not apply dimension ID. Linked dimension object is missing");
            }
            switch (this.PlatformTypeNumber)
            {
                case 1: 
                    linkedDims.ProjectID = platformDimID;
                    break;
                case 2:
                    linkedDims.DepartmentID = platformDimID;
                    break;
                case 3:
                    throw new Exception("Dimension 3 (Responsible) is not in use");
                case 4:
                    throw new Exception("Dimension 4 (Region) is not in use");
                case 5:
                    linkedDims.Dimension5ID = platformDimID;
                    break;
                case 6:
                    linkedDims.Dimension6ID = platformDimID;
                    break;
                case 7:
                    linkedDims.Dimension7ID = platformDimID;
                    break;
                case 8:
                    linkedDims.Dimension8ID = platformDimID;
                    break;
                case 9:
                    linkedDims.Dimension9ID = platformDimID;
                    break;
                case 10:
                    linkedDims.Dimension10ID = platformDimID;
                    break;
                default:
                    throw new Exception($"Could not apply dimension value. Type number {this.PlatformTypeNumber} is not a valid dimension type");
            }
        }

    }

    /// <summary>
    /// Pairs a local dimension value with its platform ID, read from PlatformEntityLink rows.
    /// </summary>
    public class DimensionValueMapping
    {
        public int V3Value { get; set; }
        public int PlatformID { get; set; }

        /// <summary>
        /// Registers read-only column mappings that convert LocalID and WebID with ToInt(0).
        /// </summary>
        static DimensionValueMapping() {
            new DBTableMapper<DimensionValueMapping>()
                .AddReadOnlyMapping("LocalID", (m, v) => m.V3Value = v.ToInt(0))
                .AddReadOnlyMapping("WebID", (m, v) => m.PlatformID = v.ToInt(0)).RegisterMappingForType();
        }

        /// <summary>
        /// Returns every link whose TableName is "dim" followed by the type ID, e.g. dim2 for type
        /// 2, with a fresh query on each call.
        /// </summary>
        static public List<DimensionValueMapping> GetValueMapping(int v3DimensionType)
        {
            string sql = $@"Select l.LocalID, l.WebID from c..PlatformEntityLink l
                          where l.TableName = 'dim{v3DimensionType}'";

            DBTableMapper<DimensionValueMapping> mapper = new DBTableMapper<DimensionValueMapping>();

            return mapper.Load(sql);
        }
    }

    public class DimensionMappingResult
    {
        public DimensionMappingResult(LinkedDimensions dimensions)
        {
            this.Dimensions = dimensions;
        }

        public LinkedDimensions Dimensions { get; set; }

        /// <summary>
        /// 0 when there is no Dimensions object or it has no ID yet.
        /// </summary>
        public int DimensionsID => Dimensions?.ID ?? 0;

        public bool CombinationExists => DimensionsID > 0;
    }
  

}
