/*
 * Holds the plugin's shared static state, keyed by ints, ulong ids, strings and Re4Rig instances,
 * along with fixed pose offsets and small pose types, and draws the partner inventory panel.
 * DrawPartner rebuilds the partner grid from partner whenever partnerText or partnerPick changes,
 * and fills partnerSlots, partnerButtons and partnerLabel. PartnerBesideYours then moves those
 * pieces next to the native slots of partnerMenu, so it does nothing until DrawPartner has run.
 * Clicking a cell changes partnerPick and redraws at once, and the two buttons send request and
 * give calls through Session. An exception in either method sets tradeBroken, which stops later
 * placement.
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
using UnityEngine.Events;
using UnityEngine.UI;

namespace RE5Arsenal;

public sealed partial class Plugin : BaseUnityPlugin
{
    private static readonly Dictionary<string, WeaponSpec> rows = [];

    private static readonly Dictionary<string, PlayableCharacter> people = [];

    private static readonly Dictionary<string, int> standIns = [];

    private static readonly HashSet<string> brokenBodies = [];

    /// <summary>
    /// Pairs a blend weight with a snapshot of bones, each stored with a position and a rotation.
    /// </summary>
    private sealed class LetGo
    {
        public float Weight;

        public (Transform Bone, Vector3 At, Quaternion Pose)[] Arm;
    }

    private static readonly Dictionary<int, Vector3> fists = [];

    private static readonly Dictionary<int, Vector3> fistBacks = [];

    private static readonly HashSet<int> hip = [];

    /// <summary>
    /// Five-float pose of position, yaw and rise. The operators work component by component and
    /// never clamp, while Lerp goes through Mathf.Lerp, which clamps t to 0..1, so a + (b - a) * t
    /// matches Lerp only for t inside that range.
    /// </summary>
    private readonly struct RodPose
    {
        public readonly float X, Y, Z, Yaw, Rise;

        public RodPose(float x, float y, float z, float yaw, float rise)
        {
            X = x;
            Y = y;
            Z = z;
            Yaw = yaw;
            Rise = rise;
        }

        public static RodPose Lerp(RodPose a, RodPose b, float t) =>
            new(Mathf.Lerp(a.X, b.X, t), Mathf.Lerp(a.Y, b.Y, t), Mathf.Lerp(a.Z, b.Z, t), Mathf.Lerp(a.Yaw, b.Yaw, t), Mathf.Lerp(a.Rise, b.Rise, t));

        public static RodPose operator +(RodPose a, RodPose b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.Yaw + b.Yaw, a.Rise + b.Rise);

        public static RodPose operator -(RodPose a, RodPose b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.Yaw - b.Yaw, a.Rise - b.Rise);

        public static RodPose operator *(RodPose a, float k) => new(a.X * k, a.Y * k, a.Z * k, a.Yaw * k, a.Rise * k);
    }

    private static readonly RodPose RodHold = new(0f, 0f, 0f, 10f, -50f);

    /// <summary>
    /// Spelled out as UnityEngine.Vector3, which is the same type as the plain Vector3 used here,
    /// unlike the System.Numerics.Vector3 fields further down.
    /// </summary>
    private static readonly UnityEngine.Vector3 RodHang = new(0.06f, -0.86f, 0.04f);

    private static readonly UnityEngine.Vector3 RelaxedElbow = new(0.15f, -0.3f, -1f);

    private static readonly UnityEngine.Vector3 ActiveElbow = new(0.6f, -1f, -0.3f);

    private static readonly RodPose RodGuard = new(0f, 0f, 0f, 28f, 58f);

    private static readonly Vector3 RodReady = new(0.22f, -0.4f, 0.34f);

    private static readonly Vector3 GuardElbow = new(0.3f, -1f, -0.45f);

    /// <summary>
    /// Keyframes in ascending T from 0.20 to 0.66. Yaw sweeps from 100 through 0 at 0.42 down to
    /// -115 while X crosses from 0.55 to -0.35, so entries must stay in T order.
    /// </summary>
    private static readonly (float T, RodPose P)[] RodSwing =
    [
        (0.20f, new RodPose(0.55f, -0.05f, 0.25f, 100f, 40f)),
        (0.32f, new RodPose(0.55f, -0.35f, 0.55f, 70f, 5f)),
        (0.42f, new RodPose(0.10f, -0.40f, 0.85f, 0f, 0f)),
        (0.52f, new RodPose(-0.40f, -0.40f, 0.65f, -70f, -5f)),
        (0.66f, new RodPose(-0.35f, -0.70f, 0.40f, -115f, -35f)),
    ];

    private static readonly Dictionary<Re4Rig, RodBody> rodBodies = [];

    private static readonly Dictionary<Re4Rig, float> rodGuard = [];

    /// <summary>
    /// Keyed by bool, so it can hold at most two entries.
    /// </summary>
    private static readonly HashSet<bool> rodLogged = [];

    private sealed class RodBody
    {
        public bool Swing;

        public Vector3[] P, FromP;

        public Quaternion[] R, FromR;

        /// <summary>
        /// Frame and At start at -9, below any frame count or time Unity reports, so they can't
        /// equal a real one.
        /// </summary>
        public int Frame = -9;

        public float At = -9f;
    }

    private static readonly Vector3 LeftGuard = new(0.36f, -0.46f, 0.44f);

    private static readonly Vector3 LeftFistBar = new(0f, 0f, -1f);

    /// <summary>
    /// Starts at -1, outside any list index, as do longbow, burner, gatling, flame, bomb, rod,
    /// nightScope, rpgIndex and ltd.
    /// </summary>
    private static int carried = -1;

    private static readonly Dictionary<int, bool> carries = [];

    /// <summary>
    /// System.Numerics.Vector3 is a separate type from UnityEngine's with no implicit conversion,
    /// so these values, like those in holds, must be converted before they meet Unity transforms.
    /// </summary>
    private static readonly Dictionary<int, System.Numerics.Vector3> gripShifts = [];

    private static readonly HashSet<(int, bool)> carryLogged = [];

    private static readonly Vector3 HipGrip = new(0.22f, -0.78f, -0.14f);

    private static readonly Dictionary<Re4Rig, float> carryAim = [];

    private static readonly Dictionary<Re4Rig, float> discReady = [];

    private static readonly Vector3 DiscHang = new(0.12f, -0.8f, 0.02f);

    private static readonly Vector3 DiscFront = new(0f, -0.62f, 0.55f);

    private static readonly Vector3 DiscLow = new(0f, -0.8f, 0.62f);

    private static readonly Dictionary<Re4Rig, float> discCrouch = [];

    private static int longbow = -1;

    private static readonly List<(GameObject Weapon, Transform Holder, Transform Arrow, LineRenderer Line)> bows = [];

    private static readonly Dictionary<int, (int rounds, int last)> bursts = [];

    private static readonly Dictionary<ulong, (float start, float stamp)> pulls = [];

    private static readonly Dictionary<int, (float Angle, int Rounds)> kicks = [];

    private static readonly Dictionary<float, int> kickRounds = [];

    private static readonly Dictionary<ulong, float> nextCall = [];

    private static readonly HashSet<string> callers = [];

    private static int burner = -1;

    private static readonly HashSet<int> charged = [];

    private static readonly Dictionary<EnemyAI, (ulong Client, float Until, float Next, float Reported)> burning = [];

    private static readonly Dictionary<ulong, (ParticleSystem System, float At)> fires = [];

    private static readonly Dictionary<Re4Rig, float> onGun = [];

    /// <summary>
    /// Two runs of six indices, 12 to 17 and 6 to 11, with no index shared between the arms.
    /// </summary>
    private static readonly int[] LeftArm = [12, 13, 14, 15, 16, 17];

    private static readonly int[] RightArm = [6, 7, 8, 9, 10, 11];

    /// <summary>
    /// Holds three clips plus, for each ulong id, a triple of audio sources; On is a separate set
    /// of ids.
    /// </summary>
    private sealed class Loop
    {
        public int Weapon;

        public AudioClip Start, Hum, Stop;

        public readonly Dictionary<ulong, (AudioSource, AudioSource, AudioSource)> Sources = [];

        public readonly HashSet<ulong> On = [];
    }

    private static readonly List<Loop> loops = [];

    private static readonly List<(AudioSource, float, float)> fades = [];

    private static readonly List<(AudioSource, float, float)> pendingHums = [];

    private static readonly Dictionary<ulong, float> lastShot = [];

    private static int gatling = -1;

    private static float spunSince = -1f;

    private static readonly List<(GameObject Gun, Transform Pivot, float Speed)> spinners = [];

    private static readonly Dictionary<int, string> motions = [];

    private static readonly Dictionary<int, (string Right, string Left, string Wrap, string Clasp)> weaponHands = [];

    private static readonly HashSet<int> clasps = [];

    private static readonly Dictionary<string, string[]> leftHands = [];

    private static readonly Dictionary<int, (GameObject Glove, int Grip)> clasped = [];

    private static readonly HashSet<int> wraps = [];

    private static readonly HashSet<int> steady = [];

    private static readonly Dictionary<int, System.Numerics.Vector3> holds = [];

    private static readonly Dictionary<int, int> scopes = [];

    private static readonly HashSet<int> reloadSounds = [];

    private static readonly Dictionary<int, float> tops = [];

    private static readonly HashSet<(int, bool)> viewsReported = [];

    private static int flame = -1;

    private static readonly List<(GameObject Gun, ParticleSystem Fire)> jets = [];

    private static int bomb = -1;

    private static readonly List<object> laid = [];

    private static readonly List<GameObject> discs = [];

    private static int rod = -1;

    private static readonly List<(GameObject Knife, GameObject Rod)> knives = [];

    /// <summary>
    /// Starts at -10, below any Time value Unity reports; lockToldAt starts the same way.
    /// </summary>
    private static float rodSwungAt = -10f;

    private static readonly Dictionary<ulong, int> known = [];

    private static readonly Dictionary<int, Vector3> dots = [];

    private static readonly Dictionary<int, Vector2> openings = [];

    private static readonly Dictionary<string, string> scopeArt = [];

    private static int nightScope = -1;

    private static readonly Dictionary<int, float> statures = [];

    private static readonly Dictionary<int, float> toResize = [];

    private static readonly UnityEngine.Vector3 KnifeHandle = new(-0.095f, -0.02f, -0.03f);

    private static readonly UnityEngine.Vector3 KnifeBlade = new(-0.43f, 0f, -0.9f);

    private static readonly UnityEngine.Vector3 RodHandle = new(-0.085f, -0.03f, 0f);

    private static readonly UnityEngine.Vector3 RodAxis = new(0f, 0f, -1f);

    private static readonly Dictionary<int, UnityEngine.Vector2> aimDrops = [];

    private static readonly HashSet<(int, bool, bool)> handsReported = [];

    private static WeaponSpec[] rocketLaunchers = [];

    private static int rpgIndex = -1;

    private static readonly List<(GameObject weapon, SkinnedMeshRenderer hull, Mesh loaded)> rpgs = [];

    private static readonly Dictionary<string, Sprite> grenadeSprites = [];

    private static readonly List<object> aside = [];

    private static readonly Dictionary<string, Sprite> hudSprites = [];

    private static int ltd = -1;

    private static readonly List<(Vector3 Point, ulong Client, int Power, WeaponShot Shot, float When)> strikes = [];

    private static float lockToldAt = -10f;

    private static readonly Color sightRed = new(1f, 0.3f, 0.25f, 0.95f);

    private static readonly int[] AmmoDigits = [11, 10, 23];

    private static readonly Vector2 CircleOffset = new(-3f, -2f);

    private static readonly int[] BallUnits = [26, 48];

    private static readonly HashSet<int> uncounted = [];

    private sealed class Worn
    {
        public GameObject Tanks;

        public LineRenderer Hose;
    }

    private static readonly Dictionary<Re4Rig, Worn> worn = [];
    private static string partnerText = "";
    /// <summary>
    /// Each cell's column and row in the three-wide grid, written by DrawPartner and read back by
    /// PartnerBesideYours to place it.
    /// </summary>
    private static readonly List<(RectTransform Rect, int X, int Y)> partnerSlots = [];
    /// <summary>
    /// Request button first, then Give; PartnerBesideYours stacks them in this order.
    /// </summary>
    private static readonly List<RectTransform> partnerButtons = [];
    private static readonly Harmony Patcher = new("evnonor.re5gameplay");
    private static int[] templates = [];
    private static int[] poses = [];
    /// <summary>
    /// Index into the partner's list of the highlighted cell, or -1 for none.
    /// </summary>
    private static int partnerPick = -1;

    private static void DrawPartner()
    {
        // The key joins partnerText and partnerPick, so the grid is rebuilt only when one of them
        // changes.
        if (partnerRoot == null || partnerShown == partnerText + "#" + partnerPick) return;
        try
        {
            // The key is stored before building, so if building throws, later calls with the same
            // key return early instead of failing again each time.
            partnerShown = partnerText + "#" + partnerPick;
            // Old cells, buttons and label are cleared first, so a null partner leaves an empty
            // panel and PartnerBesideYours has nothing to place.
            foreach (Transform child in partnerRoot) Destroy(child.gameObject);
            partnerSlots.Clear();
            partnerButtons.Clear();
            partnerLabel = null;
            if (partner == null)
            {
                partnerPick = -1;
                return;
            }
            var (who, label, list) = partner.Value;
            // A pick left over from a longer list is dropped, e.g. pick 5 with 4 items becomes -1.
            if (partnerPick >= list.Count) partnerPick = -1;
            var title = UiArt.Text(partnerRoot, label, 0f, 0f, 110f, 20f, localSlots ? 17 : 15);
            NameLabel(title);
            partnerLabel = title.rectTransform;

            // The shelf RE5 puts around itself, and around its own cursor,
            // so wherever the grid sits in your view it reads as your own
            // space rather than a box floating over the game.
            var slotFrame = Hud("frames", Slots.SlotEdge.x, Slots.SlotEdge.y, Slots.SlotEdge.w, Slots.SlotEdge.h);
            var cursor = Hud("frames", Slots.Cursor.x, Slots.Cursor.y, Slots.Cursor.w, Slots.Cursor.h);
            // At most 15 items get cells. rowCount rounds up to whole rows of three with a floor
            // of three rows: n=7 gives (7+2)/3=3, n=10 gives 4, and n=0 still draws 3 empty rows.
            int n = Math.Min(list.Count, 15);
            int rowCount = Math.Max(3, (n + 2) / 3);
            for (int i = 0; i < rowCount * 3; i++)
            {
                // Copied because a for loop shares one i across iterations; a lambda capturing i
                // would see its final value, rowCount*3.
                int cellIndex = i;
                var cell = UiArt.Rect("Partner slot", partnerRoot, (i % 3) * 38f, 22f + i / 3 * 38f, Tile, Tile);
                partnerSlots.Add((cell, i % 3, i / 3));
                // Nearly transparent fill that still serves as the button's target graphic; every
                // cell gets it, but only the first n get a button.
                var hit = cell.gameObject.AddComponent<Image>();
                hit.color = new(0, 0, 0, 0.001f);
                Fill(UiArt.Image(cell, null, 0f, 0f, 1f, 1f, new(0.03f, 0.04f, 0.04f, 0.72f)), new(0.05f, 0.05f), new(0.95f, 0.95f));
                if (slotFrame != null)
                    Fill(UiArt.Image(cell, null, 0f, 0f, 1f, 1f, new(0.86f, 0.9f, 0.86f, 0.95f)), Vector2.zero, Vector2.one).sprite = slotFrame;
                if (i >= n) continue;
                var button = cell.gameObject.AddComponent<Button>();
                button.targetGraphic = hit;
                // Clicking the picked cell clears the pick and any other cell selects it;
                // DrawPartner then rebuilds because the key has changed.
                button.onClick.AddListener(() => { partnerPick = partnerPick == cellIndex ? -1 : cellIndex; DrawPartner(); });
                var entry = list[i];
                // Falls back from Icon to item art, and from that to the display name as text.
                var sprite = Icon(null, entry.Kind) ?? (UiArt.Item(entry.Kind) is { } art ? UiArt.Sprite(art) : null);
                if (sprite != null) Picture(cell, sprite, new(0.08f, 0.08f), new(0.92f, 0.92f));
                else Fill(UiArt.Text(cell, ItemNames.Display(entry.Kind), 0f, 0f, 1f, 1f, 9), Vector2.zero, Vector2.one).alignment = TextAlignmentOptions.Center;
                // Counts show only above one, as text when Digits returns false.
                if (entry.Count > 1 && !Digits(cell, entry.Count.ToString(), false))
                    Count(UiArt.Text(cell, entry.Count.ToString(), 0f, 0f, 30f, 16f, 12), Color.white);
                if (i == partnerPick)
                {
                    // The highlight reaches 18 percent past each edge and ignores raycasts so
                    // clicks still reach the cell's button; without a cursor sprite it is a
                    // translucent tint.
                    var mark = Fill(UiArt.Image(cell, null, 0f, 0f, 1f, 1f, cursor != null ? Color.white : new(1f, 0.84f, 0.54f, 0.35f)), new(-0.18f, -0.18f), new(1.18f, 1.18f));
                    mark.sprite = cursor;
                    mark.raycastTarget = false;
                }
            }
            // Below the last row under the 22-unit title, e.g. three rows put y at 136.
            float y = 22f + rowCount * 38f;
            // Items beyond the first 15 are only counted, e.g. 18 items add "+3 more".
            if (list.Count > n) UiArt.Text(partnerRoot, $"+{list.Count - n} more", 0f, y, 110f, 16f, 12);
            string asking = partnerPick >= 0 ? list[partnerPick].Kind : null;
            // Locked items are shown but can't be requested.
            bool ok = asking != null && !list[partnerPick].Locked;
            // Captured at draw time, like asking, so the request sends the index that was shown.
            int index = partnerPick;
            Action ask = () => Session.Request("re5gameplay.ask", index, default, asking + "|" + who);
            partnerButtons.Add(((Button)menuButton.Invoke(null, [partnerRoot, ok ? "Request " + ItemNames.Display(asking) : "Pick an item to request", 0f, y + 18f, 110f, 26f, ask, ok, null, ok])).GetComponent<RectTransform>());
            var state = Controller.Instance?.State;
            // Selection on the native menu is read by reflection; with no partnerMenu it is -1, so
            // no item is found to give.
            int selected = partnerMenu != null ? (int)menuSelected.GetValue(partnerMenu) : -1;
            var item = state != null && selected >= 0 && selected < state.Items.Count ? state.Items[selected] : null;
            // Native and locked items can't be given; the Give button is still built, with giving
            // passed in along with its label.
            bool giving = item != null && !item.IsNative && !item.Locked;
            string kind = item?.Kind;
            Action give = () => Session.Request(GiveCall, selected, default, kind + "|" + who);
            partnerButtons.Add(((Button)menuButton.Invoke(null, [partnerRoot, giving ? "Give " + ItemNames.Display(kind) : "Select an item to give", 0f, y + 48f, 110f, 26f, give, giving, null, giving])).GetComponent<RectTransform>());
        }
        catch (Exception e)
        {
            // Stops PartnerBesideYours from placing the panel; DrawPartner itself doesn't check
            // this flag.
            tradeBroken = true;
            log.LogWarning("RE5 partner inventory not shown: " + e);
        }
    }

    // The other box sits to the left of RE5's native one, level with its
    // first row, shrunk so its three columns fit in the space beside it.
    private static void PartnerBesideYours(NativeMenus __instance)
    {
        // Runs only for the partner menu in local slots mode, once DrawPartner has built cells and
        // while no failure has been recorded.
        if (!localSlots || partnerRoot == null || partnerSlots.Count == 0 || tradeBroken || __instance != partnerMenu) return;
        try
        {
            // Reads the native pieces by reflection and finds the first slot, its right neighbour
            // and the slot beneath it.
            var pieces = (List<(RectTransform Rt, int X, int Y, int W, int H)>)menuPieces.GetValue(__instance);
            RectTransform cell = null, next = null, below = null;
            foreach (var piece in pieces)
            {
                if (piece.Rt == null || piece.Rt.name != "RE5 slot") continue;
                if (piece.X == 0 && piece.Y == 0) cell = piece.Rt;
                else if (piece.X == 1 && piece.Y == 0) next = piece.Rt;
                else if (piece.X == 0 && piece.Y == 1) below = piece.Rt;
            }
            // All three are needed to measure pitch; a native grid with one column or one row
            // leaves the partner grid where DrawPartner put it.
            if (cell == null || next == null || below == null) return;
            // dx is the column pitch and dy the row pitch, taken positive since rows go down in y.
            float dx = next.anchoredPosition.x - cell.anchoredPosition.x;
            float dy = cell.anchoredPosition.y - below.anchoredPosition.y;
            float half = 0.5f * dx;
            // Fits three columns into the room left of the first slot, less half a column and an
            // 8-unit gap, clamped to 0.3..1; e.g. cell x 100 and dx 40 give (100-20-8)/120 = 0.6.
            float scale = Mathf.Min(1f, Mathf.Max(0.3f, (cell.anchoredPosition.x - half - 8f) / (3f * dx)));
            // Continuing that example, left = 100 - 12 - 72 = 16, so columns land at 16, 40 and
            // 64, and rows shrink by the same 0.6.
            float left = cell.anchoredPosition.x - half * scale - 3f * dx * scale;
            float top = cell.anchoredPosition.y;
            foreach (var s in partnerSlots)
            {
                if (s.Rect == null) continue;
                s.Rect.anchoredPosition = new(left + s.X * dx * scale, top - s.Y * dy * scale);
                s.Rect.sizeDelta = cell.sizeDelta * scale;
            }
            // partnerSlots holds all rowCount*3 cells from DrawPartner, so this matches its row
            // count.
            int rowCount = partnerSlots.Max(p => p.Y) + 1;
            if (partnerLabel != null) { partnerLabel.anchoredPosition = new(left, top + 22f); partnerLabel.sizeDelta = new(3f * dx * scale, 20f); }
            // Buttons start 6 units below the last scaled row and step 30 units apart.
            for (int i = 0; i < partnerButtons.Count; i++)
                if (partnerButtons[i] != null)
                { partnerButtons[i].anchoredPosition = new(left, top - rowCount * dy * scale - 6f - i * 30f); partnerButtons[i].sizeDelta = new(3f * dx * scale, 26f); }
        }
        catch (Exception e)
        {
            // Setting this turns off later placement through the early return above; only the
            // message is logged.
            tradeBroken = true;
            log.LogWarning("RE5 partner grid not placed beside yours: " + e.Message);
        }
    }
}
