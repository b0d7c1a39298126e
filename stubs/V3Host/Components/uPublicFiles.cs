// Stand-in for the host's list of public files (uPublicFilesLib.uPublicFiles): GetFileList gives the
// rows of a..PublicFiles (name, location) in the host's text-table form, captions in the first row.
// Its callers set no us, so it reads the session the host handed to the add-ons.
using System.Data;
using System.Runtime.InteropServices;
using Pelbenor.BizFactory;
using Pelbenor.Common.CTextInterop;

namespace V3Host.Components
{
    [ProgId("uPublicFilesLib.uPublicFiles")]
    public class uPublicFiles
    {
        public string GetFileList()
        {
            var connection = ((US)PelbenorContextSingleton.Get().GetV3Context()).db.connection1;
            DataTable files = connection.Query("SELECT name, location FROM uniadmin..PublicFiles ORDER BY name");
            var text = new CText();
            text[1, 1] = "name";
            text[2, 1] = "location";
            foreach (DataRow row in files.Rows)
            {
                int r = text.Rows + 1;
                text[1, r] = row["name"].ToString();
                text[2, r] = row["location"].ToString();
            }
            return text.TextData;
        }
    }
}
