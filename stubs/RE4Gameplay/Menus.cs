// Stand-in for RE4Gameplay's menus and HUD: NativeMenus (the attache case and Merchant screens,
// built of rect pieces laid on a cell grid), ShopOffer, InventoryImage, CaseModel, CaseSort,
// StatusHud and OriginalUi (the ammo readout), SharedStorage and ShopDescriptions. Screens are
// plain: rects with images and texts, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace RE4Company;

/// <summary>One Merchant offer: buy a weapon, refill it, tune it up, buy ammo…</summary>
public sealed class ShopOffer
{
    /// <summary>"buy", "refill", "upgrade", "sell", "exclusive" or "ammo".</summary>
    public string Action;
    /// <summary>The weapon the offer is about; for "ammo", the kind's place in Supplies.AmmoKinds().</summary>
    public int Index;
    public int Price;
    /// <summary>Shown after the weapon's name; for "ammo", the stack's description.</summary>
    public string Suffix = "";
}

/// <summary>A 3D item picture in a case slot.</summary>
public partial class InventoryImage : IDisposable
{
    RectTransform root;

    public InventoryImage(RectTransform parent, CaseItem item)
    {
        root = UiArt.Rect("item " + item?.Kind, parent, 0f, 0f, 1f, 1f);
    }

    public RectTransform Root => root;

    public void Dispose()
    {
        if (root != null) UnityEngine.Object.Destroy(root.gameObject);
        root = null;
    }

    /// <summary>Draws the whole case as one picture of caseWidth by caseHeight cells.</summary>
    public static RectTransform DrawCase(Transform parent, Loadout state, int caseWidth, int caseHeight)
        => UiArt.Rect("case " + caseWidth + "x" + caseHeight, parent, 0f, 0f, caseWidth * CaseModel.Cell, caseHeight * CaseModel.Cell);
}

/// <summary>The attache case's 3D model and its cell grid.</summary>
public static partial class CaseModel
{
    /// <summary>Pixels a cell.</summary>
    public const float Cell = 40f;

    /// <summary>The centre of cell x, y in a case of width by height cells, from the case's centre.</summary>
    public static Vector2 CenteredCell(int x, int y, int width, int height)
        => new((x + 0.5f - width * 0.5f) * Cell, (height * 0.5f - y - 0.5f) * Cell);

    /// <summary>A point on the case (in cells) projected from the centre of a width by height case.</summary>
    public static Vector2 CenteredProject(Vector2 point, int width, int height)
        => new((point.x - width * 0.5f) * Cell, (height * 0.5f - point.y) * Cell);

    /// <summary>Draws the case model behind the pieces.</summary>
    public static void Draw(Transform parent, Loadout state)
    {
        if (parent == null || state == null) return;
        UiArt.Rect("case model", parent, 0f, 0f, state.CaseWidth * Cell, state.CaseHeight * Cell).SetAsFirstSibling();
    }
}

/// <summary>Sorts the case: biggest pieces first, packed from the top left.</summary>
public static partial class CaseSort
{
    public static bool Apply(Loadout state)
    {
        if (state == null) return false;
        var pieces = state.Items.OrderByDescending(i => i.Size.width * i.Size.height).ToList();
        state.Items = new List<CaseItem>();
        foreach (var piece in pieces)
        {
            piece.Rotated = false;
            if (!state.Place(piece)) { state.Items = pieces; return false; }
            state.Items.Add(piece);
        }
        return true;
    }
}

/// <summary>The native menus: the attache case, the Merchant, the partner's case.</summary>
public partial class NativeMenus
{
    /// <summary>The grid cells drawn: rect, x, y, width, height (pixels).</summary>
    List<(RectTransform root, float x, float y, float w, float h)> grid = new();
    /// <summary>Every piece laid on the grid: rect, column, row, width and height in cells.</summary>
    List<(RectTransform root, int left, int bottom, int width, int height)> pieces = new();
    /// <summary>The rect the case's items sit in.</summary>
    RectTransform itemsRoot;
    /// <summary>The 3D item pictures, with the piece each shows.</summary>
    List<(InventoryImage, CaseItem)> itemMeshes = new();
    /// <summary>The selected piece's index in the case's items; -1 none.</summary>
    int selected = -1;
    /// <summary>The selected item's name.</summary>
    TextMeshProUGUI caseCaption;
    /// <summary>The Merchant page shown: 0 guns, 1 upgrades, 2 ammo.</summary>
    int shopPage;

    public RectTransform Root { get; private set; }

    public NativeMenus(Transform parent = null)
    {
        Root = UiArt.Rect("RE4 menus", parent, 0f, 0f, 1920f, 1080f);
    }

    public int Selected { get => selected; set => selected = value; }
    public int ShopPage { get => shopPage; set => shopPage = value; }

    /// <summary>Builds the attache case screen for a controller's inventory.</summary>
    public void Case(Controller c, Transform panel)
    {
        foreach (var cell in grid) if (cell.root != null) UnityEngine.Object.Destroy(cell.root.gameObject);
        grid.Clear();
        pieces.Clear();
        foreach (var (image, _) in itemMeshes) image.Dispose();
        itemMeshes.Clear();
        if (itemsRoot == null) itemsRoot = UiArt.Rect("items", panel != null ? panel : Root, 0f, 0f, 640f, 480f);
        if (caseCaption == null) caseCaption = UiArt.Text(itemsRoot, "", 0f, -30f, 640f, 24f, 17);
        if (c == null) return;
        var state = c.State;
        for (int y = 0; y < state.CaseHeight; y++)
            for (int x = 0; x < state.CaseWidth; x++)
            {
                var cell = UiArt.Rect("cell", itemsRoot, x * CaseModel.Cell, y * CaseModel.Cell, CaseModel.Cell, CaseModel.Cell);
                grid.Add((cell, x * CaseModel.Cell, y * CaseModel.Cell, CaseModel.Cell, CaseModel.Cell));
            }
        foreach (var item in state.Items)
        {
            var (w, h) = item.Size;
            var slot = UiArt.Rect("piece " + item.Kind, itemsRoot, item.X * CaseModel.Cell, item.Y * CaseModel.Cell, w * CaseModel.Cell, h * CaseModel.Cell);
            pieces.Add((slot, item.X, item.Y, w, h));
            itemMeshes.Add((new InventoryImage(slot, item), item));
            if (item.Count > 1) UiArt.Text(slot, item.Count.ToString(), 0f, 0f, 40f, 20f, 15);
        }
        caseCaption.text = selected >= 0 && selected < state.Items.Count ? ItemNames.Display(state.Items[selected].Kind) : "";
    }

    /// <summary>Keeps the open screen up to date for the frame.</summary>
    public void Tick()
    {
        var c = Controller.Instance;
        if (c != null && caseCaption != null)
            caseCaption.text = selected >= 0 && selected < c.State.Items.Count ? ItemNames.Display(c.State.Items[selected].Kind) : "";
    }

    /// <summary>What the Merchant offers a player on the current page.</summary>
    public System.Collections.IList Offers(Loadout state)
    {
        var offers = new List<ShopOffer>();
        var all = WeaponSpec.All;
        // The ammo page: a stack of each kind sold to this player, then the refills of the weapons carried.
        var kinds = shopPage == 2 ? Supplies.AmmoKinds() : Array.Empty<string>();
        for (int k = 0; k < kinds.Length; k++)
            if (Supplies.OnSale(state, kinds[k]))
                offers.Add(new ShopOffer { Action = "ammo", Index = k, Price = Supplies.Price(kinds[k]), Suffix = ItemNames.Describe(kinds[k], Supplies.Stack(kinds[k])) });
        for (int i = 0; i < all.Length; i++)
        {
            if (shopPage == 0 && (state == null || !state.Owns(i)) && ShopRules.Price(i) > 0)
                offers.Add(new ShopOffer { Action = "buy", Index = i, Price = ShopRules.Price(i) });
            else if (shopPage == 2 && state != null && state.Owns(i) && !all[i].Infinite)
                offers.Add(new ShopOffer { Action = "refill", Index = i, Price = ShopRules.Price(i) / 10 });
            // The exclusive upgrade: for a weapon every stat of which is at its maximum, until bought.
            else if (shopPage == 1 && state != null && state.Owns(i) && WeaponTunes.ExclusivePrice(i) > 0
                     && i < state.Levels.Length && Enumerable.Range(0, 4).All(c => state.Levels[i][c] >= WeaponTunes.Maximum(i, c))
                     && !(i < state.Exclusive.Length && state.Exclusive[i]))
                offers.Add(new ShopOffer { Action = "exclusive", Index = i, Price = WeaponTunes.ExclusivePrice(i), Suffix = " " + WeaponTunes.ExclusiveDescription(i) });
        }
        return offers;
    }

    /// <summary>A menu button: a rect with a label that runs an action when clicked (and enabled).</summary>
    public static UnityEngine.UI.Button Button(Transform parent, string label, float x, float y, float width, float height,
        Action onClick, bool enabled, string hint, bool highlighted)
    {
        var rect = UiArt.Rect("button " + label, parent, x, y, width, height);
        var image = rect.gameObject.AddComponent<UnityEngine.UI.Image>();
        image.color = highlighted ? new Color(0.35f, 0.3f, 0.15f, 0.9f) : new Color(0.1f, 0.1f, 0.1f, 0.8f);
        var button = rect.gameObject.AddComponent<UnityEngine.UI.Button>();
        button.targetGraphic = image;
        button.interactable = enabled;
        if (onClick != null) button.onClick.AddListener(() => { if (button.interactable) onClick(); });
        UiArt.Text(rect, label ?? "", 0f, 0f, width, height, 14);
        if (!string.IsNullOrEmpty(hint)) UiArt.Text(rect, hint, 0f, height, width, 16f, 11);
        return button;
    }
}

/// <summary>One element of the original HUD: its rect and its picture.</summary>
public sealed class UiNode
{
    public RectTransform Rect;
    public UnityEngine.UI.Image Image;
}

/// <summary>RE4's original HUD art, made of numbered nodes (the ammo digits, circle and marks).</summary>
public sealed class OriginalUi
{
    public RectTransform Root;
    public Dictionary<int, UiNode> Nodes = new();

    public OriginalUi(string name, Transform parent = null)
    {
        Root = UiArt.Rect(name, parent, 0f, 0f, 256f, 256f);
    }

    /// <summary>A node by number, made when first asked for.</summary>
    public UiNode Mark(int index)
    {
        if (Nodes.TryGetValue(index, out var node)) return node;
        var rect = UiArt.Rect("node " + index, Root, 0f, 0f, 32f, 32f);
        return Nodes[index] = new UiNode { Rect = rect, Image = rect.gameObject.AddComponent<UnityEngine.UI.Image>() };
    }
}

/// <summary>The local player's status HUD: health and the ammo readout.</summary>
public partial class StatusHud
{
    /// <summary>The ammo readout.</summary>
    OriginalUi hud;
    /// <summary>The bullet picture beside the readout.</summary>
    OriginalUi bullets;

    public StatusHud(Transform parent = null)
    {
        hud = new OriginalUi("RE4 ammo", parent);
        bullets = new OriginalUi("RE4 bullets", parent);
        hud.Mark(2);
    }

    public OriginalUi Hud => hud;

    /// <summary>Updates the readout for the frame.</summary>
    public void TickCore()
    {
        var c = Controller.Instance;
        bool shown = c != null && c.Armed;
        hud.Root.gameObject.SetActive(shown);
        bullets.Root.gameObject.SetActive(shown);
    }
}

/// <summary>The shared storage box between players; while it is open the case shows it.</summary>
internal static class SharedStorage
{
    static bool Open;
}

/// <summary>The Merchant's descriptions of the weapons.</summary>
internal static class ShopDescriptions
{
    /// <summary>A weapon's description: its name and its figures, sections joined with " | ".</summary>
    public static string Weapon(int index)
    {
        var all = WeaponSpec.All;
        if (index < 0 || index >= all.Length) return "";
        var w = all[index];
        return $"{w.Name} | Power: {w.Power / 100f:0.0} | Capacity: {w.Capacity} | Firing speed: {w.Interval:0.00} s | Reload: {w.Reload:0.00} s";
    }
}
