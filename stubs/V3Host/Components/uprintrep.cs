// Stand-in for the host's report printing component (uprintreplib.uprintrep): the report group and the
// from/to parameters a caller sets before printing. Printing itself is not called by the add-ons.
using System.Runtime.InteropServices;

namespace V3Host.Components
{
    [ProgId("uprintreplib.uprintrep")]
    public class uprintrep
    {
        public object us { get; set; }
        public string reportgroup { get; set; }
        public object m_param_from { get; set; }
        public object m_param_to { get; set; }
    }
}
