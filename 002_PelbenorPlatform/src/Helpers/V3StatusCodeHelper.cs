/*
 * Looks up status code descriptions per category from the local database. Each category's list is
 * cached in a static dictionary shared by all callers. GetStatusCodeDescription goes through
 * GetStatusCodeList, which queries the database only the first time a category is requested.
 */
using System.Collections.Generic;
using System.Linq;
using Pelbenor.BizFactory;
using Pelbenor.Common.HelpLib;
using Pelbenor.Mapping;

namespace Pelbenor.Platform.Helpers
{
	public class V3StatusCodeHelper
	{
		private static Dictionary<int, List<V3StatusCode>> _codeCache;

		private static DBTableMapper<V3StatusCode> _codesTableMapper;

		static V3StatusCodeHelper()
		{
			_codeCache = new Dictionary<int, List<V3StatusCode>>();
			_codesTableMapper = new DBTableMapper<V3StatusCode>();
			new DBTableMapper<V3StatusCode>().AutoBuildMapping(autoPersistState: true).RegisterMappingForType();
		}

		/// <summary>
		/// Whatever the first load returns is cached, so a category with no rows is not queried
		/// again.
		/// </summary>
		public static List<V3StatusCode> GetStatusCodeList(int categoryID)
		{
			if (!_codeCache.ContainsKey(categoryID))
			{
				List<V3StatusCode> codes = LoadStatusListFromDB(categoryID);
				_codeCache.Add(categoryID, codes);
			}
			return _codeCache[categoryID];
		}

		/// <summary>
		/// Returns defaultDesc when the category has no codes, the code is absent, or its
		/// description is blank.
		/// </summary>
		public static string GetStatusCodeDescription(int categoryID, int statusCode, string defaultDesc = "ukjent")
		{
			string desc = null;
			List<V3StatusCode> codeList = GetStatusCodeList(categoryID);
			if (!codeList.IsNullOrEmplty())
			{
				desc = codeList.FirstOrDefault((V3StatusCode s) => s.Code == statusCode)?.Description;
			}
			if (!string.IsNullOrWhiteSpace(desc))
			{
				return desc;
			}
			return defaultDesc;
		}

		private static List<V3StatusCode> LoadStatusListFromDB(int categoryID)
		{
			return _codesTableMapper.Load(string.Format("SELECT ID as Code, Beskrivelse as Description, Kategori as Category,ShortStatus as ShortHandCode from c..Status s where s.Kategori = {0}", categoryID));
		}
	}
	public class V3StatusCode
	{
		public int Code { get; set; }

		public int ShortHandCode { get; set; }

		public string Description { get; set; }

		public int Category { get; set; }
	}
	public class V3StatusCategory
	{
		public int ID { get; set; }

		public string Name { get; set; }
	}
}
