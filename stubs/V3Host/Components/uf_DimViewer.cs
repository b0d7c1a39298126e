// Stand-in for the host's dimension register component (uf_DimViewerLib.uf_DimViewer): MakeNewDimension adds a
// value (type, number, name) to y..Dimensjon and returns 0, or returns 1 with the reason in m_error when the
// value is there already or can not be saved. The note and the last three arguments have no column here.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace V3Host.Components
{
    [ProgId("uf_DimViewerLib.uf_DimViewer")]
    public class uf_DimViewer
    {
        public object us { get; set; }
        public object Us { get => us; set => us = value; }
        public string m_error { get; set; } = "";

        public int MakeNewDimension(int? dimType, int parent, int? dimTall, string name, string note, int flag1, int flag2, bool flag3)
        {
            var host = (US)us;
            string table = $"pelbenor_{host.Client}_{host.Year}..Dimensjon";
            var type = new KeyValuePair<string, object>("@type", dimType);
            var tall = new KeyValuePair<string, object>("@tall", dimTall);
            m_error = "";
            try
            {
                if (Convert.ToInt32(host.db.connection1.Scalar($"SELECT COUNT(*) FROM {table} WHERE DimType = @type AND DimTall = @tall", type, tall)) > 0)
                    throw new InvalidOperationException($"Dimensjon {dimTall} av type {dimType} finnes fra før");
                host.db.connection1.Execute($"INSERT INTO {table} (DimType, DimTall, Navn, Ended) VALUES (@type, @tall, @name, 0)",
                    type, tall, new KeyValuePair<string, object>("@name", name));
                return 0;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return 1;
            }
        }
    }
}
