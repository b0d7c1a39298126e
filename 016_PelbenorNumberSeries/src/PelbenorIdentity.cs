/*
 * Stores named number series, each holding the next number to hand out, and loads or saves them as
 * entities of "c..PelbenorIdentity" through V3EntityHandler and ObjectImporter. Save checks every
 * series with SeriesValiation before importing any of them. UpdateToValidValues moves NextID past
 * the maxIdentity that the validator reports, and any change to NextID is announced through
 * PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Pelbenor.Common.Data;
using Pelbenor.Common.Data.Interfaces;
using Pelbenor.Common.HelpLib;

namespace Pelbenor.NumberSeries
{
    public class PelbenorIdentity : IV3EntityModel, INotifyPropertyChanged 
    {
        int _nextID;
        /// <summary>
        /// ID is skipped on write, and an ID of 0 is how GetIsNewItem tells a new record.
        /// </summary>
        [PelbenorFieldMapping(SkipOnWrite = true)]
        public int ID { get; set; }

        /// <summary>
        /// e.g. Wholesale alliances
        /// </summary>
        public string IdentityName { get; set; }

        /// <summary>
        /// e.g. 2001
        /// </summary>
        public int NextID
        {
            get { return _nextID; }
            set
            {
                // The event fires only on a real change, so setting the same value again stays
                // silent.
                if (_nextID != value)
                {
                    _nextID = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NextID"));
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public static PelbenorIdentity Get(int id)
        {
            V3EntityHandler handler = new V3EntityHandler();
            // The filter is built from an int, so it holds only a number; the first match is
            // returned, or null if there is none.
            List<PelbenorIdentity> list = handler.GetEntityList<PelbenorIdentity>("c..PelbenorIdentity", $"ID = {id}", "");
            if (list.Count != 0)
            {
                return list[0];
            }
            return null;
        }

        public static List<PelbenorIdentity> GetAll()
        {
            V3EntityHandler handler = new V3EntityHandler();
            // "1 = 1" matches every row, so all series are loaded.
            return handler.GetEntityList<PelbenorIdentity>("c..PelbenorIdentity", "1 = 1", "IdentityName");
        }

        public static bool Save(List<PelbenorIdentity> identityList)
        {
            if (identityList.IsNullOrEmplty()) return true;

            // Validate content
            SeriesValiation v = new SeriesValiation();
            foreach (PelbenorIdentity ui in identityList)
            {
                // The first failing series throws, and since import comes after the loop, nothing
                // from the list is saved.
                if (!v.IsValid(ui.IdentityName, ui.NextID, out string error))
                {
                    throw new SeriesValidationException(error);
                }
            }

            ObjectImporter importer = new ObjectImporter(false, true, 750);
            ObjectImporterResult result = importer.Import(identityList.Cast<IV3EntityModel>(), "c..PelbenorIdentity", "ID", "Pelbenor identity");
            if (result.Error != null)
            {
                // Import errors are rethrown to the caller, so true is returned only after a
                // successful import.
                throw result.Error;
            }
            return true;
        }

        /// <summary>
        /// If the next number is too low when a record have been deleted or manual numbers are used, 
        /// this method can be used to connect the series to the next valid values 
        /// </summary>
        public static void UpdateToValidValues(List<PelbenorIdentity> identityList)
        {
            SeriesValiation v = new SeriesValiation();
            foreach (PelbenorIdentity ui in identityList)
            {
                if (!v.IsValid(ui.IdentityName, ui.NextID, out int maxIdentity, out string error))
                {
                    // For example, if the validator reports 2005 as maxIdentity, NextID becomes
                    // 2006; series that pass validation keep their value.
                    ui.NextID = maxIdentity + 1;
                }
            }
        }
        #region IV3EntityModel Members
        public bool GetIsNewItem() => ID == 0;
        public int GetNextManualIdentity() => 0;
        /// <summary>
        /// The key is the ID text whatever sqlFriendly is.
        /// </summary>
        public string GetPKValue(bool sqlFriendly) => ID.ToString();
        #endregion
    }
}
