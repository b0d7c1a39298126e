/*
 * Holds a cancellation exception type and a string extension that reads one value from JSON by
 * token path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Pelbenor.Platform.Helpers;

public class UserCancelException : Exception
{
	public UserCancelException()
	{
	}

	public UserCancelException(string message)
		: base(message)
	{
	}
}
public static class JSONHelper
{
	/// <summary>
	/// Returns null when the path matches nothing; Single throws when the path matches more than
	/// one token.
	/// </summary>
	public static string GetSingleValue(this string json, string tokePath)
	{
		IEnumerable<JToken> tokens = JObject.Parse(json).SelectTokens(tokePath);
		if (!tokens.Any())
		{
			return null;
		}
		return tokens.Select((JToken t) => t.ToString()).Single();
	}
}
