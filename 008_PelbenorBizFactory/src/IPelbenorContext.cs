namespace Pelbenor.BizFactory.Context;
using System.Data;

/// <summary>What the add-ons ask of the host's context.</summary>
public interface IPelbenorContext
{
    int Client { get; }
    int Year { get; }
    string CurrentUserName { get; }
    object GetV3Context();
    bool RunSqlQuery(string sql, out DataTable dt);
    bool ExecuteNonQueries(string sql);
}
