/*
 * Reads number series rows into V3NumberSeries objects through a DBTableMapper. The static
 * constructor registers one set of read-only column-to-property mappings for the type. Each
 * repository instance then builds its own mapper and loads rows with a fixed query.
 */
using System.Collections.Generic;
using System.Linq;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping;
using Pelbenor.Mapping.Data;

namespace Pelbenor.Platform.Accounting
{
    public class V3NumberSeries
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int Next { get; set; }

        /// <summary>
        /// Returns DisplayName, which is filled from the Beskrivelse column, so a series turned
        /// into text shows that value rather than Name.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }

    public class V3AccountingNumberSeriesRepository
    {
        private DBTableMapper<V3NumberSeries> _mapper;

        /// <summary>
        /// Runs once, before the first instance is built, so the mappings are registered before any
        /// instance constructor creates its mapper. The mapper here has a null connection and is
        /// used only to register them.
        /// </summary>
        static V3AccountingNumberSeriesRepository()
        {
            var staticMapper = new DBTableMapper<V3NumberSeries>((IPelbenorDBConnection)null);

            staticMapper.AddReadOnlyMapping("ID", (serie, val) => serie.ID = val.ToInt())
                .AddReadOnlyMapping("Navn", (serie, val) => serie.Name = val.SafeToString())
                .AddReadOnlyMapping("Beskrivelse", (serie, val) => serie.DisplayName = val.SafeToString())
                .AddReadOnlyMapping("Neste", (serie, val) => serie.Next = val.ToInt())
                .RegisterMappingForType();
        }


        public V3AccountingNumberSeriesRepository()
        {
            _mapper = new DBTableMapper<V3NumberSeries>();
        }

        public List<V3NumberSeries> GetAll()
        {
            // Loads every row of the table without filtering. ID and Neste go through ToInt, and
            // the two text columns go through SafeToString.
            return _mapper.Load("Select ID, Navn, Beskrivelse, Neste from y..NrSerie");
        }
    }
}
