/*
 * Builds an index of where items come from by loading every building prefab listed in the game's
 * resource index and combining their drop tables with the live item, loot-pool and liquid
 * registries. Tick is the only driver and runs at most once per frame: it waits for the
 * registries, reads the resource index on a background task, then issues one Resources.LoadAsync
 * at a time and captures each finished prefab's BuildingEntity drops into static lists. Registry
 * contents are fingerprinted about once a second, and Cache.Ensure rebuilds the index from a fresh
 * snapshot when the source revision or registry stamp it is given changes. Revision increments on
 * each rebuild and each State change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

internal static class UeiNativeAcquisition
{
    /// <summary>
    /// Accumulates drop sources from all prefabs loaded so far and is never cleared, so each
    /// snapshot covers everything captured up to that point.
    /// </summary>
    private static readonly List<UeiAcquisitionBuilding> Buildings = new List<UeiAcquisitionBuilding>();
    /// <summary>
    /// Keyed by the same "path:componentIndex" key as the matching entry in Buildings.
    /// </summary>
    private static readonly Dictionary<string, Sprite> BuildingIcons = new Dictionary<string, Sprite>(StringComparer.Ordinal);
    /// <summary>
    /// Reused scratch list for GetComponentsInChildren; it is cleared before and after each capture
    /// so no prefab components stay referenced between frames.
    /// </summary>
    private static readonly List<BuildingEntity> Components = new List<BuildingEntity>();
    private static readonly UeiAcquisitionIndexCache Cache = new UeiAcquisitionIndexCache();
    /// <summary>
    /// Held in a field so every Ensure call passes the same delegate instance instead of converting
    /// the method group each time.
    /// </summary>
    private static readonly Func<UeiAcquisitionSnapshot> ReadSnapshot = CaptureSnapshot;
    private static Task<UeiResourceIndex.Result> _resourceTask;
    private static string[] _paths;
    private static ResourceRequest _request;
    private static string _requestPath = string.Empty;
    private static bool _started;
    private static bool _finished;
    private static bool _hadLoadFailure;
    private static bool _loggedLoadFailure;
    private static bool _loggedRegistryFailure;
    private static bool _sourcesDirty;
    private static bool _hasRegistry;
    private static bool _registryHealthy;
    /// <summary>
    /// Starts at -1 so the frame guard in Tick never blocks the first call, even on frame 0.
    /// </summary>
    private static int _lastTickFrame = -1;
    private static int _nextPath;
    private static int _sourceRevision;
    /// <summary>
    /// Starts far in the past so the first timed check passes at once, for example now = 0 gives 0
    /// - (-999) = 999, which is at least 1.
    /// </summary>
    private static float _lastRegistryCheck = -999f;
    private static float _lastPublish = -999f;
    /// <summary>
    /// _registryStamp fingerprints everything the snapshot reads; _entryStamp covers registry
    /// identity, keys, categories, names and descriptions, and drives RegistryRevision.
    /// </summary>
    private static ulong _registryStamp;
    private static ulong _entryStamp;

    /// <summary>
    /// Incremented when Cache.Ensure reports a rebuild or when State actually changes.
    /// </summary>
    public static int Revision { get; private set; }
    /// <summary>
    /// Incremented on the first successful registry read and whenever the entry stamp differs from
    /// the last one.
    /// </summary>
    public static int RegistryRevision { get; private set; }
    public static UeiAcquisitionLoadState State { get; private set; } = UeiAcquisitionLoadState.Loading;
    public static UeiAcquisitionIndex Index => Cache.Current;

    public static Sprite GetBuildingIcon(string key)
    {
        return BuildingIcons.TryGetValue(key, out Sprite sprite) ? sprite : null;
    }

    public static void Tick()
    {
        // Makes extra calls within the same frame no-ops, so callers may call Tick from several
        // places.
        if (_lastTickFrame == Time.frameCount)
        {
            return;
        }
        _lastTickFrame = Time.frameCount;

        // RefreshRegistry and CaptureSnapshot dereference these registries, so nothing runs until
        // items exist and the liquid registry is set.
        if (Item.GlobalItems == null || Item.GlobalItems.Count == 0 || Liquids.Registry == null)
        {
            return;
        }
        float now = Time.unscaledTime;
        RefreshRegistry(now);

        if (!_started)
        {
            // Application.dataPath is read on the calling thread; only the resulting string is
            // passed into the background task.
            _started = true;
            string dataDirectory = Application.dataPath;
            _resourceTask = Task.Run(() => UeiResourceIndex.Read(dataDirectory));
            UeiPlugin.LogInfo("UEI acquisition: reading the installed game's resource index.");
        }

        if (_resourceTask != null)
        {
            // While the index is still being read, Tick returns without publishing; only
            // RefreshRegistry's Ensure can rebuild the index in this phase.
            if (!_resourceTask.IsCompleted)
            {
                return;
            }
            try
            {
                // GetResult rethrows the task's own exception rather than an AggregateException,
                // so the catch below sees the real message.
                UeiResourceIndex.Result result = _resourceTask.GetAwaiter().GetResult();
                _paths = result.Paths;
                _hadLoadFailure = result.UnavailableFiles.Length > 0;
                if (_hadLoadFailure)
                {
                    UeiPlugin.LogWarning("UEI acquisition resource files unavailable: " + string.Join(", ", result.UnavailableFiles));
                }
                UeiPlugin.LogInfo("UEI acquisition: queued " + _paths.Length + " canonical GameObject resources.");
            }
            catch (Exception ex)
            {
                // _paths stays null here, so every later Tick takes the finished branch, and
                // UpdateFinishedState keeps the state at Unavailable.
                _finished = true;
                SetState(UeiAcquisitionLoadState.Unavailable);
                UeiPlugin.LogWarning("UEI acquisition resource index unavailable: " + ex.Message);
            }
            finally
            {
                // Clearing the task makes the result be consumed exactly once.
                _resourceTask = null;
            }
        }

        // After loading ends, each tick still publishes and re-evaluates State, so later registry
        // or loot-pool changes still reach the index.
        if (_finished)
        {
            Publish(now);
            UpdateFinishedState();
            return;
        }
        if (_paths == null)
        {
            return;
        }

        if (_request != null)
        {
            // Only one load is outstanding at a time; while it is pending the current index is
            // published (subject to throttling) and the tick ends.
            if (!_request.isDone)
            {
                Publish(now);
                return;
            }
            try
            {
                // A null asset or a non-GameObject asset counts as a load failure and makes the
                // final state Partial.
                if (_request.asset is GameObject prefab)
                {
                    CapturePrefab(_requestPath, prefab);
                }
                else
                {
                    RecordLoadFailure(_requestPath, "The resource did not return a GameObject.");
                }
            }
            catch (Exception ex)
            {
                RecordLoadFailure(_requestPath, ex.Message);
            }
            finally
            {
                Components.Clear();
                _request = null;
            }
        }

        // The next request is issued in the same tick that consumed the previous one, so each
        // prefab costs at least one frame.
        if (_nextPath < _paths.Length)
        {
            _requestPath = _paths[_nextPath++];
            try
            {
                _request = Resources.LoadAsync<GameObject>(_requestPath);
                // A failed request leaves _request null, so the following tick moves straight on
                // to the next path.
                if (_request == null)
                {
                    RecordLoadFailure(_requestPath, "No resource request was returned.");
                }
            }
            catch (Exception ex)
            {
                RecordLoadFailure(_requestPath, ex.Message);
            }
        }
        // Done once every path has been issued and nothing is pending; with an empty path list
        // this happens on the first tick after the index is read. The forced publish skips the
        // 0.75 s throttle so the last captures are not delayed.
        if (_nextPath == _paths.Length && _request == null)
        {
            _finished = true;
            Publish(now, true);
            UpdateFinishedState();
            UeiPlugin.LogInfo("UEI acquisition: cached " + Buildings.Count + " building/child source variants; state=" + State + ".");
            return;
        }

        Publish(now);
    }

    private static void CapturePrefab(string resourcePath, GameObject prefab)
    {
        // Inactive children are included, and the prefab root's own BuildingEntity is part of the
        // list when it has one.
        Components.Clear();
        prefab.GetComponentsInChildren(true, Components);
        BuildingEntity root = prefab.GetComponent<BuildingEntity>();
        UeiEntities.Capture(resourcePath, prefab, root);
        for (int i = 0; i < Components.Count; i++)
        {
            BuildingEntity entity = Components[i];
            if (entity == null || entity.indestructible)
            {
                continue;
            }
            UeiAcquisitionDrop[] destroyDrops = CopyDrops(entity.itemsDropOnDestroy);
            UeiAcquisitionDrop[] fixedDrops = CopyDrops(entity.alwaysDrop);
            string[] categories = entity.itemCategoriesToAdd ?? Array.Empty<string>();
            // An entity is kept only if it has destroy drops, fixed drops, or a guaranteed amount
            // above zero together with at least one category; amount 3 with no categories is
            // skipped.
            if (destroyDrops.Length == 0 && fixedDrops.Length == 0 &&
                (entity.guaranteedDropAmount <= 0 || categories.Length == 0))
            {
                continue;
            }

            // Entities below the prefab root are recorded with the root's id and name, falling
            // back to the resource path and prefab name when the root or its values are missing.
            bool child = entity.transform != prefab.transform;
            // The index is the position in the full component list, counting skipped entities, so
            // a prefab's keys depend only on its component order.
            string key = resourcePath + ":" + i.ToString(CultureInfo.InvariantCulture);
            Buildings.Add(new UeiAcquisitionBuilding(
                key,
                entity.id ?? string.Empty,
                FallbackName(entity.fullName, entity.gameObject.name),
                entity.guaranteedDropAmount,
                categories,
                destroyDrops,
                fixedDrops,
                entity.dropChanceMultiplier,
                false,
                entity.animal,
                child ? FallbackName(root != null ? root.id : null, resourcePath) : string.Empty,
                child ? FallbackName(root != null ? root.fullName : null, prefab.name) : string.Empty));
            SpriteRenderer renderer = entity.gameObject.GetComponent<SpriteRenderer>();
            if (renderer != null && renderer.sprite != null)
            {
                // The icon comes only from a SpriteRenderer on the entity's own GameObject; a
                // later capture with the same key replaces it.
                BuildingIcons[key] = renderer.sprite;
            }
            // Marks new sources so the next Publish rebuilds the index.
            _sourcesDirty = true;
        }
    }

    /// <summary>
    /// Null entries and entries with a blank id are dropped; null or empty input returns the shared
    /// empty array.
    /// </summary>
    private static UeiAcquisitionDrop[] CopyDrops(ItemDrop[] drops)
    {
        if (drops == null || drops.Length == 0)
        {
            return Array.Empty<UeiAcquisitionDrop>();
        }
        var result = new List<UeiAcquisitionDrop>(drops.Length);
        foreach (ItemDrop drop in drops)
        {
            if (drop != null && !string.IsNullOrWhiteSpace(drop.id))
            {
                result.Add(new UeiAcquisitionDrop(drop.id, drop.chance, drop.conditionMin, drop.conditionMax));
            }
        }
        return result.ToArray();
    }

    private static string FallbackName(string name, string fallback)
    {
        return string.IsNullOrWhiteSpace(name) ? fallback : name;
    }

    private static void Publish(float now, bool force = false)
    {
        // Entity publishing runs on every call, before and regardless of the throttle and dirty
        // checks below.
        UeiEntities.Publish(now, force);

        // Rebuilds only when there are new sources, the registry has been read successfully at
        // least once, and 0.75 s have passed unless forced.
        if (!_sourcesDirty || !_hasRegistry || (!force && now - _lastPublish < 0.75f))
        {
            return;
        }
        _lastPublish = now;
        try
        {
            // The new source revision is committed only if Ensure does not throw; on failure
            // _sourcesDirty stays set and the next allowed publish retries.
            int candidateSource = _sourceRevision + 1;
            if (Cache.Ensure(candidateSource, _registryStamp, ReadSnapshot))
            {
                Revision++;
            }
            _sourceRevision = candidateSource;
            _sourcesDirty = false;
        }
        catch (Exception ex)
        {
            LogRegistryFailure(ex);
        }
    }

    private static void RefreshRegistry(float now)
    {
        // Fingerprinting walks every item, pool and liquid, so it runs at most once per second of
        // unscaled time.
        if (now - _lastRegistryCheck < 1f)
        {
            return;
        }
        _lastRegistryCheck = now;
        try
        {
            ulong stamp = RegistryStamp(out ulong entryStamp);
            if (Cache.Ensure(_sourceRevision, stamp, ReadSnapshot))
            {
                Revision++;
            }
            // The stored stamps are updated only after Ensure succeeds; a throw leaves the
            // previous stamps in place and marks the registry unhealthy.
            if (!_hasRegistry || _entryStamp != entryStamp)
            {
                RegistryRevision++;
            }
            _entryStamp = entryStamp;
            _registryStamp = stamp;
            _hasRegistry = true;
            _registryHealthy = true;
            // Resetting the flag lets the next registry failure be logged again after a recovery.
            _loggedRegistryFailure = false;
        }
        catch (Exception ex)
        {
            LogRegistryFailure(ex);
        }
    }

    private static UeiAcquisitionSnapshot CaptureSnapshot()
    {
        // The copies use the source dictionaries' comparers, so key lookups in the snapshot match
        // the live registries.
        var items = new Dictionary<string, UeiAcquisitionItem>(Item.GlobalItems.Comparer);
        foreach (KeyValuePair<string, ItemInfo> pair in Item.GlobalItems)
        {
            ItemInfo info = Item.GetItem(pair.Key);
            var contents = new List<UeiAcquisitionLiquidContent>();
            if (info is LiquidItemInfo liquidInfo && liquidInfo.defaultContents != null)
            {
                foreach (LiquidStack stack in liquidInfo.defaultContents)
                {
                    if (stack != null)
                    {
                        contents.Add(new UeiAcquisitionLiquidContent(stack.liquidId ?? string.Empty, stack.amount));
                    }
                }
            }
            items.Add(pair.Key, new UeiAcquisitionItem(
                pair.Key,
                FallbackName(info.fullName, pair.Key),
                info.value,
                info.untradeable,
                contents.ToArray()));
        }

        // A missing loot-pool registry becomes an empty ordinal dictionary, and a null pool list
        // becomes an empty array.
        Dictionary<string, string[]> lootPools = ItemLootPool.pool == null
            ? new Dictionary<string, string[]>(StringComparer.Ordinal)
            : new Dictionary<string, string[]>(ItemLootPool.pool.Comparer);
        if (ItemLootPool.pool != null)
        {
            foreach (KeyValuePair<string, List<string>> pool in ItemLootPool.pool)
            {
                lootPools.Add(pool.Key, pool.Value == null ? Array.Empty<string>() : pool.Value.ToArray());
            }
        }

        return new UeiAcquisitionSnapshot(
            items,
            lootPools,
            new List<string>(Liquids.Registry.Keys),
            Buildings.ToArray());
    }

    private static ulong RegistryStamp(out ulong entryStamp)
    {
        // FNV-1a 64-bit offset basis and prime (in Mix), applied per int value instead of per
        // byte.
        ulong hash = 14695981039346656037UL;
        entryStamp = hash;
        // RuntimeHelpers.GetHashCode is the identity hash, so swapping in a new dictionary or
        // ItemInfo object changes the stamp even when contents are equal.
        Mix(ref hash, RuntimeHelpers.GetHashCode(Item.GlobalItems));
        Mix(ref hash, Item.GlobalItems.Count);
        Mix(ref entryStamp, RuntimeHelpers.GetHashCode(Item.GlobalItems));
        Mix(ref entryStamp, Item.GlobalItems.Count);
        foreach (KeyValuePair<string, ItemInfo> pair in Item.GlobalItems)
        {
            ItemInfo info = Item.GetItem(pair.Key);
            Mix(ref hash, pair.Key);
            Mix(ref hash, RuntimeHelpers.GetHashCode(info));
            Mix(ref hash, info.fullName);
            Mix(ref hash, info.value.GetHashCode());
            Mix(ref hash, info.untradeable ? 1 : 0);
            Mix(ref entryStamp, pair.Key);
            Mix(ref entryStamp, RuntimeHelpers.GetHashCode(info));
            Mix(ref entryStamp, info.category);
            Mix(ref entryStamp, info.fullName);
            Mix(ref entryStamp, info.description);
            if (info is LiquidItemInfo liquidInfo)
            {
                Mix(ref hash, liquidInfo.capacity.GetHashCode());
                // -1 marks null contents, keeping null apart from an empty list (count 0).
                Mix(ref hash, liquidInfo.defaultContents?.Count ?? -1);
                if (liquidInfo.defaultContents != null)
                {
                    foreach (LiquidStack stack in liquidInfo.defaultContents)
                    {
                        Mix(ref hash, stack?.liquidId);
                        Mix(ref hash, stack?.amount.GetHashCode() ?? 0);
                    }
                }
            }
            else
            {
                // Marks non-liquid items so their sequence differs from a liquid with matching
                // fields.
                Mix(ref hash, -1);
            }
        }
        Mix(ref hash, ItemLootPool.pool == null ? 0 : RuntimeHelpers.GetHashCode(ItemLootPool.pool));
        if (ItemLootPool.pool != null)
        {
            Mix(ref hash, ItemLootPool.pool.Count);
            foreach (KeyValuePair<string, List<string>> pool in ItemLootPool.pool)
            {
                Mix(ref hash, pool.Key);
                Mix(ref hash, pool.Value?.Count ?? -1);
                if (pool.Value != null)
                {
                    foreach (string item in pool.Value)
                    {
                        Mix(ref hash, item);
                    }
                }
            }
        }
        Mix(ref hash, RuntimeHelpers.GetHashCode(Liquids.Registry));
        Mix(ref hash, Liquids.Registry.Count);
        Mix(ref entryStamp, RuntimeHelpers.GetHashCode(Liquids.Registry));
        Mix(ref entryStamp, Liquids.Registry.Count);
        foreach (KeyValuePair<string, LiquidType> pair in Liquids.Registry)
        {
            Mix(ref hash, pair.Key);
            Mix(ref entryStamp, pair.Key);
            Mix(ref entryStamp, RuntimeHelpers.GetHashCode(pair.Value));
        }
        return hash;
    }

    private static void UpdateFinishedState()
    {
        // Checks run in priority order: no resource index, then an unhealthy registry, then
        // unpublished sources or an empty loot pool, and only then Complete or Partial.
        if (_paths == null)
        {
            SetState(UeiAcquisitionLoadState.Unavailable);
            return;
        }
        if (!_registryHealthy)
        {
            SetState(UeiAcquisitionLoadState.Partial);
            return;
        }
        // A missing or empty loot pool keeps the state at Loading even after all prefabs are
        // captured.
        if (_sourcesDirty || !_hasRegistry || ItemLootPool.pool == null || ItemLootPool.pool.Count == 0)
        {
            SetState(UeiAcquisitionLoadState.Loading);
            return;
        }
        SetState(_hadLoadFailure ? UeiAcquisitionLoadState.Partial : UeiAcquisitionLoadState.Complete);
    }

    private static void LogRegistryFailure(Exception ex)
    {
        _registryHealthy = false;
        // The state drops to Partial on every failure, but only the first failure since the last
        // successful refresh is logged.
        SetState(UeiAcquisitionLoadState.Partial);
        if (_loggedRegistryFailure)
        {
            return;
        }
        _loggedRegistryFailure = true;
        UeiPlugin.LogWarning("UEI acquisition is waiting for stable item/loot registries: " + ex.Message);
    }

    private static void Mix(ref ulong hash, int value)
    {
        // Casting to uint keeps the int's bits, so -1 mixes in as 0xFFFFFFFF.
        hash = (hash ^ (uint)value) * 1099511628211UL;
    }

    private static void Mix(ref ulong hash, string value)
    {
        // Mixing the length first separates "ab"+"c" from "a"+"bc", and null (-1) from empty (0);
        // each char is widened to int.
        Mix(ref hash, value?.Length ?? -1);
        if (value != null)
        {
            foreach (char item in value)
            {
                Mix(ref hash, item);
            }
        }
    }

    private static void SetState(UeiAcquisitionLoadState state)
    {
        // Writes that do not change the state leave Revision untouched, so repeated calls from
        // Tick do not trigger rebuild notices.
        if (State == state)
        {
            return;
        }
        State = state;
        Revision++;
    }

    private static void RecordLoadFailure(string path, string reason)
    {
        // Any failure marks the final outcome Partial, but only the first one in the whole run is
        // logged.
        _hadLoadFailure = true;
        if (_loggedLoadFailure)
        {
            return;
        }
        _loggedLoadFailure = true;
        UeiPlugin.LogWarning("UEI acquisition could not read resource " + path + ": " + reason + " (further failures suppressed).");
    }
}
