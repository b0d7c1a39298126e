/*
 * Fetches all number series from the platform once per instance and answers filtered queries from
 * that cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Helpers
{
    public class NumberSeriesLookup
	{
		private List<NumberSeries> _numberSeries;

		private PlatformSession _session;

		public NumberSeriesLookup(PlatformSession session)
		{
			_session = session;
		}

		/// <summary>
		/// Leaves out disabled series, but keeps Empty ones, unlike GetSubAccountSerie.
		/// </summary>
		public async Task<List<NumberSeries>> GetNumberSeries(int seriesType)
		{
			await CheckLoadSeries();
			return _numberSeries.Where((NumberSeries n) => !n.Disabled && n.NumberSeriesTypeID == seriesType).ToList();
		}

		/// <summary>
		/// Returns the ID of the first enabled, non-empty series of this type whose inclusive range
		/// holds the number. For example, 15000 falls in a 10000–19999 series. Returns 0 when no
		/// series fits.
		/// </summary>
		public async Task<int> GetSubAccountSerie(int entityAccountNo, int seriesType)
		{
			await CheckLoadSeries();
			foreach (NumberSeries s in _numberSeries.Where((NumberSeries s) => s.NumberSeriesTypeID == seriesType && !s.Empty && !s.Disabled))
			{
				if (s.FromNumber <= entityAccountNo && s.ToNumber >= entityAccountNo)
				{
					return s.ID;
				}
			}
			return 0;
		}

		private async Task CheckLoadSeries()
		{
			if (_numberSeries == null)
			{
				string route = "api/biz/number-series?hateoas=false";
				_numberSeries = await _session.Get<List<NumberSeries>>(route);
			}
		}
	}
}
