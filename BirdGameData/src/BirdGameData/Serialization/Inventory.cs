/*
 * Holds the player's serialized items, hotbar and equipment upgrades, and raises InventoryChanged
 * after most mutations so listeners can refresh. Items live in a list of immutable records found
 * by linear search on ItemId, and each change replaces the record at its index with a `with` copy.
 * Consumables carry a quantity, while other items count as owned once a record exists. Upgrade
 * records hold a level and an enabled flag, and every level or enabled-state change goes through
 * ChangeUpgradeRecord, which first creates a missing record. The item catalogue combines four
 * fixed items with one item per seed type, bird species and biome read from the config server.
 */
using BirdGameData.Core;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization
{
    public class Inventory
    {
        public const int HotBarSize = 4;

        /// <summary>
        /// Fixed at HotBarSize slots, and unused slots hold ItemId.Empty. An item occupies at most
        /// one slot because SetHotbarSlot clears its old position.
        /// </summary>
        [JsonPropertyAttribute("hotbar")] private ItemId[] _hotbar = new ItemId[HotBarSize];
        [JsonProperty("items")] private List<ItemRecord> _itemRecords = new();
        [JsonProperty("upgrades")] private List<UpgradeRecord> _upgradeRecords = new();

        [JsonProperty("has_initialized")] public bool HasBeenInitialized { get; set; }

        /// <summary>
        /// Usable hotbar slots: three, plus one for owning the hotbar upgrade and one per level of
        /// it, up to HotBarSize.
        /// </summary>
        [JsonIgnore]
        public int CurrentHotbarSize
        {
            get
            {
                var extraSlots = HasUpgrade(EquipmentUpgradeEnum.InventoryIncreaseCapacity)
                    ? 1 + GetUpgradeLevel(EquipmentUpgradeEnum.InventoryIncreaseCapacity)
                    : 0;
                // Not owned: 4 - 1 + 0 = 3. Owned at level 0: 3 + 1 = 4, which is already the cap,
                // so Math.Min clips every higher level to 4.
                return Math.Min(HotBarSize, HotBarSize - 1 + extraSlots);
            }
        }

        /// <summary>
        /// Gives a fresh inventory the camera and binoculars and puts them in the first two hotbar
        /// slots. It does not set HasBeenInitialized.
        /// </summary>
        public void OnFirstLoad()
        {
            var cameraId = new ItemId(ItemTypeEnum.Camera, AnyConfigEnum.None);
            GrantItem(cameraId);
            SetHotbarSlot(0, cameraId);

            var binocularsId = new ItemId(ItemTypeEnum.Binoculars, AnyConfigEnum.None);
            GrantItem(binocularsId);
            SetHotbarSlot(1, binocularsId);
        }

        private ItemRecord? GetItemRecord(ItemId id)
        {
            var index = GetItemRecordIndex(id);
            if (index == -1)
            {
                return null;
            }

            return _itemRecords[index];
        }

        private int GetItemRecordIndex(ItemId id)
        {
            // Matches by record-struct equality, so both the item type and the config id must
            // agree. Returns -1 when absent, which callers check before indexing.
            return _itemRecords.FindIndex(a => a.ItemId == id);
        }


        // Items

        public int GetConsumableQuantity(ItemId id)
        {
            // Non-consumables log an error and report 0, and a consumable with no record also
            // reports 0.
            if (!id.ItemType.ReadOrDefault().IsConsumable)
            {
                LocalClient.Error($"Attempted to get consumable count on an item that is not consumable: {id}");
                return 0;
            }

            return GetItemRecord(id)?.Quantity ?? 0;
        }

        /// <summary>
        /// Adds to the stored count and writes it back, creating a record if none exists.
        /// Non-consumables log an error through the quantity lookup and are otherwise ignored.
        /// </summary>
        public void GrantConsumable(ItemId id, int quantity)
        {
            var oldQuantity = GetConsumableQuantity(id);
            var newQuantity = oldQuantity + quantity;
            if (!id.ItemType.ReadOrDefault().IsConsumable)
            {
                return;
            }

            SetQuantity(id, newQuantity);
        }

        /// Items that are not consumables but that you can technically have multiple copies of (but only 1 is needed). 
        public void GrantItem(ItemId id)
        {
            // Consumables go through the quantity path, so each grant adds one. Other items get a
            // single record with quantity 0, and repeat grants change nothing and raise no event.
            if (id.ItemType.ReadOrDefault().IsConsumable)
            {
                GrantConsumable(id, 1);
                return;
            }

            var itemRecord = GetItemRecord(id);
            if (itemRecord != null)
            {
                return;
            }

            _itemRecords.Add(new ItemRecord(id));
            InventoryChanged?.Invoke();
        }

        public void DebugPrint()
        {
            foreach (var record in _itemRecords)
            {
                LocalClient.Print(record);
            }
        }

        public void SpendQuantity(ItemId id, int quantity)
        {
            var currentCount = GetConsumableQuantity(id);
            var resultCount = currentCount - quantity;
            // Clamps at zero, so holding 3 and spending 5 stores 0. The record stays in the list,
            // and HasItem then returns false for it.
            if (resultCount < 0) resultCount = 0;
            SetQuantity(id, resultCount);
        }

        private void SetQuantity(ItemId id, int quantity)
        {
            var indexOfRecord = GetItemRecordIndex(id);
            if (indexOfRecord != -1)
            {
                // Records are immutable, so the updated copy replaces the old one at the same
                // index, which keeps the list order.
                _itemRecords[indexOfRecord] = _itemRecords[indexOfRecord] with { Quantity = quantity };
            }
            else
            {
                _itemRecords.Add(new ItemRecord(id, quantity));
            }

            InventoryChanged?.Invoke();
        }

        public event Action? InventoryChanged;

        public void SetHotbarSlot(int slotIndex, ItemId id)
        {
            if (_hotbar.IsValidIndex(slotIndex))
            {
                // Clears any other slot already holding this item before placing it, so moving an
                // item never duplicates it.
                var existingIndex = _hotbar.ArrayIndexOf(id);
                if (existingIndex != -1)
                {
                    ClearHotbarSlot(existingIndex);
                }

                _hotbar[slotIndex] = id;
            }

            // Fires even when the slot index was out of range and nothing changed.
            InventoryChanged?.Invoke();
        }

        public ItemId? GetItemAtHotbarSlot(int slotIndex)
        {
            if (!_hotbar.IsValidIndex(slotIndex))
            {
                return null;
            }

            var itemId = _hotbar[slotIndex];
            // An empty slot reads as null, the same as an out-of-range index.
            if (itemId.IsEmpty)
            {
                return null;
            }

            return itemId;
        }

        private void ClearHotbarSlot(int slotIndex)
        {
            _hotbar[slotIndex] = ItemId.Empty;
        }

        public bool HasItem(ItemId itemId)
        {
            var record = GetItemRecord(itemId);

            if (record == null)
            {
                return false;
            }

            // Consumables count as held only with a positive quantity, while any record is enough
            // for other items.
            if (itemId.IsConsumable())
            {
                return record.Quantity > 0;
            }

            return true;
        }

        public void DebugClear()
        {
            _itemRecords.Clear();

            for (var i = 0; i < _hotbar.Length; ++i)
            {
                _hotbar[i] = ItemId.Empty;
            }

            _upgradeRecords.Clear();

            InventoryChanged?.Invoke();
        }

        public bool IsOnHotbar(ItemId itemId)
        {
            return _hotbar.Any(hotbarSlot => hotbarSlot == itemId);
        }

        public int HotbarIndexOf(ItemId itemId)
        {
            return _hotbar.ArrayIndexOf(itemId);
        }

        // Upgrades
        private int GetUpgradeRecordIndex(EquipmentUpgradeEnum targetUpgrade)
        {
            for (var i = 0; i < _upgradeRecords.Count; ++i)
            {
                var upgrade = _upgradeRecords[i];
                if (upgrade.UpgradeConfig == targetUpgrade)
                {
                    return i;
                }
            }

            return -1;
        }

        private UpgradeRecord? GetUpgradeRecord(EquipmentUpgradeEnum targetUpgrade)
        {
            foreach (var upgrade in _upgradeRecords)
            {
                if (upgrade.UpgradeConfig == targetUpgrade)
                {
                    return upgrade;
                }
            }

            return null;
        }


        public bool HasUpgrade(EquipmentUpgradeEnum targetUpgrade)
        {
            return GetUpgradeRecord(targetUpgrade) != null;
        }

        public int GetUpgradeLevel(EquipmentUpgradeEnum upgrade)
        {
            // An unowned upgrade reports level 0, the same as an owned one that has not been
            // levelled.
            return GetUpgradeRecord(upgrade)?.LevelIndex ?? 0;
        }

        public bool IsUpgradeMaxedOut(EquipmentUpgradeEnum upgrade)
        {
            var model = upgrade.ReadOrDefault();
            var maxLevel = model.MaxLevel;
            var currentLevel = GetUpgradeLevel(upgrade);

            // Compares against the configured MaxLevel, so an unowned upgrade counts as maxed only
            // when MaxLevel is 0 or less.
            return currentLevel >= maxLevel;
        }

        public bool IsUpgradeUnlocked(EquipmentUpgradeEnum upgrade)
        {
            var dependency = upgrade.ReadOrDefault().Dependency;
            // Needs only ownership of the dependency, not that it is enabled. IsDependencyDisabled
            // is the method that checks the enabled state.
            return dependency.Read() == null || HasUpgrade(dependency);
        }

        public bool IsUpgradeEnabled(EquipmentUpgradeEnum upgrade)
        {
            var record = GetUpgradeRecord(upgrade);
            if (record == null)
            {
                return false; // equipment has not been unlocked.
            }

            return record.IsEnabled;
        }

        public void LevelUpUpgrade(EquipmentUpgradeEnum upgrade)
        {
            // On an unowned upgrade this gives level 1, and ChangeUpgradeRecord creates the record
            // before applying it, so levelling up also grants the upgrade.
            var currentLevel = GetUpgradeLevel(upgrade);
            var newLevel = currentLevel + 1;
            SetUpgradeLevel(upgrade, newLevel);
        }

        public void BuyUpgrade(EquipmentUpgradeEnum upgrade)
        {
            if (!HasUpgrade(upgrade))
            {
                // Already-owned upgrades are left unchanged, though the change event still fires.
                _upgradeRecords.Add(new UpgradeRecord(upgrade,
                    0, true // we've just bought it, so it should be "enabled" equipped by default
                ));
            }

            InventoryChanged?.Invoke();
        }

        public bool UpgradeHasSomethingToBuy(EquipmentUpgradeEnum upgrade)
        {
            // Levelable upgrades offer a purchase until their level reaches MaxLevel, and other
            // upgrades only until they are owned.
            if (upgrade.ReadOrDefault().CanLevelUp)
            {
                return !IsUpgradeMaxedOut(upgrade);
            }

            return !HasUpgrade(upgrade);
        }

        public void SetUpgradeEnabledState(EquipmentUpgradeEnum upgrade, bool shouldBeEnabled)
        {
            ChangeUpgradeRecord(upgrade, record => record with { IsEnabled = shouldBeEnabled });
        }

        private void SetUpgradeLevel(EquipmentUpgradeEnum upgrade, int newLevelIndex)
        {
            ChangeUpgradeRecord(upgrade, record => record with { LevelIndex = newLevelIndex });
        }

        private void ChangeUpgradeRecord(EquipmentUpgradeEnum upgrade, Func<UpgradeRecord, UpgradeRecord> doChange)
        {
            // Creates a level-0 enabled record if one is missing, so the index lookup below always
            // finds one. This means enabling or disabling an unowned upgrade also grants it.
            if (!HasUpgrade(upgrade))
            {
                _upgradeRecords.Add(new UpgradeRecord(upgrade, 0, true));
            }

            var indexOfUpgrade = GetUpgradeRecordIndex(upgrade);
            var sourceRecord = _upgradeRecords[indexOfUpgrade];
            _upgradeRecords[indexOfUpgrade] = doChange(sourceRecord);

            InventoryChanged?.Invoke();
        }

        /// <summary>
        /// Walks the dependency chain upward and returns true as soon as any ancestor is not
        /// enabled, including one that is not owned. An upgrade with no dependency returns false.
        /// </summary>
        public bool IsDependencyDisabled(EquipmentUpgradeEnum uid)
        {
            var equipmentUpgradeData = uid.ReadOrDefault();
            var dependency = equipmentUpgradeData.Dependency.Read();
            if (dependency == null)
            {
                return false; // has no dependency
            }

            if (!IsUpgradeEnabled(dependency.UidAsEnum()))
            {
                return true;
            }

            return IsDependencyDisabled(dependency.UidAsEnum());
        }

        public void RemoveItemIfEquipped(ItemId itemId)
        {
            if (!IsOnHotbar(itemId))
            {
                return;
            }

            // When Empty is written into the slot, SetHotbarSlot first clears the first slot that
            // is already empty, which changes nothing, and then empties this one.
            var slotIndex = HotbarIndexOf(itemId);
            SetHotbarSlot(slotIndex, ItemId.Empty);
        }

        public bool HasFullyObtainedUpgrade(EquipmentUpgradeEnum upgrade)
        {
            if (!HasUpgrade(upgrade))
            {
                return false;
            }

            var state = upgrade.ReadOrDefault();
            // Non-levelable upgrades are complete once owned, while levelable ones need their
            // maximum level.
            if (state.CanLevelUp)
            {
                return IsUpgradeMaxedOut(upgrade);
            }

            return true;
        }

        public IEnumerable<ItemId> AllUnlockedItems()
        {
            // Filters the full catalogue through HasItem, so consumables with zero quantity and
            // items outside the catalogue are left out.
            foreach (var item in AllPossibleItemsUnsorted())
            {
                if (HasItem(item))
                {
                    yield return item;
                }
            }
        }

        public static IEnumerable<ItemId> AllPossibleItemsUnsorted()
        {
            yield return new ItemId(ItemTypeEnum.Camera, AnyConfigEnum.None);
            yield return new ItemId(ItemTypeEnum.Binoculars, AnyConfigEnum.None);
            yield return new ItemId(ItemTypeEnum.SelfieStick, AnyConfigEnum.None);
            yield return new ItemId(ItemTypeEnum.ShinyBell, AnyConfigEnum.None);

            // The catalogue is built lazily, so the config server is queried each time the
            // sequence is enumerated. Each config's uid is cast to serve as the item's config id.
            foreach (var seed in ConfigServer.Instance.GetAllInstancesOfType<SeedType>())
            {
                yield return new ItemId(ItemTypeEnum.Seeds, (AnyConfigEnum)seed.Uid());
            }

            foreach (var bird in ConfigServer.Instance.GetAllInstancesOfType<BirdSpecies>())
            {
                yield return new ItemId(ItemTypeEnum.Whistle, (AnyConfigEnum)bird.Uid());
            }

            foreach (var biome in ConfigServer.Instance.GetAllInstancesOfType<Biome>())
            {
                yield return new ItemId(ItemTypeEnum.WarpTotem, (AnyConfigEnum)biome.Uid());
            }
        }

        /// <summary>
        /// Ordered by item type (camera, binoculars, selfie stick, seeds, whistles, warp totems, bell),
        /// then by config name.
        /// </summary>
        public static IEnumerable<ItemId> AllPossibleItemsSorted() => Sorted(AllPossibleItemsUnsorted());

        public IEnumerable<ItemId> AllUnlockedItemsSorted() => Sorted(AllUnlockedItems());

        private static readonly ItemTypeEnum[] ItemTypeOrder =
        [
            ItemTypeEnum.Camera, ItemTypeEnum.Binoculars, ItemTypeEnum.SelfieStick, ItemTypeEnum.Seeds,
            ItemTypeEnum.Whistle, ItemTypeEnum.WarpTotem, ItemTypeEnum.ShinyBell
        ];

        private static IEnumerable<ItemId> Sorted(IEnumerable<ItemId> items)
        {
            return items
                .OrderBy(a => Array.IndexOf(ItemTypeOrder, a.ItemType) is var index and >= 0 ? index : int.MaxValue)
                .ThenBy(a => a.ConfigId.ToString(), StringComparer.Ordinal);
        }
    }

    public record struct ItemId(
        [property: JsonProperty("sku_type")] ItemTypeEnum ItemType,
        [property: JsonProperty("config_id")] AnyConfigEnum ConfigId = AnyConfigEnum.None)
    {
        /// <summary>
        /// The config that tells items of one type apart, e.g. the seed type of a seed bag.
        /// </summary>
        [JsonIgnore] public AnyConfigEnum CombinatoricConfigId => ConfigId;

        /// <summary>
        /// The key of this item's cached thumbnail, e.g. "Seeds_1164630461".
        /// </summary>
        public string ThumbnailId() => $"{ItemType}_{(uint)ConfigId}";

        public override string ToString()
        {
            return $"{ItemType} {ConfigId}";
        }

        /// <summary>
        /// This is the default struct, so IsEmpty holds only when every field has its default
        /// value.
        /// </summary>
        public static ItemId Empty { get; } = default;

        [JsonIgnore] public bool IsEmpty => this == Empty;

        public bool IsConsumable()
        {
            return ItemType.ReadOrDefault().IsConsumable;
        }

        public bool CanBeUpgraded()
        {
            // An item can be upgraded when its type's config names an upgrade category that
            // resolves to a config.
            return ItemType.ReadOrDefault().UpgradeCategory.Read() != null;
        }

        public EquipmentUpgradeCategoryEnum UpgradeCategory()
        {
            return ItemType.ReadOrDefault().UpgradeCategory;
        }
    }

    /// <summary>
    /// Quantity has meaning only for consumables, and other items are stored with 0.
    /// </summary>
    public record ItemRecord(
        [property: JsonPropertyAttribute("id")]
        ItemId ItemId,
        [property: JsonPropertyAttribute("quantity")]
        int Quantity = 0);
}
