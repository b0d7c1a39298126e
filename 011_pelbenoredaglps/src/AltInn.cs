/*
 * Wraps a V3Communicator that Init creates and configures from AltInnInfo settings; the receipt
 * and correspondence methods then forward their calls to it, so Init must run first.
 */
using System.Windows.Forms;
using pelbenor.edag.data;
using AltInnLibrary;

namespace pelbenor.edag.lps
{
    public class AltInn
    {
        V3Communicator m_v3;
        private const string c_layname = "a-ordning";

        public V3Communicator Communicator
        {
            get { return m_v3; }
        }

        public AltInn()
        {

        }

        public bool Inited { set; get; }

        public bool Init()
        {
            m_v3 = new AltInnLibrary.V3Communicator();
            AltInnInfo i = new AltInnInfo();
            // When the settings fail to load, returns false before SetSystemInfo, leaving m_v3
            // created but unconfigured and Inited false.
            if (!i.InitOK) return false;
            m_v3.SetSystemInfo(i.orgno, i.userid, i.password, 1044, i.IsTestMode);

            Inited = true;
            return true;

        }

        public AltInnLibrary.AltInnReceipt.ReceiptExternal GetReceipt_net(int receiptID)
        {
            // Returns null when Init has not yet created the communicator.
            if (m_v3 != null)
            {
                return m_v3.GetReceipt_net(receiptID);
            }
            return null;
        }

        public byte[] GetCorrespondence_net(int elemToGet, out int num, out string fname, int att = 0)
        {
            return m_v3.GetCorrespondence_net(elemToGet, out num, out fname, att);
        }

    }
}
