// Stand-in for the host's EHF/E2B access point component (uf_AccessPktLib.uf_AccessPkt). The stand-in
// access point delivers whatever was sent: UpdateFileStatus marks the client's sent files
// (c..e2bOutgoingFiles, Status 'Sendt') as 'Levert'.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace V3Host.Components
{
    [ProgId("uf_AccessPktLib.uf_AccessPkt")]
    public class uf_AccessPkt
    {
        public object us { get; set; }
        public string m_error { get; set; } = "";

        public bool UpdateFileStatus()
        {
            m_error = "";
            try
            {
                var host = (US)us;
                host.db.connection1.Execute($"UPDATE pelbenor_{host.Client}..e2bOutgoingFiles SET Status = 'Levert', StatusDate = @now WHERE Status = 'Sendt'",
                    new KeyValuePair<string, object>("@now", DateTime.Now));
                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }
    }
}
