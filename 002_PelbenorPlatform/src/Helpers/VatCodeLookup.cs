/*
 * Links local V3 VAT codes to platform VAT types. Local codes come from a COM component, with
 * sales codes listed before order codes. Platform codes are fetched from the vattypes route. Both
 * lists load lazily and stay for the life of the instance. CheckPlatformLink fills a local code's
 * PlatformID at most once, matching first by code number and then by percent and direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdoWrapper;
using Pelbenor.BizFactory;
using Pelbenor.Common.CTextInterop;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.Helpers;

public class VatCodeLookup
{
	private PlatformSession _session;

	private List<VATCode> _webCodes;

	private List<V3VatCode> _v3Codes;

	public VatCodeLookup(PlatformSession session)
	{
		_session = session;
	}

	/// <summary>
	/// Needs no session, because only the local list is loaded.
	/// </summary>
	public List<V3VatCode> GetCodesList()
	{
		CheckLoadLocalCodeList();
		return _v3Codes;
	}

	/// <summary>
	/// Loads the platform list first because CheckPlatformLink searches it. Returns null when no
	/// sales code has that ID.
	/// </summary>
	public async Task<V3VatCode> GetVATCodeByV3SalesCode(int salesCode)
	{
		await CheckLoadVATCodes();
		CheckLoadLocalCodeList();
		V3VatCode v3VatCode = _v3Codes.FirstOrDefault((V3VatCode l) => l.IsSalesCode && l.ID == salesCode);
		CheckPlatformLink(v3VatCode);
		return v3VatCode;
	}

	/// <summary>
	/// Prefers a local code that excludes VAT. When there is none, it falls back to a platform code
	/// whose code text converts to vatCode; text that does not convert becomes -999 and so fails to
	/// match ordinary codes. The result is null when no link is found.
	/// </summary>
	public async Task<int?> GetVATTypeID(int vatCode)
	{
		await CheckLoadVATCodes();
		CheckLoadLocalCodeList();
		// Sales codes are added first, so a sales code wins when a sales code and an order code
		// share a number.
		V3VatCode v3VatCode = _v3Codes.FirstOrDefault((V3VatCode l) => l.VatCode == vatCode && !l.IsIncVat);
		if (v3VatCode == null)
		{
			return _webCodes.FirstOrDefault((VATCode c) => PELBENORConvert.ToInt(c.VatCode, -999) == vatCode)?.ID;
		}
		CheckPlatformLink(v3VatCode);
		return v3VatCode?.PlatformID;
	}

	private void CheckPlatformLink(V3VatCode localCode)
	{
		if (localCode == null)
		{
			return;
		}
		// The flag stops a fruitless search from running twice. If the percent check throws, the
		// flag stays unset.
		if (!localCode.PlatformID.HasValue && !localCode.IsPlatformLookupPerformed)
		{
			// Example: local code 3 at 25 % links to platform code "3" at 25 %, while platform "3"
			// at 15 % throws instead.
			VATCode wc = _webCodes.FirstOrDefault((VATCode c) => PELBENORConvert.ToInt(c.VatCode, -999) == localCode.VatCode);
			if (wc == null)
			{
				// With no code match, takes the first platform code that has the same percent and
				// whose OutputVat equals IsSalesCode.
				wc = _webCodes.FirstOrDefault((VATCode c) => c.VatPercent == localCode.VatPercent && c.OutputVat == localCode.IsSalesCode);
			}
			else if (wc.VatPercent != localCode.VatPercent)
			{
				throw new Exception($"Mismatch i momsprosent. Momskode {localCode.VatCode} har differanse i momsprosent. V3 = {localCode.VatPercent}, Webklient = {wc.VatPercent}");
			}
			localCode.IsPlatformLookupPerformed = true;
			if (wc != null)
			{
				localCode.PlatformID = wc.ID;
			}
		}
	}

	private void CheckLoadLocalCodeList()
	{
		if (_v3Codes == null)
		{
			_v3Codes = V3VatCode.LoadCodes();
		}
	}

	private async Task CheckLoadVATCodes()
	{
		if (_webCodes == null)
		{
			if (_session == null)
			{
				throw new Exception("Can not load VAT codes from web. PlatformSession is not set");
			}
			string route = "api/biz/vattypes";
			_webCodes = await _session.Get<List<VATCode>>(route);
		}
	}
}
public class V3VatCode
{
	public int ID { get; set; }

	public string Name { get; set; }

	public bool IsIncVat { get; set; }

	public decimal VatPercent { get; set; }

	public int VatCode { get; set; }

	public int AccountType { get; set; }

	public int? PlatformID { get; set; }

	public bool IsSalesCode { get; set; }

	public bool IsPlatformLookupPerformed { get; set; }

	/// <summary>
	/// Creates the COM VAT calculator by ProgID, passes it the V3 context through Us, and calls it
	/// late-bound.
	/// </summary>
	public static List<V3VatCode> LoadCodes()
	{
		ActivexHelper xhelper = new ActivexHelper();
		object activeXTransLib = null;
		xhelper.CreateObject("uf_transLib.uf_vatCalc", ref activeXTransLib);
		if (activeXTransLib == null)
		{
			throw new Exception("Failed to create object of type uf_transLib.uf_vatCalc");
		}
		dynamic vatCalc = activeXTransLib;
		vatCalc.Us = PelbenorContextSingleton.Get().GetV3Context();
		List<V3VatCode> codeList = new List<V3VatCode>();
		AddCodesFromCText(codeList, vatCalc.GetSalesCodeList(), isSalesCodes: true);
		AddCodesFromCText(codeList, vatCalc.GetOrderCodeList(), isSalesCodes: false);
		return codeList;
	}

	private static void AddCodesFromCText(List<V3VatCode> codeList, string codesTextData, bool isSalesCodes)
	{
		CText textData = new CText();
		textData.TextData = codesTextData;
		int idcol = textData.FindColumn("id", 1, 1);
		int namecol = textData.FindColumn("name", 1, 1);
		int incvatcol = textData.FindColumn("incvat", 1, 1);
		int percentcol = textData.FindColumn("vatpercent", 1, 1);
		int vatcodecol = textData.FindColumn("vatcode", 1, 1);
		int accounttypecol = textData.FindColumn("account_type", 1, 1);
		// Data rows start at row 2, below the header row, and run through Rows inclusive.
		for (int row = 2; row <= textData.Rows; row++)
		{
			codeList.Add(new V3VatCode
			{
				ID = PELBENORConvert.ToInt(textData[idcol, row]),
				Name = textData[namecol, row],
				IsIncVat = (PELBENORConvert.ToInt(textData[incvatcol, row]) != 0),
				VatPercent = PELBENORConvert.ToDecimal(textData[percentcol, row]),
				VatCode = PELBENORConvert.ToInt(textData[vatcodecol, row]),
				AccountType = PELBENORConvert.ToInt(textData[accounttypecol, row]),
				IsSalesCode = isSalesCodes
			});
		}
	}
}
