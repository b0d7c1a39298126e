/*
 * Accumulates decimal sums per zone in a two-column table and finds a zone holding more than half
 * of the overall total. AddValue fills the table, and the breach queries read it afterwards; with
 * an empty table they return null or false. HasBreach builds on the parameterless GetBreachZone,
 * which uses the same majority rule as the overload that takes a default zone.
 */
using System;
using System.Data;
using System.Linq;
using CastingClass = pelbenor.edag.lps.MyExtensionSupport;

namespace pelbenor.lps.agarate
{
    class ZoneSum
    {
        /// <summary>
        /// The table is public and holds at most one row per zone, because AddValue merges repeated
        /// zones.
        /// </summary>
        public DataTable m_sums;
        public ZoneSum()
        {
            m_sums = new DataTable("ambulants");
            m_sums.Columns.Add("Zone", typeof(int));
            m_sums.Columns.Add("sum", typeof(decimal));
        }
        /// <summary>
        /// Adds to an existing zone's sum or creates a row for the zone. AddValue(1,100) followed
        /// by AddValue(1,50) leaves zone 1 at 150. AcceptChanges resets the updated row's state to
        /// unchanged.
        /// </summary>
        public void AddValue(int Zone, decimal sum)
        {
            DataRow dr = null;
            if (CastingClass.ContainsData(m_sums))
            {
                foreach (DataRow r in m_sums.Rows)
                {
                    if (r.Field<int>("Zone") == Zone)
                    {
                        dr = r;
                        break;
                    }
                }
            }

            if (dr == null)
            {
                dr = m_sums.NewRow();
                dr["Zone"] = Zone;
                dr["sum"] = sum;
                m_sums.Rows.Add(dr);
            }
            else
            {
                dr["sum"] = CastingClass.GetSafeDecimal(dr["sum"]) + sum;
                dr.AcceptChanges();
            }
        }

        /// <summary>
        /// Returns true only when some zone holds a strict majority and that zone differs from
        /// defaultZone.
        /// </summary>
        public Boolean HasBreach(int defaultZone)
        {
            int? iBreachZone = GetBreachZone();
            if (iBreachZone.HasValue == false)
            {
                return false;
            }
            if (iBreachZone.GetValueOrDefault() == defaultZone)
            {
                return false;
            }
            return true;
        }

        public int? GetBreachZone()
        {
            if (CastingClass.ContainsData(m_sums) == false)
            {
                return null;
            }
            // The comparison with half the total is strict, so at most one zone can qualify. With
            // sums 60 and 40, the half is 50 and the zone with 60 is returned. With 50 and 50, the
            // result is null.
            decimal total = m_sums.AsEnumerable().Select<DataRow, decimal>(d => d.Field<decimal>("sum")).Sum() / 2;

            foreach (DataRow r in m_sums.Rows)
            {
                if (CastingClass.GetSafeDecimal(r["sum"]) > total)
                {
                    return r.Field<int>("Zone");
                }
            }
            return null;
        }
        /// <summary>
        /// Returns null when defaultZone is 0. Otherwise it applies the same majority rule, but a
        /// majority zone numbered 0 is also reported as null.
        /// </summary>
        public int? GetBreachZone(int defaultZone)
        {
            int iBreachZone = 0;
            if (defaultZone == 0)
            {
                return null;
            }
            if (CastingClass.ContainsData(m_sums) == false)
            {
                return null;
            }
            decimal total = m_sums.AsEnumerable().Select<DataRow, decimal>(d => d.Field<decimal>("sum")).Sum() / 2;

            foreach (DataRow r in m_sums.Rows)
            {
                if (CastingClass.GetSafeDecimal(r["sum"]) > total)
                {
                    iBreachZone = r.Field<int>("Zone");
                }
            }
            if (iBreachZone == 0)
            {
                return null;
            }
            return iBreachZone;
        }

        /// <summary>
        /// Returns true when a comes earlier than b in the priority order. For example, a=11 and
        /// b=2 gives index 1 &lt; 2, so true. A zone not in the list gets index -1 and therefore
        /// ranks before every listed zone.
        /// </summary>
        private bool GetIsLowerTaxSone(int a, int b)
        {
            int[] iPrioArray = { 1, 11, 2, 41, 3, 4, 5 };

            if (Array.IndexOf<int>(iPrioArray, a) < Array.IndexOf<int>(iPrioArray, b))
            {
                return true;

            }

            return false;
        }
    }
}
