/*
 * Turns item ids into client items, building each one on first request and reusing the cached
 * instance afterwards. Seed and whistle items look up their config id through the config server.
 * Unknown ids and unsupported item types are logged and yield null.
 */
using System.Collections.Generic;
using BirdGame.Items;
using BirdGameData.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public class MagicGlobal
{
	public ThumbnailGenerator ThumbnailGenerator { get; set; }

	public ClientItem CreateClientItemFromId(ItemId? itemId)
	{
		if (itemId is null)
			return null;

		if (_itemIdToItem.TryGetValue(itemId.Value, out ClientItem item))
			return item;

		// Only successful creations are cached, so a failing id is retried and logged again on
		// every call.
		item = InstantiateItem(itemId.Value);
		if (item is null)
			return null;
		else
			_itemIdToItem[itemId.Value] = item;

		return item;
	}

	private ClientItem InstantiateItem(ItemId itemId)
	{
		switch (itemId.ItemType)
		{
			case ItemTypeEnum.Binoculars:
				return new BinocularsItem();
			case ItemTypeEnum.Camera:
				return new CameraItem();
			case ItemTypeEnum.Seed:
				SeedType seedType = ConfigServer.Instance.GetInstance<SeedType>((uint)itemId.ConfigId);
				if (seedType is null)
				{
					LocalClient.Error($"Invalid Seed Type ID: {itemId.ConfigId}");
					return null;
				}
				// The item is keyed by the config entry's Uid, not by the raw config id.
				return new SeedItem((AnyConfigEnum)seedType.Uid());
			case ItemTypeEnum.Whistle:
				BirdSpecies species = ConfigServer.Instance.GetInstance<BirdSpecies>((uint)itemId.ConfigId);
				if (species is null)
				{
					LocalClient.Error($"Invalid Bird Species ID: {itemId.ConfigId}");
					return null;
				}
				return new WhistleItem((AnyConfigEnum)species.Uid());
			default:
				LocalClient.Print($"Unable to create Client item for {itemId.ItemType}");
				return null;
		}
	}

	private readonly Dictionary<ItemId, ClientItem> _itemIdToItem = [];
}
