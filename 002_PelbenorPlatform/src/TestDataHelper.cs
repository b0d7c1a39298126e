/*
 * Creates test orders through a late-bound COM order object. It first requires a V3 context, sets
 * up a single object against it, then repeats clear, fill header and lines, save, and collect the
 * order number count times. Once the object has been created it is released in the finally block,
 * whether the loop completes or throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AdoWrapper;
using Pelbenor.BizFactory;

namespace Pelbenor.Platform
{
    public class TestDataHelper
    {
        /// <summary>
        /// With count 0 the setup still runs and an empty list is returned.
        /// </summary>
        public static List<int> CreateV3Orders(int count, int customerNumber, string articleNumber, int lineCount)
        {
            dynamic ordre = null;
            try
            {
                if (PelbenorContextSingleton.Get().GetV3Context() == null)
                {
                    throw new Exception("Could not find V3 context. Not logged in");
                }

                List<int> orderNumbers = new List<int>();
                // ordre is passed by ref so CreateObject can assign it; if it stays null, the
                // finally block skips the release.
                new ActivexHelper().CreateObject("uf_FaktLib.uf_Ordre", ref ordre);

                if (!ordre.Setup(PelbenorContextSingleton.Get().GetV3Context()))
                {
                    throw new Exception("Failed to run setup on uf_FaktLib. " + ordre.m_error);
                }

                for (int i = 0; i < count; i++)
                {
                    ordre.Clear();
                    ordre.SetHeadValue("kundenr", customerNumber);
                    ordre.SetHeadValue("ordredato", DateTime.Now.ToShortDateString());
                    // Lines are indexed from 1 to lineCount, so a lineCount of 0 saves orders
                    // without lines.
                    for (int x = 1; x <= lineCount; x++)
                    {
                        ordre.setvalue("varenr", articleNumber, x);
                        ordre.setvalue("varetekst", $"Testvare - linje {x}", x);
                        ordre.setvalue("pris", 55 * x, x);
                    }
                    if (!ordre.Save())
                    {
                        // Throwing here discards the order numbers already collected, even though
                        // those orders were saved.
                        throw new Exception("Lagring av ordre feilet: " + ordre.m_error);
                    }
                    orderNumbers.Add(ordre.ordrenr);
                }

                return orderNumbers;
            }
            finally
            {
                if (ordre != null)
                {
                    Marshal.ReleaseComObject(ordre);
                }
            }
        }
    }
}
