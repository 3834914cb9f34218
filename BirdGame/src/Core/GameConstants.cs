/*
 * Shared static helpers for the game: fixed lobby, Steam and seed values, one shared bird-data
 * object, file-system roots, JSON parsing that logs and falls back, hold/toggle input handling,
 * compact number formatting, random point samplers over box and cylinder colliders, fuzzy item
 * lookup, item pricing and config loading. Most methods stand alone. PopulateConfigServer reads
 * its list of paths through ReadTextResourceFileLines and fills the global ConfigServer.
 * AllCosmeticPacks and GetPriceAndName read their instances from that same ConfigServer.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using BirdGame.UI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using WelteVikGodot.Extensions;
using FileAccess = Godot.FileAccess;

namespace BirdGame.Core
{
    public static class GameConstants
    {
        public const int MaxPlayersInLobby = 10;
        public const int SteamVirtualPort = 0;
        public const float SeedLifetime = 60;

        /// <summary>
        /// Created once when the class initializes, so every caller shares the same object.
        /// </summary>
        public static readonly AllBirdData AllBirdData = new AllBirdData();

        public static RealFileSystem EditorProjectRoot
        {
            get
            {
                LocalClient.Error("EditorProjectRoot was requested outside of editor context, this won't work.");
                return new RealFileSystem(ProjectSettings.GlobalizePath("res://"));
            }
        }

        public static RealFileSystem DataProjectRoot
        {
            get
            {
                LocalClient.Error("DataProjectRoot was requested outside of editor context, this won't work.");
                return new RealFileSystem(System.IO.Path.Join(ProjectSettings.GlobalizePath("res://"), "..", "Data", "BirdGameData"));
            }
        }
        
        public static uint SteamAppId => 3618030;
        public static int SeedPrice => 150;

        /// <summary>
        /// Copies every CosmeticPack instance into a list and sorts it ascending by SortOrder.
        /// List.Sort is not stable, so packs with equal SortOrder may come back in any relative
        /// order.
        /// </summary>
        public static IEnumerable<CosmeticPack> AllCosmeticPacks()
        {
            var list = ConfigServer.Instance.GetAllInstancesOfType<CosmeticPack>().ToList();
            list.Sort((a, b) => a.SortOrder.CompareTo(b.SortOrder));
            return list;
        }
        
        /// <summary>
        /// Any exception from Json.NET is logged together with the full input text, and default(T)
        /// is returned: null for reference types, a zero value for value types.
        /// </summary>
        public static T? JsonDeserializeSafe<T>(string json)
        {
            try
            {
                var instance = JsonConvert.DeserializeObject<T>(json);
                return instance;
            }
            catch (Exception e)
            {
                LocalClient.Error($"Failed to parse json {json} as {typeof(T).Name} {e}, returning default!");
            }
            return default;
        }
        
        /// <summary>
        /// Hold makes the flag mirror the current pressed state on every call. Toggle flips it only
        /// on the frame the action is first pressed and otherwise leaves it alone. Call it every
        /// frame with the same ref variable so the toggle state persists between frames.
        /// </summary>
        public static void CalculateToggleOrHoldInput(this HoldOrToggle mode, SecretInput input, StringName actionName, ref bool userWantsToDoAction)
        {
            if (mode == HoldOrToggle.Hold)
            {
                userWantsToDoAction = input.IsActionPressed(actionName);
            }
            if (mode == HoldOrToggle.Toggle && input.IsActionJustPressed(actionName))
            {
                userWantsToDoAction = !userWantsToDoAction;
            }
        }
        
        /// <summary>
        /// Examples: 123_456_789 gives "123.5M"; 1_500_000 gives "1500K", because "0.#" adds no
        /// grouping; 99_999 gives "99,999". Separators follow the current culture.
        /// </summary>
        public static string FormatNumber(long number)
        {
            if (number >= 100_000_000)
            {
                return (number / 1_000_000.0).ToString("0.#") + "M";
            }
            
            if (number >= 100_000)
            {
                return (number / 1_000.0).ToString("0.#") + "K";
            }
            
            return number.ToString("#,0");
        }
        
        /// <summary>
        /// Returns a closure, not a point. Each call picks a random local point on the top face and
        /// converts it to global space at that moment, so it follows the node as it moves. It
        /// yields Vector3.Zero once the node is no longer valid. A null node returns null without
        /// logging; unsupported shapes log and return null.
        /// </summary>
        public static Func<NoiseBasedRng, Vector3>? GetSampleFunctionForTopOfCollider(CollisionShape3D? node)
        {
            if (node == null)
            {
                return null;
            }
            var shape = node.GetShape();
            
            if (shape is BoxShape3D box)
            {
                return random => node.IsValid() ? node.ToGlobal(box.GetRandomLocalPointAlongTop(random)) : Vector3.Zero;
            }

            if (shape is CylinderShape3D cylinder)
            {
                return random => node.IsValid() ? node.ToGlobal(cylinder.GetRandomLocalPointAlongTop(random)) : Vector3.Zero;
            }
            LocalClient.Error("Tried to get sample function for top of unsupported collider: " + node.GetType().Name);
            
            return null;
        }
        
        /// <summary>
        /// Works like the top-face sampler, but picks points inside the shape's volume.
        /// </summary>
        public static Func<NoiseBasedRng, Vector3>? GetSampleFunctionWithinCollider(CollisionShape3D? node)
        {
            if (node == null)
            {
                return null;
            }
            var shape = node.GetShape();
            
            if (shape is BoxShape3D box)
            {
                return random => node.IsValid() ? node.ToGlobal(box.GetRandomLocalPointWithinVolume(random)) : Vector3.Zero;
            }

            if (shape is CylinderShape3D cylinder)
            {
                return random => node.IsValid() ? node.ToGlobal(cylinder.GetRandomLocalPointWithinVolume(random)) : Vector3.Zero;
            }

            LocalClient.Error("Tried to get sample function for top of unsupported collider: " + node.GetType().Name);
            
            return null;
        }
        
        /// <summary>
        /// Only cylinders are handled here, so box shapes also take the error path.
        /// </summary>
        public static Func<NoiseBasedRng, Vector3>? GetSampleFunctionForSideOfCollider(CollisionShape3D? node)
        {
            if (node == null)
            {
                return null;
            }
            var shape = node.GetShape();

            if (shape is CylinderShape3D cylinder)
            {
                return random => node.IsValid() ? node.ToGlobal(cylinder.GetRandomLocalPointAlongSide(random)) : Vector3.Zero;
            }
            LocalClient.Error("Tried to get sample function for top of unsupported collider: " + node.GetType().Name);

            return null;
        }

        /// <summary>
        /// The id comes from the node's full scene-tree path, so renaming or reparenting the node
        /// or any of its ancestors changes it.
        /// </summary>
        public static uint GenerateHangoutIdFromNodePath(Node3D node)
        {
            return node.GetPath().ToString().Hash();
        }

        /// <summary>
        /// Ranks every possible item by fuzzy match against its string form. An empty ranking makes
        /// FirstOrDefault yield the default ItemId, and an IsEmpty result is returned as null.
        /// </summary>
        public static ItemId? FindMatchingItemId(string query)
        {
            var matches = FuzzyUtilities.Rank(query, Inventory.AllPossibleItemsUnsorted(), item => item.ToString(), 50);
            var first = matches.FirstOrDefault();
            if (first.IsEmpty)
            {
                return null;
            }
            return first;
        }
        
        /// <summary>
        /// Builds a new cache wrapper on each call and instantiates a fresh node of type T every
        /// time.
        /// </summary>
        public static T InstantiateScene<T>(string path) where T : Node
        {
            var resource = new CachedPackedScene<T>(path).GetOrLoad();
            return resource.Instantiate<T>();
        }
        
        /// <summary>
        /// The ! only silences the nullable warning; a null from GetOrLoadOrNull still reaches the
        /// caller.
        /// </summary>
        public static T LoadResource<T>(string path) where T : Resource
        {
            var resource = new CachedResource<T>(path);
            return resource.GetOrLoadOrNull()!;
        }
        
        /// <summary>
        /// Price is PriceFactor times a multiplier. The multiplier is the rarity's ScoreValue for
        /// rarity items, and the ScoreValue of the species' rarity for bird-species items;
        /// otherwise it is 1. Example: PriceFactor 10 with a species whose rarity scores 3 gives
        /// 30. The name is the item type's template translated with the linked config's localized
        /// name, or with no arguments for other config types.
        /// </summary>
        public static PriceAndName GetPriceAndName(ItemId itemId, LocaleEnum locale)
        {
            var itemType = itemId.ItemType.ReadOrDefault();

            var multiplier = 1;
            var arguments = Array.Empty<object>();

            if (itemType.CombinatoricConfigType == ConfigTypeEnum.Biome)
            {
                var biome = ConfigServer.Instance.GetInstanceOrDefault<Biome>(itemId.CombinatoricConfigId);
                arguments = [biome.BiomeNameLocalized];
            }
            if (itemType.CombinatoricConfigType == ConfigTypeEnum.BirdSpecies)
            {
                var species = ConfigServer.Instance.GetInstanceOrDefault<BirdSpecies>(itemId.CombinatoricConfigId);
                arguments = [species.BirdNameLocalized];
                multiplier = species.Rarity.ReadOrDefault().ScoreValue;
            }
            if (itemType.CombinatoricConfigType == ConfigTypeEnum.Rarity)
            {
                var rarity = ConfigServer.Instance.GetInstanceOrDefault<Rarity>(itemId.CombinatoricConfigId);
                arguments = [rarity.RarityNameLocalized];
                multiplier = rarity.ScoreValue;
            }
            if (itemType.CombinatoricConfigType == ConfigTypeEnum.SeedType)
            {
                var seedType = ConfigServer.Instance.GetInstanceOrDefault<SeedType>(itemId.CombinatoricConfigId);
                arguments = [seedType.SeedNameLocalized];
            }
            
            var price = itemType.PriceFactor * multiplier;
            var ret = itemType.NameTemplate.Translated(locale, arguments);
            
            return new PriceAndName(price, ret);
        }
        
        public static void PopulateConfigServer(bool shouldLog)
        {
            ConfigServer.Clear();
            var filenames = ReadTextResourceFileLines("res://AllConfigs.txt");
            foreach (var filename in filenames)
            {
                if (!string.IsNullOrWhiteSpace(filename))
                {
                    var file = FileAccess.Open("res://" + filename, FileAccess.ModeFlags.Read);
                    if (file == null)
                    {
                        LocalClient.Error($"Could not read config {filename}");
                        continue;
                    }
                    var text = file.GetAsText();
                    // Assume all sub-classes of Config return true from `IsStatic()`
                    var config = ConfigServer.Instance.LoadFromJsonUntyped(filename, text, true);
                    // When loading returns null, the lookup uses id 0 instead of throwing, and the
                    // null check below catches a failed lookup.
                    var instance = ConfigServer.Instance.GetInstanceUntyped(config?.InstanceInfo.InstanceId ?? 0);
                    if (instance == null)
                    {
                        LocalClient.Error($"Failed to load config at {filename}");
                        continue;
                    }
                    if (shouldLog)
                    {
                        LocalClient.Log(instance.JsonUntyped);
                    }
                }
            }
        }
        
        /// <summary>
        /// A missing file is logged and gives an empty array, so loops over the result simply run
        /// zero times.
        /// </summary>
        public static string[] ReadTextResourceFileLines(string path)
        {
            var file = FileAccess.Open(path, FileAccess.ModeFlags.Read);
            if (file == null)
            {
                LocalClient.Error("Could not read file: " + path);
                return Array.Empty<string>();
            }
            var text = file.GetAsText();
            return text.SplitLines();
        }

        /// <summary>
        /// Brightness uses luma weights 0.299, 0.587 and 0.114. Dark colors are scaled up toward
        /// 0.5 and each channel is clamped at 255. Example: 40, 60, 20 gives brightness about 0.194
        /// and a factor of about 2.578, which becomes 103, 154, 51 after the byte cast truncates.
        /// After clamping, the result can still be below 0.5.
        /// </summary>
        public static Color RandomBrightColor(NoiseBasedRng random)
        {
            byte r = random.NextByte();
            byte g = random.NextByte();
            byte b = random.NextByte();

            double brightness = (0.299 * r + 0.587 * g + 0.114 * b) / 255.0;

            if (brightness < 0.5)
            {
                double factor = 0.5 / brightness;
                r = (byte)Math.Min(255, r * factor);
                g = (byte)Math.Min(255, g * factor);
                b = (byte)Math.Min(255, b * factor);
            }
            return new Color(r / 255f, g / 255f, b / 255f, 1f);
        }

        public static void ShellShowFile(string globalizedPath)
        {
            OS.ShellShowInFileManager(globalizedPath, true); // highlights the file
        }

        /// <summary>
        /// Hands the path to the OS, which opens it with its default handler.
        /// </summary>
        public static void ShellOpen(string globalizedPath)
        {
            OS.ShellOpen(globalizedPath);
        }
    }
}
