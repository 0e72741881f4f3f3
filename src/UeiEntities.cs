/*
 * Keeps a catalog of entity descriptors keyed by resource path and builds it one prefab at a time.
 * Capture derives a descriptor's name, description, icon, trader variant and visual snapshot from
 * the prefab and its BuildingEntity, then marks the catalog dirty. Publish later turns pending
 * changes into a Revision bump, at most once per 0.75 seconds unless forced. Readers list Entries,
 * test paths with Contains or TryGetVisuals, and turn a descriptor into a browsable UeiEntry with
 * BuildEntry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class UeiEntities
{
    /// <summary>
    /// Case-insensitive, so two paths that differ only in letter case count as one entity and the
    /// first one captured wins.
    /// </summary>
    private static readonly Dictionary<string, Descriptor> ByPath =
        new Dictionary<string, Descriptor>(StringComparer.OrdinalIgnoreCase);

    private static readonly List<Descriptor> EntriesBacking = new List<Descriptor>();
    private static bool _dirty;
    /// <summary>
    /// Starts far in the past so the first Publish call is not held back by the 0.75 second
    /// throttle.
    /// </summary>
    private static float _lastPublish = -999f;

    internal static IReadOnlyList<Descriptor> Entries
    {
        get { return EntriesBacking; }
    }

    /// <summary>
    /// Changed only by Publish, never by Capture directly, so readers comparing it see additions in
    /// batches rather than one per prefab.
    /// </summary>
    internal static int Revision { get; private set; }

    internal static void Capture(string resourcePath, GameObject prefab, BuildingEntity root)
    {
        // Skips prefabs with no BuildingEntity root, prefabs that also carry an Item component,
        // and paths already captured, so a repeated call for one path does nothing.
        if (root == null || prefab.GetComponent<Item>() != null || ByPath.ContainsKey(resourcePath))
        {
            return;
        }

        TraderScript trader = prefab.GetComponent<TraderScript>();
        SpriteRenderer headRenderer = trader != null ? trader.headRender : null;
        // Non-trader prefabs, and traders with no head renderer, fall back to the first
        // SpriteRenderer among the children, inactive ones included.
        if (headRenderer == null)
        {
            headRenderer = prefab.GetComponentInChildren<SpriteRenderer>(true);
        }

        // TraderVariant is 0 for non-traders and character + 1 for traders, so a trader with
        // character 0 gets variant 1 and BuildEntry can treat any value above 0 as a trader.
        Descriptor descriptor = new Descriptor
        {
            ResourcePath = resourcePath,
            LocaleId = root.id ?? string.Empty,
            Name = string.IsNullOrWhiteSpace(root.fullName) ? prefab.name : root.fullName,
            Description = root.description ?? string.Empty,
            Icon = headRenderer != null ? headRenderer.sprite : null,
            TraderVariant = trader == null ? 0 : trader.character + 1
        };

        // If capture throws, Visuals keeps its Snapshot.Empty default, so the entity is still
        // listed but TryGetVisuals reports no preview for it.
        try
        {
            descriptor.Visuals = UeiEntityVisuals.Capture(prefab, trader);
        }
        catch (Exception exception)
        {
            UeiPlugin.LogWarning("UEI entity appearance unavailable: " + resourcePath + ": " + exception.Message);
        }

        // Traders show their first head sprite as the icon. This is display-only;
        // world spawning still uses the real resource path.
        if (trader != null && trader.headSprites != null && trader.headSprites.Length > 0 &&
            trader.headSprites[0] != null)
        {
            descriptor.Icon = trader.headSprites[0];
        }
        else if (descriptor.Icon == null && descriptor.Visuals.Parts.Length > 0)
        {
            // Last fallback for the icon: the sprite of the first captured part, used only when no
            // head sprite or child sprite was found.
            descriptor.Icon = descriptor.Visuals.Parts[0].Sprite;
        }

        // The dictionary and the list are filled together, so Entries keeps capture order and both
        // always hold the same descriptors.
        ByPath.Add(resourcePath, descriptor);
        EntriesBacking.Add(descriptor);
        _dirty = true;
    }

    internal static void Publish(float now, bool force = false)
    {
        // Example: dirty with a last publish at 10.0 and now = 10.5 returns early because 0.5 <
        // 0.75, while now = 10.8 publishes. force skips only the time check; nothing is published
        // when nothing is dirty.
        if (!_dirty || (!force && now - _lastPublish < 0.75f))
        {
            return;
        }

        _dirty = false;
        _lastPublish = now;
        Revision++;
    }

    internal static bool Contains(string resourcePath)
    {
        return ByPath.ContainsKey(resourcePath);
    }

    internal static bool TryGetVisuals(string resourcePath, out UeiEntityVisuals.Snapshot snapshot)
    {
        Descriptor descriptor;
        if (ByPath.TryGetValue(resourcePath, out descriptor) &&
            descriptor != null && descriptor.Visuals.Parts.Length > 0)
        {
            snapshot = descriptor.Visuals;
            return true;
        }

        snapshot = UeiEntityVisuals.Snapshot.Empty;
        return false;
    }

    internal static UeiEntry BuildEntry(Descriptor descriptor)
    {
        string name = UeiI18n.BuildingText(descriptor.LocaleId, descriptor.Name);
        if (descriptor.TraderVariant > 0)
        {
            name = UeiI18n.Format("entity.traderVariant", name, descriptor.TraderVariant);
        }

        // Descriptions use the locale id with a "dsc" suffix, so id "x" looks up "xdsc".
        string description = UeiI18n.BuildingText(descriptor.LocaleId + "dsc", descriptor.Description);
        string categoryLabel = UeiI18n.CategoryLabel("Entity");
        // SearchText joins raw and localized forms, so a search can match the resource path, the
        // locale id, the captured name or the translated text.
        return new UeiEntry
        {
            Kind = UeiEntryKind.Entity,
            Id = descriptor.ResourcePath,
            EntryKey = UeiCatalog.EntryKey(UeiEntryKind.Entity, descriptor.ResourcePath),
            DisplayName = name,
            Description = description,
            CategoryKey = "Entity",
            CategoryLabel = categoryLabel,
            Icon = descriptor.Icon,
            SearchText = string.Join(" ",
                descriptor.ResourcePath,
                descriptor.LocaleId,
                descriptor.Name,
                name,
                description,
                "Entity",
                categoryLabel)
        };
    }

    /// <summary>
    /// Filled once by Capture; Visuals never becomes null because it starts as Snapshot.Empty and
    /// Capture only replaces it with a returned snapshot.
    /// </summary>
    internal sealed class Descriptor
    {
        internal string ResourcePath = string.Empty;
        internal string LocaleId = string.Empty;
        internal string Name = string.Empty;
        internal string Description = string.Empty;
        internal Sprite Icon;
        internal UeiEntityVisuals.Snapshot Visuals = UeiEntityVisuals.Snapshot.Empty;
        internal int TraderVariant;
    }
}
