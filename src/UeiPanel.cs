/*
 * Builds every widget once in the constructor and hides the canvas; after that, Tick does all the
 * work. On each Tick it first toggles visibility with the configured key. It then asks the view
 * for the filtered entries, rebuilds the category bar when the catalog revision moves, and rebinds
 * the fixed pool of 32 tiles only when a stamp of their inputs changes. It also rebuilds the
 * details when the selection or the acquisition revision changes. Tile clicks go to Select and
 * ToggleFavorite, and Select gives items or hands entities to the placement callback only while
 * CheatEnabled holds. The cheat switch is static, so every panel shares it, and each constructor
 * resets it.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The catalog window, built in code on a canvas of its own: search, categories, a paged grid of
/// tiles, the details of the selected entry, and the cheat switch.
/// </summary>
internal sealed class UeiPanel
{
    /// <summary>
    /// Select turns Completed into the given-item status and RequestSent into the request-sent
    /// status; any other value, Rejected included, reports a failure.
    /// </summary>
    internal enum CheatActionResult
    {
        Rejected,
        RequestSent,
        Completed
    }

    /// <summary>
    /// Columns times Rows gives the 32 tiles of one page; the page count and the tile positions are
    /// both derived from these.
    /// </summary>
    private const int Columns = 8;
    private const int Rows = 4;
    /// <summary>
    /// Pitch of the grid: a 100 px tile plus a 10 px gap.
    /// </summary>
    private const float Cell = 110f;
    private static readonly Color Dark = new Color(0.1f, 0.1f, 0.12f, 0.94f);
    private static readonly Color Tile = new Color(0.2f, 0.2f, 0.24f, 1f);
    /// <summary>
    /// Only half of the cheat test: CheatEnabled also needs the session policy to agree.
    /// </summary>
    private static bool _cheatSwitch;

    private readonly KeyCode _toggleKey;
    private readonly Action<UeiEntry> _placeEntity;
    private readonly UeiCatalogView _view = new UeiCatalogView();
    private readonly GameObject _canvas;
    private readonly RectTransform _window;
    private readonly TMP_InputField _search;
    private readonly RectTransform _categoryBar;
    private readonly GameObject _clearFavorites;
    private readonly TextMeshProUGUI _cheatLabel;
    private readonly TextMeshProUGUI _pageLabel;
    private readonly TextMeshProUGUI _status;
    private readonly RectTransform _details;
    /// <summary>
    /// A fixed pool: the tiles are created once and only rebound, never rebuilt.
    /// </summary>
    private readonly List<UeiEntryClickHandler> _tiles = new List<UeiEntryClickHandler>();
    private readonly List<GameObject> _detailObjects = new List<GameObject>();
    /// <summary>
    /// Each link keeps the state it was last shown with, so Tick can touch only the labels whose
    /// recipe changed.
    /// </summary>
    private readonly List<KeyValuePair<UeiRecipeLink, TextMeshProUGUI>> _recipeLinks = new List<KeyValuePair<UeiRecipeLink, TextMeshProUGUI>>();
    /// <summary>
    /// Matches the key of the first category button.
    /// </summary>
    private string _category = "All";
    /// <summary>
    /// Zero-based; shown as page + 1.
    /// </summary>
    private int _page;
    /// <summary>
    /// Never below 1; BindTiles recomputes it, and the next-page button clamps against it.
    /// </summary>
    private int _pageCount = 1;
    /// <summary>
    /// -1 stands for no bar built yet; BuildCategories runs whenever this differs from
    /// UeiCatalog.Revision.
    /// </summary>
    private int _categoryRevision = -1;
    /// <summary>
    /// Catalog revision, favourites revision, category, search text, page and acquisition revision;
    /// BindTiles skips all work while the tuple is unchanged.
    /// </summary>
    private (int, int, string, string, int, int) _gridStamp;
    /// <summary>
    /// The selected entry key and the acquisition revision. If nothing is selected and the revision
    /// is still 0, this equals the default tuple and ShowDetails is skipped, which has nothing to
    /// show then anyway.
    /// </summary>
    private (string, int) _detailsStamp;
    private UeiEntry _selected;

    internal UeiPanel(Transform owner, KeyCode toggleKey, Action<UeiEntry> placeEntity)
    {
        _toggleKey = toggleKey;
        _placeEntity = placeEntity;
        // A new panel starts with cheats off, even if an earlier panel left the shared switch on.
        _cheatSwitch = false;
        _canvas = new GameObject("UEI.Canvas", typeof(RectTransform));
        _canvas.transform.SetParent(owner, false);
        Canvas canvas = _canvas.AddComponent<Canvas>();
        // Overlay mode draws without a camera, which is also why the pointer test passes a null
        // camera.
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Above the game's own UI.
        canvas.sortingOrder = 500;
        _canvas.AddComponent<GraphicRaycaster>();

        _window = Box("Window", _canvas.transform, 0f, 0f, 1400f, 900f);
        // Box anchors at the top left, so the window is re-anchored here to sit centred on screen,
        // whatever the 0,0 passed above.
        _window.anchorMin = _window.anchorMax = _window.pivot = new Vector2(0.5f, 0.5f);
        _window.anchoredPosition = Vector2.zero;
        _window.gameObject.AddComponent<Image>().color = Dark;

        RectTransform searchBox = Box("Search", _window, 10f, 10f, 400f, 30f);
        searchBox.gameObject.AddComponent<Image>().color = Tile;
        _search = searchBox.gameObject.AddComponent<TMP_InputField>();
        _search.textComponent = Label("Text", searchBox, 6f, 0f, 388f, 30f, string.Empty);
        _search.placeholder = Label("Placeholder", searchBox, 6f, 0f, 388f, 30f, UeiI18n.T("panel.search"));
        // A changed search changes the results, so the page goes back to the first one.
        _search.onValueChanged.AddListener(delegate (string text)
        {
            _search.placeholder.gameObject.SetActive(text.Length == 0);
            _page = 0;
        });

        // Only the label is kept; Tick overwrites its text every time it runs.
        _cheatLabel = MakeButton("Cheats", _window, 420f, 10f, 150f, 30f, UeiI18n.T("panel.cheatsOff"), ToggleCheats)
            .GetComponentInChildren<TextMeshProUGUI>();
        // Tick hides this button while there are no favourites.
        _clearFavorites = MakeButton("ClearFavorites", _window, 580f, 10f, 180f, 30f, UeiI18n.T("panel.clearFavorites"), UeiFavorites.ClearAll)
            .gameObject;
        _categoryBar = Box("Categories", _window, 10f, 50f, 880f, 70f);

        for (int index = 0; index < Columns * Rows; index++)
        {
            // Row-major layout: tile 9 gives index % 8 = 1 and index / 8 = 1, so it sits at x = 10
            // + 110 = 120 and y = 130 + 110 = 240.
            RectTransform tile = Box("Tile." + index, _window, 10f + (index % Columns) * Cell, 130f + (index / Columns) * Cell, 100f, 100f);
            tile.gameObject.AddComponent<Image>().color = Tile;
            // A 64 px icon with 18 px on each side fills the 100 px tile width exactly.
            Image icon = Box("Icon", tile, 18f, 4f, 64f, 64f).gameObject.AddComponent<Image>();
            icon.raycastTarget = false;
            icon.preserveAspect = true;
            Label("Name", tile, 4f, 70f, 92f, 28f, string.Empty).fontSize = 12f;
            UeiEntryClickHandler handler = tile.gameObject.AddComponent<UeiEntryClickHandler>();
            // Each tile routes its clicks to Select and ToggleFavorite with the entry it is bound
            // to.
            handler.Init(Select, ToggleFavorite);
            tile.gameObject.AddComponent<UeiTooltipRelay>();
            _tiles.Add(handler);
        }

        // 140 + 4 × 110 = 580, which is 10 px under the grid's bottom edge at 130 + 440 = 570.
        float pageY = 140f + Rows * Cell;
        MakeButton("PagePrev", _window, 10f, pageY, 60f, 30f, "<", delegate { _page = Math.Max(0, _page - 1); });
        _pageLabel = Label("Page", _window, 80f, pageY, 100f, 30f, string.Empty);
        // Uses the page count from the last BindTiles, so it cannot step past the last page.
        MakeButton("PageNext", _window, 190f, pageY, 60f, 30f, ">", delegate { _page = Math.Min(_pageCount - 1, _page + 1); });
        // At y = 860, just under the details box, which ends at 10 + 840 = 850.
        _status = Label("Status", _window, 10f, 860f, 1380f, 30f, string.Empty);
        _details = Box("Details", _window, 920f, 10f, 470f, 840f);
        _canvas.SetActive(false);
    }

    /// <summary>
    /// Read from the pointer on every call, so the input filter never lags a frame behind.
    /// </summary>
    internal bool IsPointerOver
    {
        // Only the window rectangle counts, not the whole screen-sized canvas.
        get { return _canvas.activeSelf && RectTransformUtility.RectangleContainsScreenPoint(_window, Input.mousePosition, null); }
    }

    internal bool IsTextInputFocused
    {
        // Lets callers keep typed keys away from the game while the search has focus.
        get { return _canvas.activeSelf && _search.isFocused; }
    }

    internal static bool CheatEnabled()
    {
        Type commands, client, server;
        TogetherNetworkState state = GetTogetherNetworkState(out commands, out client, out server);
        // Both session flags are read by reflection on every call; each is null when its type or
        // getter is missing or the call throws.
        return _cheatSwitch && UeiCheatPolicy.HasTogetherAccess(state, ReadFlag(client, "AdminGranted"), ReadFlag(server, "CheatsEnabled"));
    }

    /// <summary>
    /// Hands out the multiplayer mod's command, client and server types; NotInstalled when the mod
    /// is absent, Offline when no session runs.
    /// </summary>
    internal static TogetherNetworkState GetTogetherNetworkState(out Type commands, out Type client, out Type server)
    {
        commands = UeiOptionalTypes.Find("Together.Commands");
        client = UeiOptionalTypes.Find("Together.ClientState");
        server = UeiOptionalTypes.Find("Together.ServerTuner");
        // Only the commands type decides whether the mod counts as installed; client and server
        // may still be null, and ReadFlag catches any failure they cause.
        if (commands == null)
        {
            return TogetherNetworkState.NotInstalled;
        }
        TogetherNetworkState state;
        // When the helper finds no running session, the state is treated as Offline.
        return CuCoreLibHelper.TryGetRunningNetworkState(out state) ? state : TogetherNetworkState.Offline;
    }

    internal static void SetNativeTooltip(string name, string description)
    {
        // Writes the game's own static tooltip fields; ClearNativeTooltip sets them to null to
        // remove it.
        Tooltip.title = name;
        Tooltip.text = description;
    }

    internal static void ClearNativeTooltip()
    {
        Tooltip.title = null;
        Tooltip.text = null;
    }

    internal void ReleaseTextInputFocus()
    {
        _search.DeactivateInputField();
    }

    internal void SetStatus(string message)
    {
        _status.text = message;
    }

    internal void Tick()
    {
        // Either way the search lets go of the keyboard: a hidden field must not swallow the game's
        // keys, and a panel just shown waits for a click on the field.
        if (Input.GetKeyDown(_toggleKey))
        {
            _canvas.SetActive(!_canvas.activeSelf);
            ReleaseTextInputFocus();
        }
        if (!_canvas.activeSelf)
        {
            return;
        }
        PlayerCamera camera = PlayerCamera.main;
        // A click on the panel drops what the game is dragging, so the item is not lost under it.
        if (IsPointerOver && Input.GetKeyDown(KeyCode.Mouse0) && camera != null && camera.dragItem != null)
        {
            UeiInput.CancelWorldDrag(camera);
        }
        // Follows the favourites count every time, so the button appears and disappears with the
        // first and last favourite.
        _clearFavorites.SetActive(UeiFavorites.Count > 0);
        // The session may grant or withdraw cheats at any time, so the label is read each frame.
        _cheatLabel.text = UeiI18n.T(CheatEnabled() ? "panel.cheatsOn" : "panel.cheatsOff");
        // The view and the grid rebuild only when one of their inputs changed.
        IReadOnlyList<UeiEntry> entries = _view.GetEntries(UeiCatalog.Entries, UeiCatalog.Revision, UeiFavorites.Revision, _category, _search.text);
        // Comes before BindTiles, so a new catalog shows its buttons in the same pass as its
        // tiles.
        if (_categoryRevision != UeiCatalog.Revision)
        {
            _categoryRevision = UeiCatalog.Revision;
            BuildCategories();
        }
        BindTiles(entries);
        // Details are rebuilt for a new selection, or when the acquisition loader found more routes.
        (string, int) detailsStamp = (_selected == null ? null : _selected.EntryKey, UeiNativeAcquisition.Revision);
        // Tuple equality compares element by element, and the key strings by value.
        if (detailsStamp != _detailsStamp)
        {
            _detailsStamp = detailsStamp;
            ShowDetails();
        }
        // The player may see or make a recipe while its link is shown; the label follows only then.
        foreach (KeyValuePair<UeiRecipeLink, TextMeshProUGUI> pair in _recipeLinks)
        {
            Recipe recipe = pair.Key.Recipe;
            bool visible = recipe != null && recipe.discovered;
            bool made = recipe != null && recipe.madeBefore;
            // Visible and HasMadeBefore start false, so a recipe that is already discovered is
            // shown on the first Tick after the details are built.
            if (visible == pair.Key.Visible && made == pair.Key.HasMadeBefore)
            {
                continue;
            }
            pair.Key.Visible = visible;
            pair.Key.HasMadeBefore = made;
            pair.Value.gameObject.SetActive(visible);
            pair.Value.text = RecipeText(pair.Key);
        }
    }

    private void BuildCategories()
    {
        // Destroys every old button, including the All and Favorites buttons that are added again
        // below.
        for (int index = _categoryBar.childCount - 1; index >= 0; index--)
        {
            Object.Destroy(_categoryBar.GetChild(index).gameObject);
        }
        var categories = new List<string> { "All", "Favorites" };
        // Unique and sorted ignoring case, so keys "Tool", "food" and "Food" give the buttons food
        // then Tool, and the first spelling added wins.
        var itemCategories = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (UeiEntry entry in UeiCatalog.Entries)
        {
            if (entry.Kind == UeiEntryKind.Item && entry.CategoryKey.Length > 0)
            {
                itemCategories.Add(entry.CategoryKey);
            }
        }
        categories.AddRange(itemCategories);
        categories.Add("Liquid");
        categories.Add("Entity");
        for (int index = 0; index < categories.Count; index++)
        {
            string category = categories[index];
            // Eight buttons per row: button 9 sits at x = 110, y = 35. Two rows fill the bar's 70
            // px height.
            MakeButton("Category." + category, _categoryBar, (index % 8) * 110f, (index / 8) * 35f, 104f, 30f,
                UeiI18n.CategoryLabel(category), delegate
                {
                    // category is a fresh local in each iteration, so each button's delegate keeps
                    // its own value.
                    _category = category;
                    _page = 0;
                });
        }
    }

    private void BindTiles(IReadOnlyList<UeiEntry> entries)
    {
        // A shorter list (a new search or category) may leave the page past its end.
        _pageCount = Math.Max(1, (entries.Count + _tiles.Count - 1) / _tiles.Count);
        _page = Math.Min(_page, _pageCount - 1);
        // The tooltips carry acquisition routes, so a loader revision rebinds the tiles too.
        (int, int, string, string, int, int) stamp = (UeiCatalog.Revision, UeiFavorites.Revision, _category, _search.text,
            _page, UeiNativeAcquisition.Revision);
        if (stamp == _gridStamp)
        {
            return;
        }
        _gridStamp = stamp;
        _pageLabel.text = UeiI18n.Format("panel.page", _page + 1, _pageCount);
        for (int index = 0; index < _tiles.Count; index++)
        {
            // Page 1, tile 3 shows entries[32 + 3] = entries[35].
            int position = _page * _tiles.Count + index;
            UeiEntry entry = position < entries.Count ? entries[position] : null;
            UeiEntryClickHandler tile = _tiles[index];
            // The last page's spare tiles are hidden, not destroyed, and are bound again later.
            tile.Bind(entry);
            tile.gameObject.SetActive(entry != null);
            if (entry == null)
            {
                continue;
            }
            // An entry without an icon still shows the shared placeholder sprite.
            tile.transform.Find("Icon").GetComponent<Image>().sprite = entry.Icon != null ? entry.Icon : UeiMissingIcon.Sprite;
            tile.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = (entry.IsFavorite ? "★ " : string.Empty) + entry.DisplayName;
            // Combines the loaded routes with the notes extracted from the description; the result
            // is appended after a newline only when it is not empty.
            string sources = UeiAcquisitionText.Compose(UeiNativeAcquisition.Index, entry.Kind, entry.Id,
                UeiAcquisition.Extract(entry.Description), UeiNativeAcquisition.State);
            tile.GetComponent<UeiTooltipRelay>().Init(entry.DisplayName,
                string.IsNullOrEmpty(sources) ? entry.Description : entry.Description + "\n" + sources);
        }
    }

    private void Select(UeiEntry entry)
    {
        // Without cheats a click only shows the details; with them it also gives or places.
        _selected = entry;
        if (!CheatEnabled())
        {
            return;
        }
        // An entity needs a point in the world, so the placement takes over; a liquid is never given.
        if (entry.Kind == UeiEntryKind.Entity)
        {
            // The callback from the constructor takes over from here; this panel neither reports
            // nor waits for a result.
            _placeEntity(entry);
        }
        else if (entry.Kind == UeiEntryKind.Item)
        {
            CheatActionResult result = UeiWorldSpawning.GiveItem(entry.Id);
            Report(UeiI18n.Format(result == CheatActionResult.Completed ? "status.cheatItemGiven"
                : result == CheatActionResult.RequestSent ? "status.cheatGiveRequestSent" : "status.cheatItemFailed",
                entry.DisplayName));
        }
    }

    private static void ToggleFavorite(UeiEntry entry)
    {
        UeiFavorites.Toggle(entry.EntryKey);
    }

    private void ToggleCheats()
    {
        // The switch follows what is shown, and stays off in a session that does not allow cheats.
        _cheatSwitch = !CheatEnabled();
        // Reading the policy again tells whether the session lets the switch turn on.
        if (_cheatSwitch && !CheatEnabled())
        {
            _cheatSwitch = false;
            Report(UeiI18n.T("status.cheatDenied"));
        }
    }

    private void Report(string message)
    {
        SetStatus(message);
        // The status line is always set; the in-game alert is only raised when a player camera
        // exists.
        if (PlayerCamera.main != null)
        {
            PlayerCamera.main.DoAlert(message, false);
        }
    }

    private void ShowDetails()
    {
        // The details are few and change rarely, so they are built afresh each time.
        foreach (GameObject detail in _detailObjects)
        {
            Object.Destroy(detail);
        }
        _detailObjects.Clear();
        _recipeLinks.Clear();
        if (_selected == null)
        {
            return;
        }
        // DetailText returns the next free y: the name takes 0 + 30 + 4 = 34, and the description
        // takes 34 + 60 + 4 = 98.
        float y = DetailText("Details.Name", _selected.DisplayName, 0f, 30f);
        y = DetailText("Details.Description", _selected.Description, y, 60f);
        UeiAcquisitionIndex index = UeiNativeAcquisition.Index;
        // Cards are stacked at an 88 px pitch, an 84 px box plus a 4 px gap, in the order Build
        // returns them.
        List<UeiAcquisitionCard> cards = UeiAcquisitionCard.Build(index, _selected.Kind, _selected.Id);
        for (int number = 0; number < cards.Count; number++)
        {
            UeiAcquisitionCard card = cards[number];
            RectTransform box = Box("Card." + number, _details, 0f, y, 470f, 84f);
            box.gameObject.AddComponent<Image>().color = Tile;
            box.gameObject.AddComponent<UeiTooltipRelay>().Init(card.Title, card.Tooltip);
            // A building's icon shows where the route happens; without one, the card's text stands in.
            Sprite icon = card.Route.Building != null ? UeiNativeAcquisition.GetBuildingIcon(card.Route.Building.Key) : null;
            if (icon != null)
            {
                Image image = Box("Icon", box, 4f, 4f, 48f, 48f).gameObject.AddComponent<Image>();
                image.sprite = icon;
                image.raycastTarget = false;
            }
            else
            {
                Label("Source", box, 4f, 4f, 52f, 48f, card.SourceFallback).fontSize = 11f;
            }
            Label("Title", box, 60f, 2f, 300f, 20f, card.Title);
            Label("Method", box, 60f, 22f, 300f, 20f, card.Method);
            Label("Facts", box, 60f, 42f, 300f, 40f, card.Facts);
            Label("Badge", box, 370f, 2f, 96f, 20f, card.ResultBadge);
            _detailObjects.Add(box.gameObject);
            y += 88f;
        }
        // The description's old notes that no found route covers go under their own heading.
        string supplement = UeiAcquisitionSupplement.Filter(index, _selected.Kind, _selected.Id,
            UeiAcquisition.Extract(_selected.Description));
        if (!string.IsNullOrWhiteSpace(supplement))
        {
            y = DetailText("Details.Supplement", UeiI18n.T("acquisition.supplement") + "\n" + supplement, y, 60f);
        }
        UeiAcquisitionLoadState state = UeiNativeAcquisition.State;
        if (state != UeiAcquisitionLoadState.Complete)
        {
            // Partial and Unavailable both show the same incomplete notice; only Loading has its
            // own text.
            y = DetailText("Details.State", UeiI18n.T(state == UeiAcquisitionLoadState.Loading ? "acquisition.loading" : "acquisition.incomplete"), y, 30f);
        }
        // Recipe links are only for items, and only once the game's recipe list exists.
        if (_selected.Kind != UeiEntryKind.Item || Recipes.recipes == null)
        {
            return;
        }
        // Each recipe that makes or uses the item gets a link; ids compare ignoring case.
        for (int recipeIndex = 0; recipeIndex < Recipes.recipes.Count; recipeIndex++)
        {
            Recipe recipe = Recipes.recipes[recipeIndex];
            bool makes = string.Equals(recipe.result, _selected.Id, StringComparison.OrdinalIgnoreCase);
            // makes is tested first, so a recipe that both makes and uses the item is listed as
            // Makes.
            if (!makes && Array.FindIndex(recipe.ingredients, id => string.Equals(id, _selected.Id, StringComparison.OrdinalIgnoreCase)) < 0)
            {
                continue;
            }
            var link = new UeiRecipeLink
            {
                RecipeIndex = recipeIndex,
                Relation = makes ? UeiRecipeRelation.Makes : UeiRecipeRelation.Uses
            };
            // Named by the running link count, so every recipe label has a distinct name within
            // the details.
            TextMeshProUGUI label = Label("Recipe." + _recipeLinks.Count, _details, 0f, y, 470f, 24f, RecipeText(link));
            // Hidden until the tick finds the recipe seen.
            label.gameObject.SetActive(false);
            _detailObjects.Add(label.gameObject);
            _recipeLinks.Add(new KeyValuePair<UeiRecipeLink, TextMeshProUGUI>(link, label));
            y += 26f;
        }
    }

    private static string RecipeText(UeiRecipeLink link)
    {
        Recipe recipe = link.Recipe;
        if (recipe == null)
        {
            return string.Empty;
        }
        // Makes lists the ingredient names joined by " + "; Uses names the recipe's result; the
        // made suffix is added only after the player has crafted it.
        string text = link.Relation == UeiRecipeRelation.Makes
            ? UeiI18n.Format("recipe.makes", string.Join(" + ", Array.ConvertAll(recipe.ingredients, ItemName)))
            : UeiI18n.Format("recipe.uses", ItemName(recipe.result));
        return link.HasMadeBefore ? text + UeiI18n.T("recipe.made") : text;
    }

    private static string ItemName(string id)
    {
        // Falls back to the raw id when the global item table is missing or lacks the id; ItemText
        // receives both the id and that name.
        ItemInfo info = Item.GlobalItems != null && Item.GlobalItems.TryGetValue(id, out ItemInfo found) ? found : null;
        return UeiI18n.ItemText(id, info != null ? info.fullName : id);
    }

    private float DetailText(string name, string text, float y, float height)
    {
        _detailObjects.Add(Label(name, _details, 0f, y, 470f, height, text).gameObject);
        // Leaves a 4 px gap below the text.
        return y + height + 4f;
    }

    private static bool? ReadFlag(Type type, string property)
    {
        try
        {
            // Calls the static property getter get_<property> by reflection. The ?. gives null
            // when the getter is not found, and the as cast gives null for a non-bool result.
            return UeiOptionalTypes.StaticMethod(type, "get_" + property, typeof(bool))?.Invoke(null, null) as bool?;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A rectangle placed from its parent's top left corner, in pixels.
    /// </summary>
    private static RectTransform Box(string name, Transform parent, float x, float y, float width, float height)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
        // UI y grows upward, so y is negated: Box(…, 10, 50, …) lands at anchoredPosition (10,
        // -50), i.e. 50 px down from the top.
        rect.anchoredPosition = new Vector2(x, -y);
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    private static TextMeshProUGUI Label(string name, Transform parent, float x, float y, float width, float height, string text)
    {
        TextMeshProUGUI label = Box(name, parent, x, y, width, height).gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.fontSize = 16f;
        // Labels let clicks through to the tile or button underneath.
        label.raycastTarget = false;
        return label;
    }

    private static Button MakeButton(string name, Transform parent, float x, float y, float width, float height, string text, Action onClick)
    {
        RectTransform rect = Box(name, parent, x, y, width, height);
        rect.gameObject.AddComponent<Image>().color = Tile;
        Button button = rect.gameObject.AddComponent<Button>();
        // Wraps the plain Action so it fits the button's UnityEvent listener.
        button.onClick.AddListener(delegate { onClick(); });
        Label("Text", rect, 0f, 0f, width, height, text).alignment = TextAlignmentOptions.Center;
        return button;
    }
}
