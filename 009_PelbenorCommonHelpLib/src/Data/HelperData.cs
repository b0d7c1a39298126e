using System.Data;
using Pelbenor.BizFactory;

namespace Pelbenor.Common.HelpLib.Data
{
    internal static class HelperData
    {
        /// <summary>The name of the current client from the host's client register, in cell [0][0].</summary>
        public static DataTable GetClientName()
        {
            var context = PelbenorContextSingleton.Get();
            context.RunSqlQuery("SELECT Name FROM a..Client WHERE ClientNumber = " + context.Client, out DataTable dt);
            return dt;
        }
    }
}
