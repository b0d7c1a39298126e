using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Pelbenor.Platform
{
    /// <summary>
    /// Contract for one platform entity type migrated from V3: it names the API route and entity,
    /// loads and maps records by V3 key, validates each entity before sending, and reads its V3 key
    /// back.
    /// </summary>
    public interface IV3EntityTransformer
    {
        /// <summary>
        /// API Route used in TransformExtenstions.LoadFromV3 to serialize/deserialize enumerables
        /// </summary>
        string APIRoute { get; }

        /// <summary>
        /// The class name of the target platform entity
        /// Used to serialize/deserialize to and from V3
        /// </summary>
        string EntityName { get; }

        /// <summary>
        /// The user friendly display name for an entity, e.g. 'payroll entry' for PayrollLine
        /// </summary>
        string EntityDisplayName { get; }

        /// <summary>
        /// The user friendly display name for the V3 primary key, e.g. employee number
        /// </summary>
        string V3KeyDisplayName { get; }

        /// <summary>
        /// Deserialize and map V3 data into platform entities
        /// IList is re-jigged on the ExtensionMethods level to IEnumerable<T>
        /// </summary>
        /// <param name="pkList">The list of primary keys to query for - e.g. Employee numbers</param>
        /// <param name="session">Platform session used to connect to the destination Platform database</param>
        /// <returns></returns>
        Task<IList> LoadFromV3(List<string> pkList, PlatformSession session);

        /// <summary>
        /// Runs validation against an entity
        /// </summary>
        /// <param name="entity">Platform entity - will be casted to T</param>
        /// <param name="webID">Out parameter - the WebID (SystemID) of the entity. Used to poll the transform API and set errors</param>
        /// <returns></returns>
        List<TransformValidationResult> IsValidForSend(object entity, out int webID);


        /// <summary>
        /// Gets the V3 primary key out of a platform entity.
        /// </summary>
        /// <param name="entity">any Platform entity</param>
        /// <param name="isNumeric">out parameter. Used in class to refine query for pkList</param>
        /// <returns></returns>
        object GetV3Key(object entity, out bool isNumeric);
    }

    /// <summary>
    /// Adds cancellation and progress events to the loader; the base LoadFromV3 without a token is
    /// still part of the contract.
    /// </summary>
    public interface IProgressReportingEntityTansformer : IV3EntityTransformer
    {
        /// <summary>
        /// Raised while LoadFromV3 runs, so handlers may be called many times during one load.
        /// </summary>
        event EventHandler<TransformProgressEventArgs> TransformProgressChanged;

        /// <summary>
        /// Creates instances of type T from deserialize V# data. Sets V9/V3 globals to session state.
        /// Reports progress by notifying via TransformProgressChanged event.
        /// </summary>
        /// <param name="cancelToken"></param>
        /// <returns>IList of T as type System.Collections.IList</returns>
        Task<IList> LoadFromV3(List<string> pkList, PlatformSession session, System.Threading.CancellationToken cancelToken);
    }

    /// <summary>
    /// For entities that take a platform number series; NumberSeriesType chooses the series, and
    /// SetNumberseriesID writes the chosen series ID onto the entity.
    /// </summary>
    public interface IV3NumberSeriesEntityTransformer : IV3EntityTransformer
    {
        int NumberSeriesType { get;}
        void SetNumberseriesID(object entity, int seriesID);
    }

    /// <summary>
    /// T is not used by either member; the mapping works on the session and a payroll run ID.
    /// </summary>
    public interface IPayRollListl<T> : IV3EntityTransformer
    {
        Task<Models.Statistics.PayRollList> MapPayrollsList(PlatformSession session);

        /// <summary>
        /// Builds the journal entry lines for the single payroll run given by PayrollRunID.
        /// </summary>
        Task<List<Models.Statistics.JounalEntry>> MapJournalEntryLine(int PayrollRunID, PlatformSession session);
    }

     /// <summary>
     /// No member has the value 0, so default(ValidationResultType) matches none of the names and
     /// means unset.
     /// </summary>
     public enum ValidationResultType
    {
        //neutral, 0 or unset
        Ok = 1,
        Warning = 2,
        /// <summary>
        /// Error is 99 rather than 3, so numeric checks must not assume the values are contiguous.
        /// </summary>
        Error = 99
    }

}
