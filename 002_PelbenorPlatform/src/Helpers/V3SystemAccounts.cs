/*
 * Reads two default sales account numbers from the first row of System_Faktura and keeps them in
 * one static instance.
 */
using Pelbenor.BizFactory;
using Pelbenor.Mapping;

namespace Pelbenor.Platform.Helpers
{
	public class V3SystemAccounts
	{
		private static V3SystemAccounts _accounts;

		public int DefaultAccountTaxableSales { get; set; }

		public int DefaultAccountNonTaxableSales { get; set; }

        static V3SystemAccounts()
        {
            // Maps the two source columns onto the properties so LoadSingle can fill them.
            new DBTableMapper<V3SystemAccounts>().AddMapping("StdKontoAvgPlSalg", "DefaultAccountTaxableSales").AddMapping("StdKontoAvgFrittSalg", "DefaultAccountNonTaxableSales").RegisterMappingForType();
		}

		/// <summary>
		/// The database is read only when no cached instance exists yet.
		/// </summary>
		public static V3SystemAccounts Get()
		{
			if (_accounts == null)
			{
				_accounts = new DBTableMapper<V3SystemAccounts>().LoadSingle("Select top 1 StdKontoAvgPlSalg, StdKontoAvgFrittSalg FROM y..System_Faktura");
			}
			return _accounts;
		}
	}
}
