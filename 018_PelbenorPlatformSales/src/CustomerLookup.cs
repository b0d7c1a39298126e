/*
 * Fetches a slim customer list once and answers lookups by customer number from that in-memory
 * copy. GetCustomer calls CheckCustomerList, which loads the list on first use and returns at once
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

using Pelbenor.Platform.Helpers;

using Pelbenor.Common.HelpLib;
using System.Diagnostics;

namespace Pelbenor.Platform.Sales
{
    /// <summary>
    /// Client for customer lookup
    /// </summary>
    public class CustomerLookup
    {
        private PlatformSession _session;
        /// <summary>
        /// Null until the first successful load. It is never refreshed, so customers created later
        /// are not found by this instance.
        /// </summary>
        private List<CustomerSlim> _customers;

        public CustomerLookup(PlatformSession session)
        {                 
            _session = session;
        }

        public async Task<CustomerSlim> GetCustomer(int customerNumber)
        {
            await CheckCustomerList();

            // Returns null when no customer has that number; with duplicates, the first in the
            // list wins.
            return _customers.FirstOrDefault(c => c.CustomerNumber == customerNumber);
        }

        private async Task CheckCustomerList()
        {
            if (_customers != null)
            {
                return;
            }

            try
            {
                // Each alias equals a CustomerSlim property name, so ToObject binds columns by
                // name; Info.Name reaches Name through the Info expansion.
                var queryAliases =
                    "ID as ID," +
                    "CustomerNumber as CustomerNumber," +
                    "OrgNumber as OrgNumber," +
                    "SocialSecurityNumber as SocialSecurityNumber," +
                    "IsPrivate as IsPrivate," +
                    "Info.Name as Name";
                
                var json = await _session.Get("api/statistics?model=Customer&select=" + queryAliases + "&Expand=Info");
                var customersJSON = JArray.Parse(JSONHelper.GetSingleValue(json, "Data"));
                _customers = customersJSON.ToObject<List<CustomerSlim>>();
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
                // Rethrows after logging and leaves _customers null, so the next call retries the
                // fetch.
                throw;
            }
        }
    }

    public class CustomerSlim
    {
        public int ID { get; set; }        
        public string Name { get; set; }
        public int CustomerNumber { get; set; }
        public string OrgNumber { get; set; }
        public string SocialSecurityNumber { get; set; }
        public bool IsPrivate { get; set; }

    }
}
