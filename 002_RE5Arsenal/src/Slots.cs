/*
 * Holds the constants and tables for an inventory grid. It works out the grid's shown size from a
 * case's width and height, and turns slot entries into a text ledger and back. It also lists
 * rectangles and icon grid cells used to draw a HUD. Write and Read are a pair: Write emits seven
 * '|'-separated fields per entry joined by ';', and Read accepts six or seven fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RE5Arsenal;

/// <summary>Pure-data bits shared by the runtime.</summary>
public static class Slots
{
    public const int Rows = 3;

    public const string Mark = "re5gameplay.slots";

    public const string Stash = "re5gameplay.resting:";

    public const string Fresh = "re5gameplay.fresh";

    public const string HudArchive = "GameResource_e";

    public const float CursorFrame = 0.73717946f;

    public const int IconCell = 102;

    /// <summary>
    /// Adds extra columns to the three base ones by width: 15 or more gives 6, 14 gives 5, 12 or 13
    /// gives 4, and anything below 12 gives 3.
    /// </summary>
    public static int Columns(int caseWidth) => Rows + (caseWidth >= 15 ? 3 : caseWidth >= 14 ? 2 : caseWidth >= 12 ? 1 : 0);

    /// <summary>
    /// Widths below 10 pass through unchanged, so 8 shows 8 columns, while 12 goes through Columns
    /// and shows 4.
    /// </summary>
    public static int ShownColumns(int width) =>
        width < 10 ? width : Columns(width);

    /// <summary>
    /// Heights below 6 pass through unchanged, and any larger height is capped at Rows, so 9 shows
    /// 3.
    /// </summary>
    public static int ShownRows(int height) =>
        height < 6 ? height : Rows;

    public static string Write(IEnumerable<(string item, int quantity, int col, int row, bool rotated, bool locked, bool thermalScope)> items)
    {
        List<string> ledger = [];
        // Numbers use the invariant culture so the ledger parses the same under any locale, and
        // flags are written as "1" or "0".
        foreach ((string slotItem, int slotQuantity, int slotCol, int slotRow, bool rotated, bool locked, bool thermalScope) in items) { ledger.Add(string.Join('|',
            slotItem,
            slotQuantity.ToString(CultureInfo.InvariantCulture),
            slotCol.ToString(CultureInfo.InvariantCulture),
            slotRow.ToString(CultureInfo.InvariantCulture),
            rotated ? "1" : "0",
            locked ? "1" : "0",
            thermalScope ? "1" : "0")); }
        // An empty input gives an empty string, and one handgun-ammo entry of 50 at column 0, row
        // 1 with no flags gives "Handgun ammo|50|0|1|0|0|0".
        return string.Join(';', ledger);
    }

    public static List<(string item, int quantity, int col, int row, bool rotated, bool locked, bool thermalScope)> Read(string? text)
    {
        List<(string, int, int, int, bool, bool, bool)> parsed = [];
        // A null text is read as empty, and an empty text splits into one empty entry that fails
        // the field count, so the result is an empty list.
        foreach (string entry in (text ?? "").Split(';'))
        {
            string[] fields = entry.Split('|');
            // Entries with the wrong field count, an empty name, a quantity of zero or less, or an
            // unparsable column or row are dropped silently. Six-field entries read the thermal
            // scope as false.
            if ((fields.Length == 6 || fields.Length == 7)
                && fields[0].Length > 0
                && int.TryParse(fields[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int quantity)
                && quantity > 0
                && int.TryParse(fields[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int col)
                && int.TryParse(fields[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out int row))
                parsed.Add((fields[0], quantity, col, row, fields[4] == "1", fields[5] == "1", fields.Length == 7 && fields[6] == "1"));
        }
        // Columns and rows are not range-checked, and any flag text other than "1" reads as false.
        return parsed;
    }

    /// <summary>
    /// Pairs a short name with an entry path.
    /// </summary>
    public static readonly (string Name, string Entry)[] HudTextures =
    {
        ("items", "id\\jpn\\cockpit\\cp05_360_NOMIP_BM"),
        ("frames", "id\\jpn\\cockpit\\cp02_360_NOMIP_BM"),
        ("labels", "id\\eng\\cockpit\\cp03_360_NOMIP_BM"),
    };

    /// <summary>
    /// Each rectangle is x, y, width and height.
    /// </summary>
    public static readonly (int x, int y, int w, int h) SlotEdge = (375, 338, 112, 112);
    public static readonly (int x, int y, int w, int h) Cursor = (205, 345, 156, 157);
    public static readonly (int x, int y, int w, int h) NameBar = (682, 320, 150, 34);
    public static readonly (int x, int y, int w, int h) Equipped = (451, 84, 22, 27);

    /// <summary>
    /// Both digit tables hold ten rectangles, one for each index 0 through 9.
    /// </summary>
    public static readonly (int x, int y, int w, int h)[] OrangeDigits =
    {
        (267, 2, 23, 52), (306, 2, 18, 52), (340, 2, 21, 52), (376, 2, 21, 52), (411, 2, 22, 52),
        (267, 61, 23, 52), (303, 61, 23, 52), (341, 61, 19, 52), (376, 61, 21, 52), (411, 61, 23, 52),
    };
    public static readonly (int x, int y, int w, int h)[] WhiteDigits =
    {
        (100, 213, 17, 28), (7, 181, 12, 28), (29, 181, 17, 28), (53, 181, 17, 28), (76, 181, 17, 28),
        (101, 181, 16, 28), (5, 213, 17, 28), (29, 213, 18, 28), (52, 213, 18, 28), (77, 213, 17, 28),
    };
    public static readonly (int x, int y, int w, int h) Infinity = (123, 216, 46, 19);

    /// <summary>
    /// Maps an item name to a row and column in an icon grid. "Samurai Edge" and "Samurai Edge
    /// (Barry)" share the same cell.
    /// </summary>
    public static readonly (string kind, int row, int column)[] Icons =
    {
        ("M92F", 0, 4), ("H&K P8", 0, 8), ("SIG P226", 1, 8), ("M93R", 5, 1), ("Ithaca M37", 0, 5),
        ("M3", 3, 8), ("Jail Breaker", 1, 9), ("Hydra", 3, 9), ("VZ61", 2, 8), ("H&K MP5", 2, 9),
        ("AK-74", 6, 8), ("SIG 556", 0, 6), ("S75", 0, 7), ("Dragunov SVD", 5, 9), ("H&K PSG-1", 4, 8),
        ("S&W M29", 1, 6), ("L. Hawk", 5, 8), ("S&W M500", 4, 9), ("Gatling Gun", 2, 6), ("RPG-7 NVS", 7, 7),
        ("Grenade Launcher", 1, 7), ("Px4", 0, 9), ("Samurai Edge", 6, 9), ("Samurai Edge (Barry)", 6, 9),
        ("Longbow", 1, 5), ("Flamethrower", 7, 5), ("L.T.D.", 7, 4), ("Stun Rod", 7, 6),
        ("Proximity Bomb", 4, 3), ("Explosive rounds", 3, 4), ("Acid rounds", 3, 5), ("Nitrogen rounds", 3, 6), ("Flame rounds", 7, 8), ("Flash rounds", 7, 9), ("Electric rounds", 8, 1),
        ("Handgun ammo", 0, 0), ("Rifle ammo", 0, 1), ("TMP ammo", 0, 2), ("Shotgun shells", 0, 3), ("Magnum ammo", 2, 7),
        ("First aid spray", 1, 1), ("Green herb", 15, 5), ("Red herb", 15, 6), ("Mixed herbs (G+G)", 4, 4), ("Mixed herbs", 4, 7),
        ("Hand grenade", 2, 1), ("Flash grenade", 2, 2), ("Incendiary grenade", 2, 3),
        ("Chicken egg", 8, 6), ("Brown chicken egg", 8, 7), ("Gold chicken egg", 8, 8),
    };

    /// <summary>
    /// Gives a second cell for each of the six round types that also appear in Icons with a
    /// different cell.
    /// </summary>
    public static readonly (string launcher, int row, int column)[] LauncherIcons =
    {
        ("Explosive rounds", 1, 2), ("Acid rounds", 1, 3), ("Nitrogen rounds", 2, 0),
        ("Flame rounds", 2, 5), ("Flash rounds", 3, 2), ("Electric rounds", 3, 7),
    };
}
