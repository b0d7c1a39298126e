/*
 * Loads and caches platform entity lists, keyed by their CLR type, along with platform and V3
 * dimension values. Each type's list comes from a fixed API route table. LoadAllAsync refreshes
 * everything, and LoadAsync refreshes a single type. GetEntityList reads from the cache, so the
 * matching load must run first. API failures show a message box and cache an empty list, so a
 * loaded type can still be empty.
 */
namespace Pelbenor.Platform.PayrollExport;

using System.Windows.Forms;
using Pelbenor.BizFactory;
using Pelbenor.Platform.Models;
using Pelbenor.Platform.Payroll;

public class CommonEntities
{
    private readonly PlatformSession _session;

    public List<DimensionValue> DimensionValues { get; private set; } = default!;
    public List<V3DimValue> V3DimValues { get; private set; } = default!;

    /// <summary>
    /// Only these seven types can be loaded. Any other type makes getEntitiesAsync throw before any
    /// request is sent.
    /// </summary>
    private static readonly Dictionary<Type, string> _routes = new()
    {
        { typeof(SubEntity), "api/biz/subentities?expand=BusinessRelationInfo" },
        { typeof(Account), "api/biz/accounts?select=Id, AccountNumber, AccountName&filter=Deleted eq 'false'" },
        { typeof(Employee), "api/biz/employees?expand=BusinessRelationInfo" },
        { typeof(Employment), "api/biz/employments" },
        { typeof(WageType), "api/biz/wagetypes?expand=SupplementaryInformations" },
        { typeof(VacationPayLine), "api/biz/vacationPayLines" },
        { typeof(PayrollRun), "api/biz/payrollrun" }
    };

    /// <summary>
    /// Each value is a List&lt;T&gt; whose T is its key, which is what the cast in GetEntityList
    /// relies on.
    /// </summary>
    private Dictionary<Type, object> _lists = new();

    public CommonEntities(PlatformSession session)
    {
        if (session == null)
        {
            throw new ArgumentNullException(nameof(session));
        }

        _session = session;
    }

    public void Clear()
    {
        _lists = new();
    }

    /// <summary>
    /// The old entry is removed first because Dictionary.Add throws on an existing key. The result
    /// is always true, even when the fetch failed and an empty list was cached.
    /// </summary>
    public async Task<bool> LoadAsync<T>() where T : class
    {
        if (_lists.ContainsKey(typeof(T)))
        {
            _lists.Remove(typeof(T));
        }

        _lists.Add(typeof(T), await this.getEntitiesAsync<T>());

        return true;
    }

    /// <summary>
    /// The requests run one after another. A failing V3 dimension query throws here after all
    /// entity lists have already been replaced.
    /// </summary>
    public async Task<bool> LoadAllAsync()
    {
        Clear();

        _lists.Add(typeof(SubEntity), await this.getEntitiesAsync<SubEntity>());
        _lists.Add(typeof(Account), await this.getEntitiesAsync<Account>());
        _lists.Add(typeof(Employee), await this.getEntitiesAsync<Employee>());
        _lists.Add(typeof(Employment), await this.getEntitiesAsync<Employment>());
        _lists.Add(typeof(WageType), await this.getEntitiesAsync<WageType>());
        _lists.Add(typeof(VacationPayLine), await this.getEntitiesAsync<VacationPayLine>());
        _lists.Add(typeof(PayrollRun), await this.getEntitiesAsync<PayrollRun>());

        DimensionValues = await new DimensionValueFetcher(_session).GetPlatformDimensionValuesAsync();
        V3DimValues = new DimensionValueFetcher(_session).GetV3DimValues();
        return true;
    }

    public void LoadV3DimValues()
    {
        V3DimValues = new DimensionValueFetcher(_session).GetV3DimValues();
    }

    /// <summary>
    /// Throws KeyNotFoundException if T hasn't been loaded since the last Clear.
    /// </summary>
    public List<T> GetEntityList<T>()
    {
        return (List<T>)_lists[typeof(T)];
    }

    /// <summary>
    /// A missing route throws outside the try, so it reaches the caller. Request failures are
    /// caught, shown to the user, and return an empty list.
    /// </summary>
    private async Task<List<T>> getEntitiesAsync<T>() where T : class
    {
        if (!_routes.ContainsKey(typeof(T)))
        {
            throw new ArgumentOutOfRangeException(nameof(T));
        }

        try
        {
            var response = await _session.SafeGetIgnoreNulls<List<T>>(_routes[typeof(T)]);

            if (!response.IsSuccess)
            {
                throw new Exception(response.ErrorMessage);
            }

            return response.Result;
        }
        catch (Exception ex)
        {
            MessageBox.Show(TraceInfo.ComposeErrorMessage(ex.Message, nameof(getEntitiesAsync)));
            return new List<T>();
        }
    }
}
