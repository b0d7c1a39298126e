/*
 * Maps a platform dimension type number to its API route.
 */
using System;

namespace Pelbenor.Platform.Helpers
{
	public class RouteHelper
	{
		public static string GetDimensionRoute(int platformTypeID)
		{
			if (platformTypeID <= 0 || platformTypeID > 10)
			{
				throw new ArgumentException("Can not determine route for dimension with typeid " + platformTypeID);
			}

			// Types 1–4 have named routes and 5–10 use the numbered form, so 7 gives
			// api/biz/dimension7.
			switch (platformTypeID)
			{
			case 1:
				return "api/biz/projects";
			case 2:
				return "api/biz/departments";
			case 3:
				return "api/biz/responsibles";
			case 4:
				return "api/biz/regions";
			default:
				return $"api/biz/dimension{platformTypeID}";
			}
		}
	}
}
