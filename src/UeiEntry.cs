using UnityEngine;

internal enum UeiEntryKind
{
    Item,
    Liquid,
    Entity
}

/// <summary>
/// One tile of the catalog: an item, a liquid or an entity, with the texts it is shown and found by.
/// </summary>
internal sealed class UeiEntry
{
    internal UeiEntryKind Kind;
    internal string Id = string.Empty;
    internal string EntryKey = string.Empty;
    internal string DisplayName = string.Empty;
    internal string Description = string.Empty;
    internal string CategoryKey = string.Empty;
    internal string CategoryLabel = string.Empty;
    internal Sprite Icon;
    internal string SearchText = string.Empty;

    /// <summary>
    /// Read from the favourites on every call, so a toggle shows at once.
    /// </summary>
    internal bool IsFavorite
    {
        get { return UeiFavorites.Contains(EntryKey); }
    }
}
