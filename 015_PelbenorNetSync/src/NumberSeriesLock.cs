/*
 * Takes a sync lock on a named number series, loads the series and hands out numbers from it in
 * memory. The caller draws numbers with GetNextNumber, then calls CommitSerieChanges to save the
 * advanced counter.
 */
using Pelbenor.Mapping.Data;
using Pelbenor.NumberSeries;

namespace Pelbenor.NetSync
{
    public class NumberSeriesLock : SyncLockBase
    {
        private PelbenorNumberseries _serie;
        private NumberSeriesRepository _serieRepo;

        public NumberSeriesLock(IPelbenorDBConnection con, SyncLockType lockType, string seriesName, string userName, int userID)
        {
            _con = (con.IsTransActive ? con.CreateNewConnection() : con);
            StartLocking((int)lockType, "nummerserie " + seriesName, userID, userName);
            _serieRepo = new NumberSeriesRepository(con);
            _serie = _serieRepo.Get(seriesName);
            if (_serie == null)
            {
                // The lock taken above is released before throwing, so a missing series does not
                // leave it held.
                ReleaseLock();
                throw new System.ArgumentException("Could not find numberseries with name " + seriesName);
            }
        }

        public int GetNextNumber()
        {
            if (_serie == null)
            {
                throw new System.Exception("Numberserie not set. Can not get next value");
            }
            // Post-increment: with Next at 100 this returns 100 and leaves Next at 101, which is
            // stored only by CommitSerieChanges.
            return _serie.Next++;
        }

        public void CommitSerieChanges()
        {
            if (_serie == null)
            {
                throw new System.Exception("Numberserie not set. Can not commit changes to numberserie");
            }
            if (_serieRepo == null)
            {
                throw new System.Exception("Numberserie repository is null. Can not commit changes to numberserie " + _serie.Name);
            }
            _serieRepo.Save(_serie);
        }
    }
}
