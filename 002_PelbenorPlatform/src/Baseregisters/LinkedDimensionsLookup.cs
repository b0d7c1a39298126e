/*
 * Resolves a platform ID for a set of linked dimensions by fetching the full list once per
 * instance and matching against it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Baseregisters;

public class LinkedDimensionsLookup
{
	private const int C_MAX_CACHE_SIZE = 5000;

	private List<LinkedDimensions> _linkedDimensions;

	private PlatformSession _session;

	public LinkedDimensionsLookup(PlatformSession session)
	{
		_session = session;
	}

	/// <summary>
	/// Scans linearly with HasEqualDimsAs; the first match wins, and 0 means nothing matched.
	/// </summary>
	public async Task<int> GetDimensionsID(LinkedDimensions dimensions)
	{
		await CheckLoadDimensions();
		foreach (LinkedDimensions linkedDimension in _linkedDimensions)
		{
			if (linkedDimension.HasEqualDimsAs(dimensions))
			{
				return linkedDimension.ID;
			}
		}
		return 0;
	}

	/// <summary>
	/// The list is fetched only on first use and reused for the life of this instance.
	/// </summary>
	private async Task CheckLoadDimensions()
	{
		if (_linkedDimensions == null)
		{
			_linkedDimensions = await _session.Get<List<LinkedDimensions>>("/api/biz/dimensions");
		}
	}
}
