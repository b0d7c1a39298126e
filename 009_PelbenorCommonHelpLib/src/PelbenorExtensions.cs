using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Pelbenor.Common.HelpLib
{
    /// <summary>
    /// The extension forms of the safe conversions and checks that the add-ons call on values, tables,
    /// lists and exceptions.
    /// </summary>
    public static partial class PelbenorExtensions
    {
        public static string SafeToString(this object obj, string onFail = "") => PELBENORConvert.SafeToString(obj, onFail);

        public static int ToInt(this object obj, int onFail = 0) => PELBENORConvert.ToInt(obj, onFail);

        public static DateTime? ToDate(this object obj) => PELBENORConvert.ToDate(obj);

        public static T SafeConvert<T>(this object obj, T failValue) => PELBENORConvert.SafeConvert(obj, failValue);

        /// <summary>True for a null table and for one without rows.</summary>
        public static bool IsNullOrEmpty(this DataTable table) => table == null || table.Rows.Count == 0;

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> list) => list == null || !list.Any();

        public static bool IsNullOrEmplty<T>(this IEnumerable<T> list) => IsNullOrEmpty(list);

        /// <summary>The messages of the exception and all its inner exceptions, outermost first.</summary>
        public static string GetAllMessages(this Exception ex)
        {
            var messages = new List<string>();
            for (var e = ex; e != null; e = e.InnerException)
                messages.Add(e.Message);
            return string.Join(" ", messages);
        }

        /// <summary>The message of the innermost exception.</summary>
        public static string GetRootMessage(this Exception ex)
        {
            while (ex?.InnerException != null)
                ex = ex.InnerException;
            return ex?.Message ?? "";
        }
    }

    public static class MoveToHelpLib
    {
        public static bool HasNonZeroValue(this int? value) => value.HasValue && value.Value != 0;

        /// <summary>The route with one '/' at its end, so an id can follow it.</summary>
        public static string EnsureLastSlash(this string route) => route == null || route.EndsWith("/") ? route : route + "/";

        /// <summary>The first value that is not null (e.g. a customer's invoice address row, else its main row).</summary>
        public static T Coalesce<T>(T first, T second) where T : class => first ?? second;
    }

    public enum AspectRatio
    {
        Widescreen,
        FourThree
    }
}
