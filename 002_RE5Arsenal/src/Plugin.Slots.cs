/*
 * Moves a player's Loadout between a free-form case layout and a fixed-slot layout, and draws the
 * slot layout over the game's native inventory menu. Items that do not fit are written as text
 * into one "re5gameplay.resting:" entry of SeenPickups, and Aside, SetAside and TakeBack read and
 * rewrite it so they can come back later. On the host, WatchCharacters checks every player at most
 * twice a second, then calls Change, GiveStarter or TakeBack and replies to that player.
 * SlotScreen swaps the menu's grid cells for slot cells, then DressSlots puts sprites, digit art,
 * markers and labels on them. Once any artwork step fails, the shared slotArtBroken flag makes
 * later screens use plain cells and text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using RE4Company;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace RE5Arsenal
{
    public sealed partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Stretches the graphic over the part of its parent between the anchor corners min and
        /// max, with zero offsets, so it resizes with the parent; min (0.08, 0.08) and max (0.92,
        /// 0.92) leave an 8% margin on every side.
        /// </summary>
        static T Fill<T>(T graphic, Vector2 min, Vector2 max) where T : UnityEngine.UI.Graphic
        {
            var r = graphic.rectTransform;
            r.anchorMin = min; r.anchorMax = max;
            r.pivot = new Vector2(0.5f, 0.5f);
            r.offsetMin = Vector2.zero; r.offsetMax = Vector2.zero;
            return graphic;
        }

        static UnityEngine.UI.Image Picture(Transform parent, Sprite sprite,
            Vector2 min, Vector2 max, Color? color = null)
        {
            // Tints white unless a colour is given; preserveAspect letterboxes the sprite inside
            // the stretched area instead of distorting it.
            var image = Fill(UiArt.Image(parent, null, 0f, 0f, 1f, 1f, color ?? Color.white),
                min, max);
            image.sprite = sprite;
            image.preserveAspect = true;
            return image;
        }

        /// <summary>
        /// Rebuilds the whole layout: the slots marker is set or cleared first, Items is emptied,
        /// and each old item is placed again in a chosen order. Non-native items that find no room
        /// join the kept-aside list; native items that find no room are left out of Items and are
        /// not kept.
        /// </summary>
        internal static void Change(Loadout inventory, bool slots)
        {
            var seen = inventory.SeenPickups ??= new List<string>();
            seen.RemoveAll(s => s == "re5gameplay.slots");
            if (slots) seen.Add("re5gameplay.slots");
            var previous = inventory.Items;
            inventory.Items = new List<CaseItem>();
            foreach (var item in previous)
                Mark(item, slots);
            // Slot mode keeps reading order, row by row, then by column. Case mode places the
            // largest area first, so a 2x3 item (area 6) goes in before a 1x2 item (area 2), which
            // leaves fewer gaps.
            var order = slots
                ? previous.OrderBy(i => i.Y).ThenBy(i => i.X).ToList()
                : previous.OrderByDescending(i => i.Size.width * i.Size.height).ToList();
            // Starts from the entries already set aside, so earlier leftovers are not lost.
            var kept = Aside(inventory);
            foreach (var item in order.ToList())
            {
                // Every item is placed again in its unrotated orientation.
                item.Rotated = false;
                if (inventory.Place(item)) inventory.Items.Add(item);
                else if (!item.IsNative) kept.Add((item.Kind, item.Count, 0, 0, false, item.Locked, item.ThermalScope));
            }
            // The list is written out before TakeBack, because TakeBack reads it back and may fit
            // older leftovers into space the new layout left free.
            SetAside(inventory, kept);
            TakeBack(inventory);
            if (!inventory.Owns(inventory.Weapon))
            {
                // Falls back to the first weapon in WeaponSpec.All that is still carried; if none
                // is carried, Weapon is left as it was.
                int first = Array.FindIndex(WeaponSpec.All, w => inventory.Count(w.Name) > 0);
                if (first >= 0) inventory.Weapon = first;
            }
            if (inventory.Grenade.Length > 0 && inventory.Count(inventory.Grenade) == 0)
                inventory.Grenade = "";
        }

        /// <summary>
        /// Swaps a carried non-native Handgun for an M92F. It returns false if M92F is not a known
        /// weapon or is already owned. The Handgun is removed before Add so its space is free, and
        /// it is put back if Add fails. On success the M92F is fully loaded, the Handgun's loaded
        /// count is zeroed, and the M92F is equipped if the Handgun was equipped or the current
        /// weapon is no longer owned.
        /// </summary>
        static bool GiveStarter(Loadout inventory)
        {
            int handgun = Array.FindIndex(WeaponSpec.All, w => w.Name == "Handgun");
            int starter = Array.FindIndex(WeaponSpec.All, w => w.Name == "M92F");
            if (starter < 0 || inventory.Owns(starter)) return false;
            var held = inventory.Items.FirstOrDefault(i => !i.IsNative && i.Kind == "Handgun");
            if (held != null) inventory.Items.Remove(held);
            if (!inventory.Add("M92F", 1))
            {
                if (held != null) inventory.Items.Add(held);
                return false;
            }
            inventory.Loaded[starter] = inventory.Capacity(starter);
            if (held != null && handgun >= 0) inventory.Loaded[handgun] = 0;
            if (inventory.Weapon == handgun || !inventory.Owns(inventory.Weapon))
                inventory.Weapon = starter;
            return true;
        }

        /// <summary>
        /// Parses the first resting entry, or returns an empty list when there is none or
        /// SeenPickups is null. As used here, Item1 is the kind, Item2 the count, Item6 locked and
        /// Item7 thermal scope; Change writes the middle three as 0, 0 and false.
        /// </summary>
        static List<(string, int, int, int, bool, bool, bool)> Aside(Loadout inventory)
        {
            string entry = inventory.SeenPickups?.FirstOrDefault(s => s.StartsWith("re5gameplay.resting:", StringComparison.Ordinal));
            return entry != null ? Slots.Read(entry.Substring("re5gameplay.resting:".Length)) : new List<(string, int, int, int, bool, bool, bool)>();
        }

        /// <summary>
        /// Removes every resting entry and writes a new one only when items remain, so an empty
        /// list leaves no entry behind.
        /// </summary>
        static void SetAside(Loadout inventory, List<(string, int, int, int, bool, bool, bool)> items)
        {
            var seen = inventory.SeenPickups ??= new List<string>();
            seen.RemoveAll(s => s.StartsWith("re5gameplay.resting:", StringComparison.Ordinal));
            if (items.Count > 0) seen.Add("re5gameplay.resting:" + Slots.Write(items));
        }

        /// <summary>
        /// Keeps the player name on one line and cuts it with an ellipsis; raycastTarget off lets
        /// clicks pass through to the slots.
        /// </summary>
        static void NameLabel(TextMeshProUGUI label)
        {
            label.alignment = TextAlignmentOptions.BottomLeft;
            label.enableWordWrapping = false;
            label.overflowMode = TextOverflowModes.Ellipsis;
            label.color = new Color(0.93f, 0.93f, 0.88f);
            label.outlineWidth = 0.25f;
            label.raycastTarget = false;
        }

        /// <summary>
        /// Pins the label to the slot's bottom-left corner, 3 by 1 pixels in, in a 40 by 20 box.
        /// </summary>
        static void Count(TextMeshProUGUI label, Color color)
        {
            var r = label.rectTransform;
            r.anchorMin = Vector2.zero; r.anchorMax = Vector2.zero;
            r.pivot = Vector2.zero;
            r.anchoredPosition = new Vector2(3f, 1f);
            r.sizeDelta = new Vector2(40, 20);
            label.alignment = TextAlignmentOptions.BottomLeft;
            label.fontSize = 15;
            label.color = color;
            label.outlineWidth = 0.25f;
            label.outlineColor = new Color32(0, 0, 0, 220);
        }

        /// <summary>
        /// Builds the text from sprite glyphs, right to left, starting at 95% of the slot's width.
        /// Any character other than a digit or '∞' has no glyph, so the method returns false, but
        /// glyphs already added for characters to its right stay in place. Glyph height is a
        /// fraction of the slot: 0.2 for '∞', 0.36 for loaded rounds and 0.28 for counts. Width
        /// keeps the glyph's ratio, so a 20x40 loaded digit is 0.18 wide. Each step moves left by
        /// 90% of that width, so neighbouring glyphs overlap slightly.
        /// </summary>
        static bool Digits(Transform slot, string text, bool loaded)
        {
            if (slotArtBroken || String.IsNullOrEmpty(text)) return false;
            float rightEdge = 0.95f;
            for (int at = text.Length - 1; at >= 0; at--)
            {
                char ch = text[at];
                var (x, y, w, h) = ch == '∞' ? Slots.Infinity
                    : ch >= '0' && ch <= '9' ? (loaded ? Slots.OrangeDigits : Slots.WhiteDigits)[ch - '0'] : default;
                var sprite = w > 0 ? Hud("labels", x, y, w, h) : null;
                if (sprite == null) return false;
                float height = ch == '∞' ? 0.2f : loaded ? 0.36f : 0.28f;
                float width = height * w / h;
                var picture = Fill(UiArt.Image(slot, null, 0f, 0f, 1f, 1f, Color.white),
                    new Vector2(rightEdge - width, 0.05f), new Vector2(rightEdge, 0.05f + height));
                picture.sprite = sprite;
                picture.preserveAspect = true;
                picture.raycastTarget = false;
                rightEdge -= width * 0.9f;
            }
            return true;
        }

        /// <summary>
        /// Runs only when localSlots is set. It destroys the menu's own grid cells and adds Rows ×
        /// columns cells of size 1x1 to the menu's piece list. Each cell is moved to the front of
        /// the child order so it draws behind the items. Without the frame sprite, an outline on
        /// the darker backing stands in for the edge. DressSlots runs only when the frame sprite
        /// loaded, and any exception leaves the screen half-built with only a warning.
        /// </summary>
        static void SlotScreen(NativeMenus __instance, Controller c)
        {
            if (!localSlots) return;
            try
            {
                var grid = (List<(RectTransform, float, float, float, float)>)menuGrid.GetValue(__instance);
                foreach (var cell in grid)
                    Object.Destroy(cell.Item1.gameObject);
                grid.Clear();
                var pieces = (List<(RectTransform, int, int, int, int)>)menuPieces.GetValue(__instance);
                var board = (RectTransform)menuRoot.GetValue(__instance);
                int columns = Slots.Columns(c.State.CaseWidth);
                Sprite edge = slotArtBroken ? null
                    : Hud("frames", Slots.SlotEdge.x, Slots.SlotEdge.y, Slots.SlotEdge.w, Slots.SlotEdge.h);
                for (int row = 0; row < Slots.Rows; row++)
                {
                    for (int column = 0; column < columns; column++)
                    {
                        var slot = UiArt.Rect("RE5 slot", board, 0f, 0f, 1f, 1f);
                        slot.SetAsFirstSibling();
                        var back = UiArt.Image(slot, null, 0f, 0f, 1f, 1f,
                            new Color(0.03f, 0.04f, 0.04f, edge != null ? 0.72f : 0.82f));
                        back.rectTransform.anchorMin = Vector2.zero;
                        back.rectTransform.anchorMax = Vector2.one;
                        back.rectTransform.offsetMin = new Vector2(2f, 2f);
                        back.rectTransform.offsetMax = new Vector2(-2f, -2f);
                        if (edge != null)
                            Fill(UiArt.Image(slot, null, 0f, 0f, 1f, 1f, new Color(0.86f, 0.9f, 0.86f, 0.95f)),
                                Vector2.zero, Vector2.one).sprite = edge;
                        else
                            back.gameObject.AddComponent<UnityEngine.UI.Outline>().effectColor = new Color(0.62f, 0.68f, 0.6f, 0.7f);
                        pieces.Add((slot, column, row, 1, 1));
                    }
                }
                if (edge != null) DressSlots(__instance, c, pieces, board, columns);
            }
            catch (Exception ex)
            {
                log.LogWarning("RE5 inventory screen not dressed: " + ex.Message);
            }
        }

        /// <summary>
        /// Looks up the menu fields by reflection once and caches them; a missing field throws into
        /// the catch below. The catch sets slotArtBroken, and from then on SlotScreen finds no edge
        /// sprite and never calls this method again.
        /// </summary>
        static void DressSlots(NativeMenus menu, Controller c, List<(RectTransform, int, int, int, int)> pieces,
            RectTransform board, int columns)
        {
            try
            {
                menuMeshes ??= AccessTools.Field(typeof(NativeMenus), "itemMeshes")
                    ?? throw new MissingFieldException("NativeMenus", "itemMeshes");
                menuSelected ??= AccessTools.Field(typeof(NativeMenus), "selected")
                    ?? throw new MissingFieldException("NativeMenus", "selected");
                menuCaption ??= AccessTools.Field(typeof(NativeMenus), "caseCaption")
                    ?? throw new MissingFieldException("NativeMenus", "caseCaption");
                meshRoot ??= AccessTools.Field(typeof(InventoryImage), "root")
                    ?? throw new MissingFieldException("InventoryImage", "root");
                var inventory = c.State;
                var meshes = (List<(InventoryImage, CaseItem)>)menuMeshes.GetValue(menu);
                int selected = (int)menuSelected.GetValue(menu);
                // An out-of-range selection gives no chosen item, so no cursor is drawn.
                var chosen = selected >= 0 && selected < inventory.Items.Count ? inventory.Items[selected] : null;
                var cursor = Hud("frames", Slots.Cursor.x, Slots.Cursor.y, Slots.Cursor.w, Slots.Cursor.h);
                var equipped = Hud("labels", Slots.Equipped.x, Slots.Equipped.y, Slots.Equipped.w, Slots.Equipped.h);
                // Walks backwards because meshes.RemoveAt happens inside the loop.
                for (int at = meshes.Count - 1; at >= 0; at--)
                {
                    var (mesh, item) = meshes[at];
                    if (item.IsNative) continue;
                    var root = (RectTransform)meshRoot.GetValue(mesh);
                    var slot = root.parent;
                    // Removes sprite-less images, the plain backings; Unity defers Destroy to the
                    // end of the frame, so the loop over children still finishes.
                    foreach (Transform child in slot)
                    {
                        var plain = child.GetComponent<UnityEngine.UI.Image>();
                        if (plain != null && plain.sprite == null)
                            Object.Destroy(child.gameObject);
                    }
                    // An icon found through SeenPickups wins; the item's bundled file is used only
                    // as a fallback.
                    object art = Icon(inventory.SeenPickups, item.Kind);
                    if (art == null)
                    {
                        string file = UiArt.Item(item.Kind);
                        art = file != null ? UiArt.Sprite(file) : null;
                    }
                    var sprite = (Sprite)art;
                    // The 3D mesh is disposed and dropped only when a sprite replaces it;
                    // otherwise the mesh stays and only the labels change.
                    if (sprite != null)
                    {
                        mesh.Dispose();
                        Object.Destroy(root.gameObject);
                        meshes.RemoveAt(at);
                        Picture(slot, sprite, new Vector2(0.08f, 0.08f), new Vector2(0.92f, 0.92f))
                            .transform.SetAsFirstSibling();
                    }
                    // A count drawn in glyphs hides its text label; otherwise the text is restyled
                    // as a white bottom-left count.
                    foreach (var label in slot.GetComponentsInChildren<TextMeshProUGUI>())
                    {
                        if (Digits(slot, label.text.Trim(), false)) label.enabled = false;
                        else Count(label, Color.white);
                    }
                    // Guns with infinite or unlimited ammo show '∞'; others show their loaded
                    // count in orange glyphs, or in green text if the glyphs cannot be drawn.
                    int gun = Array.FindIndex(WeaponSpec.All, w => w.Name == item.Kind);
                    if (gun >= 0 && gun < inventory.Loaded.Length
                        && (WeaponSpec.All[gun].Infinite || inventory.Unlimited(gun)))
                        Digits(slot, "∞", true);
                    else if (gun >= 0 && gun < inventory.Loaded.Length
                        && !Digits(slot, inventory.Loaded[gun].ToString(), true))
                        Count(UiArt.Text(slot, inventory.Loaded[gun].ToString(), 0f, 0f, 40f, 20f, 15),
                            new Color(0.45f, 0.95f, 0.4f));
                    if (gun >= 0 && gun == inventory.Weapon && equipped != null)
                        Picture(slot, equipped, new Vector2(0.7f, 0.62f), new Vector2(0.97f, 0.97f));
                    if (item == chosen && cursor != null)
                    {
                        // The cursor reaches past the slot by this fraction on every side, about
                        // 1.36 slot widths in all, and is stretched rather than letterboxed.
                        float overhang = 0.17826092f;
                        Picture(slot, cursor, new Vector2(-overhang, -overhang), new Vector2(1f + overhang, 1f + overhang),
                            new Color(1f, 0.97f, 0.88f)).preserveAspect = false;
                    }
                }
                // Row -1 puts the name strip above the grid, spanning every column.
                string playerName = Controller.Player?.playerUsername;
                if (!String.IsNullOrEmpty(playerName))
                {
                    var strip = UiArt.Rect("RE5 player name", board, 0f, 0f, 1f, 1f);
                    NameLabel(Fill(UiArt.Text(strip, playerName, 0f, 0f, 1f, 1f, 17),
                        new Vector2(0f, 0.05f), new Vector2(1f, 0.6f)));
                    pieces.Add((strip, 0, -1, columns, 1));
                }
                // The menu's own caption is moved onto the name-bar plate, which sits in row 3;
                // the kept-aside note takes row 4.
                var bar = Hud("frames", Slots.NameBar.x, Slots.NameBar.y, Slots.NameBar.w, Slots.NameBar.h);
                if (bar != null && menuCaption.GetValue(menu) is TextMeshProUGUI caption)
                {
                    var holder = UiArt.Rect("RE5 item name", board, 0f, 0f, 1f, 1f);
                    var plate = Fill(UiArt.Image(holder, null, 0f, 0f, 1f, 1f, new Color(0.86f, 0.9f, 0.86f, 0.9f)),
                        new Vector2(0f, 0.22f), new Vector2(1f, 0.88f));
                    plate.sprite = bar;
                    caption.rectTransform.SetParent(plate.rectTransform, false);
                    Fill(caption, Vector2.zero, Vector2.one);
                    caption.fontSize = 17;
                    caption.alignment = TextAlignmentOptions.Center;
                    pieces.Add((holder, 0, 3, columns, 1));
                }
                int kept = Aside(inventory).Count;
                if (kept > 0)
                {
                    var note = UiArt.Rect("RE5 kept aside", board, 0f, 0f, 1f, 1f);
                    var text = Fill(UiArt.Text(note, $"{kept} more kept aside: back when a slot is free", 0f, 0f, 1f, 1f, 13),
                        Vector2.zero, new Vector2(1f, 0.9f));
                    text.alignment = TextAlignmentOptions.Top;
                    text.enableWordWrapping = true;
                    text.color = new Color(0.85f, 0.88f, 0.8f);
                    pieces.Add((note, 0, 4, columns, 1));
                }
            }
            catch (Exception ex)
            {
                slotArtBroken = true;
                log.LogWarning("RE5 inventory artwork not used: " + ex);
            }
        }

        /// <summary>
        /// Runs only on a connected host while characterFor is available, and at most once every
        /// 0.5 seconds.
        /// </summary>
        static void WatchCharacters()
        {
            if (characterFor == null || !Session.Host || !Session.Connected
                || Time.time < charactersChecked) return;
            charactersChecked = Time.time + 0.5f;
            try
            {
                // Iterates over a copy of the player table.
                foreach (var player in Session.Instance.Players.ToArray())
                {
                    var motor = findPlayer.Invoke(null, new object[] { player.Key });
                    if (motor == null) continue;
                    if (!(characterFor.Invoke(null, new[] { motor }) is PlayableCharacter who)) continue;
                    // Because of short-circuiting, the fresh marker is removed whenever
                    // SeenPickups exists, even for a character outside Cast, so the starter swap
                    // is tried at most once per marker.
                    if (player.Value.SeenPickups != null
                        && player.Value.SeenPickups.Remove("re5gameplay.fresh")
                        && Cast.All.Any(m => m.Name == who.Name) && GiveStarter(player.Value))
                    {
                        log.LogInfo($"{who.Name} (player {player.Key}): a new game, the M92F in place of the Handgun.");
                        Session.Instance.Reply(player.Key, "", 0, 0f);
                    }
                    // Slots are wanted only for a Cast character whose known count equals
                    // Guns.All.Length; a player with no known entry is not wanted.
                    bool wanted = Cast.All.Any(m => m.Name == who.Name)
                        && known.TryGetValue(player.Key, out int knownCount) && knownCount == Guns.All.Length;
                    // If the layout already matches, the only work is returning leftovers, and the
                    // player gets a reply only if TakeBack changed something.
                    if (wanted == IsSlots(player.Value))
                    {
                        if (TakeBack(player.Value))
                            Session.Instance.Reply(player.Key, "", 0, 0f);
                        continue;
                    }
                    Change(player.Value, wanted);
                    log.LogInfo($"{who.Name} (player {player.Key}): "
                        + $"the same items in the {(wanted ? "RE5 slot inventory" : "RE4 attache case")}"
                        + $", {Aside(player.Value).Count} kept aside.");
                    Session.Instance.Reply(player.Key, "", 0, 0f);
                }
            }
            catch (Exception ex)
            {
                // Any failure clears characterFor, which stops all later switching; InnerException
                // unwraps errors thrown inside the reflected calls.
                characterFor = null;
                log.LogError("RE5 inventory switching stopped: " + (ex.InnerException ?? ex));
            }
        }

        /// <summary>
        /// Tries to put each set-aside row back into the inventory, marked for its current layout.
        /// A weapon that is already carried is dropped rather than kept as a second copy, and this
        /// counts as a change. Rows that still do not fit stay aside. The list is rewritten only
        /// when something changed, and the result tells the caller whether to send a reply.
        /// </summary>
        static bool TakeBack(Loadout inventory)
        {
            var items = Aside(inventory);
            if (items.Count == 0) return false;
            bool slots = IsSlots(inventory);
            bool changed = false;
            var left = new List<(string, int, int, int, bool, bool, bool)>();
            foreach (var row in items)
            {
                if (Array.Exists(WeaponSpec.All, w => w.Name == row.Item1)
                    && inventory.Count(row.Item1) > 0)
                {
                    changed = true;
                    log.LogInfo(row.Item1 + " kept aside is the one already carried; the second one is dropped.");
                    continue;
                }
                var held = new CaseItem(row.Item1, row.Item2) { Locked = row.Item6, ThermalScope = row.Item7 };
                Mark(held, slots);
                if (inventory.Place(held)) { inventory.Items.Add(held); changed = true; }
                else left.Add(row);
            }
            if (changed) SetAside(inventory, left);
            return changed;
        }
    }
}
