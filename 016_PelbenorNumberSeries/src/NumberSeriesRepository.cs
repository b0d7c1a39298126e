/*
 * Reads and writes number series rows in c..NrSerie. Each row names a series and holds its next
 * value and its lowest and highest allowed values. The static constructor maps the Norwegian
 * column names to English property names once for the type. Save inserts or updates a whole row
 * depending on whether it has an ID. UpdateNext changes only the Neste column, and only after it
 * checks the new value against the object's bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelbenor.Mapping;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping.Data;

namespace Pelbenor.NumberSeries
{
    /// <summary>
    /// Every property is filled through the column mapping registered in the static constructor,
    /// not by matching names.
    /// </summary>
    public class PelbenorNumberseries
    {
        public PelbenorNumberseries() { }

        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Next { get; set; }
        public int Start { get; set; }
        public int GroupID { get; set; }
        public int RegisterID { get; set; }
        public int TaskID { get; set; }
        public bool IsDefault { get; set; }
        public int LowestID { get; set; }
        public int HighestID { get; set; }
    }

    public class NumberSeriesRepository
    {
        DBTableMapper<PelbenorNumberseries> _tableMapper;

        static NumberSeriesRepository()
        {
            // Each pair is a column name followed by a property name. A new property also needs
            // its column here and in GetBaseSQLSelect.
            new DBTableMapper<PelbenorNumberseries>().AddMapping("ID", "ID").AddMapping("Navn", "Name").AddMapping("Beskrivelse", "Description")
                .AddMapping("Neste", "Next").AddMapping("Start", "Start").AddMapping("GruppeID", "GroupID").AddMapping("RegisterID", "RegisterID")
                .AddMapping("OppgaveID", "TaskID").AddMapping("StandardSerie", "IsDefault").AddMapping("Laveste", "LowestID").AddMapping("Hoyeste", "HighestID")
                .RegisterMappingForType();
        }

        public NumberSeriesRepository() : this(new V3SharedConnection()) { }
        
        public NumberSeriesRepository(IPelbenorDBConnection con)
        {
            _tableMapper = new DBTableMapper<PelbenorNumberseries>(con);
        }

        public PelbenorNumberseries Get(string name)
        {
            // Single quotes in the name are doubled to keep the SQL string literal intact, and a
            // null name is looked up as an empty string.
            return _tableMapper.LoadSingle(GetBaseSQLSelect("where navn = '" + (name ?? "").Replace("'", "''") + "'", ""));
        }

        public List<PelbenorNumberseries> GetAll()
        {
            return _tableMapper.Load(GetBaseSQLSelect("", "order by navn"));
        }

        public void Save(PelbenorNumberseries series)
        {
            try
            {
                // A positive ID means the row exists, so it is updated by ID. Otherwise a new ID
                // is fetched and set on the object before the insert.
                if (series.ID > 0)
                {
                    // The key column mapping tells Update which column identifies the row to
                    // change.
                    TableMapping<PelbenorNumberseries> id = new TableMapping<PelbenorNumberseries>("ID", typeof(int), (s) => s.ID);
                    _tableMapper.Update(series, "c..NrSerie", id);
                }
                else
                {
                    series.ID = MappingUtils.GetNextPK("c..NrSerie", "ID");
                    _tableMapper.InsertNew(series, "c..NrSerie");
                }
            }
            catch (Exception ex)
            {
                // The error is logged here, and callers receive a plain Exception that carries
                // only the root message.
                PELBENORHelper.LogException(new System.Diagnostics.StackFrame(), ex);
                throw new Exception("Failed to save numberseries. " + ex.GetRootMessage());
            }
        }

        /// <summary>
        /// This method only changes "Next" value, and avoids saving object.
        /// </summary>
        /// <param name="series"></param>
        public void UpdateNext(PelbenorNumberseries series, int newNext)
        {
            // The bounds are read from the object passed in, not reloaded from the table, and both
            // are inclusive. With LowestID 100 and HighestID 999, both 100 and 999 pass, while
            // 1000 throws.
            if (series == null || series.ID <= 0)
            {
                throw new ArgumentException("Kan ikke oppdatere neste på nummerserie. Serie-objekt er mangler eller har mangelfulle data");
            }
            if (newNext > series.HighestID)
            {
                throw new ArgumentException(string.Format("Kan ikke oppdatere neste på nummerserie. {0} er høyere enn maks tillatt verdi", newNext));
            }
            if (newNext < series.LowestID)
            {
                throw new ArgumentException(string.Format("Kan ikke oppdatere neste på nummerserie. {0} er lavere enn minimum tillatt verdi", newNext));
            }
            // Only the stored value changes. series.Next on the object keeps its old value.
            _tableMapper.Connection.Execute(string.Format("Update c..NrSerie set neste = {0} where id = {1}", newNext, series.ID));
        }

        /// <summary>
        /// The where and orderby clauses are appended as written, in the column order that the
        /// mapping reads.
        /// </summary>
        private string GetBaseSQLSelect(string where, string orderby)
        {
            return "SELECT ID, Navn, Beskrivelse, Neste, Start, GruppeID, RegisterID, OppgaveID, StandardSerie, Laveste, Hoyeste from c..NrSerie " + where + " " + orderby;
        }
    }
}
