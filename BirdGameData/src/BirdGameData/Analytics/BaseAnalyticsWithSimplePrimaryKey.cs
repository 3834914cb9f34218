/*
 * Gives every analytics row a numeric primary key from one static counter.
 */
namespace BirdGameData.Analytics;

public abstract class BaseAnalyticsWithSimplePrimaryKey: BaseAnalytics
{
    #region Private State

    private static ulong _latestId = 0;
    [DatabaseColumn("primary_id", isPrimaryKey: true)] private ulong _primaryId;

    #endregion
    
    protected BaseAnalyticsWithSimplePrimaryKey()
    {
        // Keys run 0, 1, 2 in construction order, shared across all subclasses.
        this._primaryId = _latestId++;
    }
}
