/*
 * Fetches dimension values from two sources: the V3 Dimensjon table through the shared SQL
 * context, and the platform through one API route per mapped dimension type. For the platform
 * side, the dimension type mappings are loaded first. Types with platform number 0 are dropped,
 * and each remaining type is fetched in turn, with every value stamped with its V3 and platform
 * type. A SQL failure throws, while any platform failure discards every value gathered so far and
 * returns an empty list.
 */
namespace Pelbenor.Platform.PayrollExport
{
    using System.Data;
    using System.Windows.Forms;
    using Pelbenor.BizFactory;

    public class DimensionValueFetcher
    {
        private readonly PlatformSession _session;

        public DimensionValueFetcher(PlatformSession session)
        {
            _session = session;
        }

        public List<V3DimValue> GetV3DimValues()
        {
            // On failure the exception carries the connection's last error text.
            if(!PelbenorContextSingleton.Get().RunSqlQuery("select DimType, DimTall, Navn from y..Dimensjon", out System.Data.DataTable table))
            {
                throw new Exception(TraceInfo.ComposeErrorMessage("Feil ved henting av dimensjonsverdier i V3: " + PelbenorContextSingleton.Get().GetLastErrorFromDBCon("Feilmelding er ikke spesifisert i databaseforbindelse") + "."));
            }

            var result = new List<V3DimValue>();

            foreach (System.Data.DataRow row in table.AsEnumerable())
            {
                result.Add(new V3DimValue
                {
                    DimType = DataRowParser.GetInt(row, "DimType"),
                    Number = DataRowParser.GetInt(row, "DimTall"),
                    Name = DataRowParser.GetString(row, "Navn")
                });
            }

            return result;
        }

        /// <summary>
        /// The loop is all-or-nothing: if the third mapping's call fails, values already fetched
        /// for the first two are thrown away too.
        /// </summary>
        public async Task<List<DimensionValue>> GetPlatformDimensionValuesAsync()
        {
            var mappings = getDimensionMappings();
            try
            {

                var retval = new List<DimensionValue>();

                foreach (var dimType in mappings)
                {
                    var values = await getDimensionsValuesAsync(dimType);
                    retval.AddRange(values);
                }

                return retval;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return [];
            }
        }

        /// <summary>
        /// Mappings with PlatformTypeNumber 0 are left out, so they never produce an API call.
        /// LoadMapping runs outside the caller's try, so its exceptions propagate.
        /// </summary>
        private List<DimensionTypeMapping> getDimensionMappings()
        {
            DimensionMapper mapper = new();
            mapper.LoadMapping();

            return mapper.Mappings.Where(x => x.PlatformTypeNumber != 0).ToList();
        }

        /// <summary>
        /// Picks the route from the platform type number. 1 maps to projects and 2 to departments,
        /// and any other number n becomes "api/biz/dimension" followed by n, so 5 gives
        /// "api/biz/dimension5".
        /// </summary>
        private async Task<List<DimensionValue>> getDimensionsValuesAsync(DimensionTypeMapping dtm)
        {
            var route = "";
            switch (dtm.PlatformTypeNumber)
            {
                case 1:
                    route = "api/biz/projects";
                    break;
                case 2:
                    route = "api/biz/departments";
                    break;
                default:
                    route = "api/biz/dimension" + dtm.PlatformTypeNumber.ToString();
                    break;
            }

            var response = await _session.SafeGetIgnoreNulls<List<DimensionValue>>(route);

            if (!response.IsSuccess)
            {
                throw new Exception(TraceInfo.ComposeErrorMessage("Apikall " + route + " ikke vellykket; " + response.ErrorMessage));
            }

            // Stamps both type numbers so that values from different routes can still be told
            // apart once they are merged into one list.
            response.Result.ForEach(v =>
            {
                v.V3DimType = dtm.V3TypeID;
                v.PlatformDimType = dtm.PlatformTypeNumber;
            });

            return response.Result;
        }
    }
}
