/*
 * Counts purchases of one item: each ItemBought event adds its quantity to one total and one to
 * the purchase count, so buys of 3 and 5 give 8 and 2. The item name column joins the item type
 * and config id with an underscore.
 */
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using WelteVikCore.Telemetry;

namespace BirdGameData.Analytics;

public class ItemAnalytics : BaseAnalytics
{
    private readonly ItemId _itemId;
    
    
    [DatabaseColumn("item_name", true)]
    public string Name => $"{_itemId.ItemType}_{_itemId.ConfigId}";

    [DatabaseColumn("total_quantity_bought", false)]
    private int _totalQuantityBought;
    [DatabaseColumn("total_times_bought", false)]
    private int _totalTimesBought;

    public ItemAnalytics(ItemId itemId)
    {
        _itemId = itemId;
    }
    
    public override void AddEvent(TelemetryRowDownload row, TelemetryEvent payload)
    {
        if (payload is TelemetryEventItemBought itemBoughtEvent)
        {
            _totalQuantityBought += itemBoughtEvent.Quantity;
            _totalTimesBought++;
        }
    }
}
