/*
 * Keeps one flat list of catalog entries: items from Item.GlobalItems, liquids from
 * Liquids.Registry, then the entities UeiEntities has captured. Reading Entries calls Refresh,
 * which rebuilds the list only when the registry or entity revision has moved since the last
 * build. Each rebuild bumps Revision, so views can hold the list and redraw only when Revision
 * changes. EntryKey gives each entry a stable key that UeiFavorites stores.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every item, liquid and entity as catalog entries. The list is rebuilt when the game's registries
/// or the captured entities change, and Revision moves with it.
/// </summary>
internal static class UeiCatalog
{
    private static readonly List<UeiEntry> EntriesBacking = new List<UeiEntry>();
    /// <summary>
    /// Both start at -1 so the first read rebuilds, unless a source also reports -1.
    /// </summary>
    private static int _registryRevision = -1;
    private static int _entityRevision = -1;

    /// <summary>
    /// Counts rebuilds; it stays the same while nothing changes, however often Entries is read.
    /// </summary>
    internal static int Revision { get; private set; }

    internal static IReadOnlyList<UeiEntry> Entries
    {
        get
        {
            Refresh();
            // The same list object is returned every time and cleared in place on a rebuild, so a
            // caller's reference sees new entries after the next read.
            return EntriesBacking;
        }
    }

    /// <summary>
    /// "item:axe", "liquid:water", "entity:path". '%' and '|' in the id are escaped, so keys stay
    /// distinct and never hold the '|' that UeiFavorites joins them with.
    /// </summary>
    internal static string EntryKey(UeiEntryKind kind, string id)
    {
        // '%' is escaped before '|', so an id holding a literal "%7C" becomes "%257C" and can't
        // collide with an escaped '|'; "a|b" gives "item:a%7Cb", and a null id gives "item:".
        string escaped = (id ?? string.Empty).Replace("%", "%25").Replace("|", "%7C");
        return kind.ToString().ToLowerInvariant() + ":" + escaped;
    }

    private static void Refresh()
    {
        // No rebuild unless a revision has moved; either one moving rebuilds the whole list.
        if (_registryRevision == UeiNativeAcquisition.RegistryRevision && _entityRevision == UeiEntities.Revision)
        {
            return;
        }
        _registryRevision = UeiNativeAcquisition.RegistryRevision;
        _entityRevision = UeiEntities.Revision;
        EntriesBacking.Clear();
        if (Item.GlobalItems != null)
        {
            foreach (KeyValuePair<string, ItemInfo> pair in Item.GlobalItems)
            {
                EntriesBacking.Add(BuildItem(pair.Key, pair.Value));
            }
        }
        if (Liquids.Registry != null)
        {
            string label = UeiI18n.CategoryLabel("Liquid");
            foreach (KeyValuePair<string, LiquidType> pair in Liquids.Registry)
            {
                // A blank liquid name falls back to its registry key.
                string name = string.IsNullOrWhiteSpace(pair.Value.name) ? pair.Key : pair.Value.name;
                EntriesBacking.Add(new UeiEntry
                {
                    Kind = UeiEntryKind.Liquid,
                    Id = pair.Key,
                    EntryKey = EntryKey(UeiEntryKind.Liquid, pair.Key),
                    DisplayName = name,
                    Description = pair.Value.description ?? string.Empty,
                    CategoryKey = "Liquid",
                    CategoryLabel = label,
                    Icon = UeiMissingIcon.Sprite,
                    SearchText = string.Join(" ", pair.Key, name, "Liquid", label)
                });
            }
        }
        foreach (UeiEntities.Descriptor descriptor in UeiEntities.Entries)
        {
            EntriesBacking.Add(UeiEntities.BuildEntry(descriptor));
        }
        // Bumped only after a full rebuild, never on a read that rebuilds nothing.
        Revision++;
    }

    private static UeiEntry BuildItem(string id, ItemInfo info)
    {
        // A custom mod text for the id wins; otherwise the game's full name is shown.
        string name = UeiI18n.ItemText(id, info.fullName);
        string category = info.category ?? string.Empty;
        string label = UeiI18n.CategoryLabel(category);
        // Custom icons come first, then the item's own sprite.
        Sprite icon = CuCoreLibHelper.GetCustomItemSprite(id);
        if (icon == null)
        {
            icon = SexModHelper.GetCustomItemSprite(id);
        }
        if (icon == null)
        {
            icon = info.sprite;
        }
        return new UeiEntry
        {
            Kind = UeiEntryKind.Item,
            Id = id,
            EntryKey = EntryKey(UeiEntryKind.Item, id),
            DisplayName = name,
            Description = UeiI18n.ItemText(id + "dsc", info.description),
            CategoryKey = category,
            CategoryLabel = label,
            Icon = icon != null ? icon : UeiMissingIcon.Sprite,
            SearchText = string.Join(" ", id, info.fullName, name, category, label)
        };
    }
}
