// Stand-in for RE4Gameplay's multiplayer session and inventory: Session (the host's packet loop:
// Request from the local player, Process on the host, Deliver/Broadcast to clients, Apply on each
// client), Packet and the world frames it carries, Loadout and CaseItem (a player's attache case),
// Controller (the local player's input side), ModBindings, EquipmentTransfer and ItemNames. The
// network is a direct call: a request goes to the host's Process, a delivery to Apply.
using System;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;

namespace RE4Company;

/// <summary>An item lying in the world.</summary>
public sealed class LootFrame
{
    public int Id;
    public string Kind;
    public int Count = 1;
    public Vector3 Position;
}

/// <summary>A thrown grenade in flight.</summary>
public sealed class GrenadeFrame
{
    public int Id;
    public ulong Client;
    public string Kind;
    public float Scale = 1f;
    public float LastTick;
    public float Detonate;
    public Vector3 Position;
    public Vector3 Velocity;
}

/// <summary>The shared state of the world a packet can carry.</summary>
public sealed class WorldFrame
{
    public List<LootFrame> Loot = new();
    public List<GrenadeFrame> Grenades = new();
}

/// <summary>One message between the host and a client.</summary>
public sealed class Packet
{
    public string Op = "";
    public ulong Client;
    public int Index;
    public int Amount;
    public int Loaded;
    public string Text = "";
    public Vector3 Point;
    public Loadout State;
    public WorldFrame World;

    public Packet Copy() => (Packet)MemberwiseClone();

    public override string ToString() => $"{Op} client {Client} index {Index} amount {Amount} \"{Text}\"";
}

/// <summary>One piece in the attache case.</summary>
public sealed class CaseItem
{
    public string Kind;
    public int Count;
    public int X;
    public int Y;
    public bool Rotated;
    /// <summary>A game item (not RE4Gameplay's) carried in the case.</summary>
    public bool IsNative;
    public bool Locked;
    public bool ThermalScope;
    /// <summary>The piece's own size in cells, before any rotation.</summary>
    public int NativeWidth;
    public int NativeHeight;

    public CaseItem() { }

    public CaseItem(string kind, int count)
    {
        Kind = kind;
        Count = count;
        var (w, h) = ItemNames.CellSize(kind);
        NativeWidth = w;
        NativeHeight = h;
    }

    /// <summary>The cells the piece covers, rotation included.</summary>
    public (int width, int height) Size
    {
        get
        {
            int w = Math.Max(1, NativeWidth), h = Math.Max(1, Math.Abs(NativeHeight));
            return Rotated ? (h, w) : (w, h);
        }
    }

    public override string ToString() => $"{Count} {Kind} at {X},{Y}";
}

/// <summary>A player's inventory: the attache case, the weapon held, the rounds loaded, pesetas.</summary>
public sealed class Loadout
{
    public int Weapon = -1;
    public List<CaseItem> Items = new();
    /// <summary>Everything the player has picked up at least once, and markers add-ons keep here.</summary>
    public List<string> SeenPickups = new();
    /// <summary>Rounds loaded, by weapon.</summary>
    public int[] Loaded;
    /// <summary>The grenade kind thrown; "" for none.</summary>
    public string Grenade = "";
    public int CaseWidth = 10;
    public int CaseHeight = 6;
    public int Pesetas;
    /// <summary>Whether each weapon's exclusive upgrade is bought.</summary>
    public bool[] Exclusive;
    /// <summary>Upgrade levels bought, by weapon and category (power, speed, reload, capacity).</summary>
    public int[][] Levels;

    public Loadout()
    {
        int weapons = WeaponSpec.All.Length;
        Loaded = new int[weapons];
        Exclusive = new bool[weapons];
        Levels = new int[weapons][];
        for (int i = 0; i < weapons; i++) Levels[i] = new int[4];
    }

    /// <summary>Whether the player carries the weapon.</summary>
    public bool Owns(int weapon)
        => weapon >= 0 && weapon < WeaponSpec.All.Length && Count(WeaponSpec.All[weapon].Name) > 0;

    /// <summary>How many of a kind the case holds.</summary>
    public int Count(string kind) => kind == null ? 0 : Items.Where(i => i.Kind == kind).Sum(i => Math.Max(1, i.Count));

    /// <summary>The weapon's magazine size, with its capacity upgrades.</summary>
    public int Capacity(int weapon)
    {
        if (weapon < 0 || weapon >= WeaponSpec.All.Length) return 0;
        var spec = WeaponSpec.All[weapon];
        int level = Levels != null && weapon < Levels.Length && Levels[weapon] != null ? Levels[weapon][3] : 0;
        if (level <= 0) return spec.Capacity;
        if (spec.Addon != null)
        {
            var steps = spec.Addon.Upgrades.Where(u => u.Stat == ResidentEvil.API.WeaponUpgrade.Capacity).ToList();
            return level <= steps.Count ? (int)steps[level - 1].Value : spec.Capacity;
        }
        return weapon < RetailTune.Capacity.Length && level < RetailTune.Capacity[weapon].Length ? RetailTune.Capacity[weapon][level] : spec.Capacity;
    }

    /// <summary>Whether the weapon fires without using rounds: an infinite weapon (add-ons may widen it).</summary>
    public bool Unlimited(int index)
        => index >= 0 && index < WeaponSpec.All.Length && WeaponSpec.All[index].Infinite;

    /// <summary>How wide a weapon's blast is, in metres.</summary>
    public float BlastRadius(int weapon)
    {
        if (weapon < 0 || weapon >= WeaponSpec.All.Length) return 0f;
        var mode = WeaponSpec.All[weapon].Mode ?? "";
        return mode.StartsWith("rocket", StringComparison.Ordinal) ? 5f : mode == "mine" ? 3f : 0f;
    }

    /// <summary>Whether a piece fits at x, y (the piece's own place is not counted as taken).</summary>
    public bool CanPlace(CaseItem item, int x, int y)
    {
        if (item == null) return false;
        var (w, h) = item.Size;
        if (x < 0 || y < 0 || x + w > CaseWidth || y + h > CaseHeight) return false;
        foreach (var other in Items)
        {
            if (ReferenceEquals(other, item)) continue;
            var (ow, oh) = other.Size;
            if (x < other.X + ow && other.X < x + w && y < other.Y + oh && other.Y < y + h) return false;
        }
        return true;
    }

    /// <summary>Finds the piece a free place (trying it turned too) and moves it there; false when none.</summary>
    public bool Place(CaseItem item)
    {
        if (item == null) return false;
        for (int turn = 0; turn < 2; turn++)
        {
            for (int y = 0; y < CaseHeight; y++)
                for (int x = 0; x < CaseWidth; x++)
                    if (CanPlace(item, x, y)) { item.X = x; item.Y = y; return true; }
            item.Rotated = !item.Rotated;
        }
        return false;
    }

    /// <summary>Adds a count of a kind: to a stack with room, else as a new piece; false when it does not fit.</summary>
    public bool Add(string kind, int count)
    {
        if (string.IsNullOrEmpty(kind) || count <= 0) return false;
        var limit = ItemNames.StackLimit(kind);
        if (limit > 1)
        {
            foreach (var stack in Items.Where(i => i.Kind == kind && i.Count < limit))
            {
                int put = Math.Min(count, limit - stack.Count);
                stack.Count += put;
                count -= put;
                if (count == 0) return true;
            }
        }
        var added = new List<CaseItem>();
        while (count > 0)
        {
            var piece = new CaseItem(kind, Math.Min(count, Math.Max(1, limit)));
            if (!Place(piece)) { foreach (var a in added) Items.Remove(a); return false; }
            Items.Add(piece);
            added.Add(piece);
            count -= piece.Count;
        }
        return true;
    }

    /// <summary>Takes a count of a kind out of the case; false (and nothing taken) when there is not enough.</summary>
    public bool Take(string kind, int count)
    {
        if (Count(kind) < count) return false;
        foreach (var stack in Items.Where(i => i.Kind == kind).ToList())
        {
            int take = Math.Min(count, stack.Count);
            stack.Count -= take;
            count -= take;
            if (stack.Count <= 0) Items.Remove(stack);
            if (count == 0) break;
        }
        return true;
    }

    /// <summary>Reloads a weapon from the case's ammo; returns the rounds put in.</summary>
    public int Reload(int weapon)
    {
        if (!Owns(weapon) || weapon >= Loaded.Length) return 0;
        var spec = WeaponSpec.All[weapon];
        int wanted = Capacity(weapon) - Loaded[weapon];
        if (wanted <= 0) return 0;
        if (spec.Infinite || Unlimited(weapon)) { Loaded[weapon] += wanted; return wanted; }
        int got = Math.Min(wanted, Count(spec.Ammo));
        if (got > 0) Take(spec.Ammo, got);
        Loaded[weapon] += got;
        return got;
    }

    /// <summary>Makes the per-weapon arrays as long as the weapon table.</summary>
    public void Grow()
    {
        int weapons = WeaponSpec.All.Length;
        if (Loaded.Length < weapons) Array.Resize(ref Loaded, weapons);
        if (Exclusive.Length < weapons) Array.Resize(ref Exclusive, weapons);
        if (Levels.Length < weapons)
        {
            int old = Levels.Length;
            Array.Resize(ref Levels, weapons);
            for (int i = old; i < weapons; i++) Levels[i] = new int[4];
        }
    }
}

/// <summary>Item names as shown, and how items stack and fill the case.</summary>
public static partial class ItemNames
{
    /// <summary>An item kind as shown to players.</summary>
    public static string Display(string kind)
    {
        if (string.IsNullOrEmpty(kind)) return "";
        var addon = WeaponSpec.All.FirstOrDefault(w => w.Name == kind || w.Addon?.Id == kind);
        return addon?.Name ?? kind;
    }

    /// <summary>How many of a kind stack in one piece.</summary>
    public static int StackLimit(string kind)
    {
        if (Array.Exists(WeaponSpec.All, w => w.Name == kind)) return 1;
        return kind != null && (kind.EndsWith("ammo", StringComparison.Ordinal) || kind.EndsWith("shells", StringComparison.Ordinal)
            || kind.EndsWith("darts", StringComparison.Ordinal) || kind == "Rockets" || kind == "Arrows" || kind.Contains("rounds")
            || kind.Contains("rockets")) ? 99 : 1;
    }

    /// <summary>The cells a kind covers.</summary>
    public static (int width, int height) CellSize(string kind)
    {
        var weapon = Array.Find(WeaponSpec.All, w => w.Name == kind);
        if (weapon != null) return (weapon.Width, weapon.Height);
        var art = CaseArtwork.Get(kind);
        return art != null ? (art.width, art.height) : (2, 1);
    }

    /// <summary>The Merchant's description of a stack of a kind.</summary>
    public static string Describe(string kind, int count) => $"{count} {Display(kind)}";
}

/// <summary>An item on its way from one player's case to another's.</summary>
public sealed class TransferItem
{
    public string Kind;
    public int Count;
    /// <summary>The weapon index when the item is a weapon; -1 otherwise.</summary>
    public int Weapon = -1;
    public int Loaded;
    public bool Locked;
    public bool ThermalScope;
    public bool Exclusive;
    public int[] Levels;
}

/// <summary>Moves items between players' cases.</summary>
public static partial class EquipmentTransfer
{
    /// <summary>What giving the piece at index would hand over; null when it cannot be given.</summary>
    public static TransferItem Snapshot(Loadout state, int index)
    {
        if (state == null || index < 0 || index >= state.Items.Count) return null;
        var item = state.Items[index];
        if (item.IsNative || item.Locked) return null;
        int weapon = Array.FindIndex(WeaponSpec.All, w => w.Name == item.Kind);
        return new TransferItem
        {
            Kind = item.Kind, Count = item.Count, Weapon = weapon, Locked = item.Locked, ThermalScope = item.ThermalScope,
            Loaded = weapon >= 0 && weapon < state.Loaded.Length ? state.Loaded[weapon] : 0,
            Exclusive = weapon >= 0 && weapon < state.Exclusive.Length && state.Exclusive[weapon],
            Levels = weapon >= 0 && weapon < state.Levels.Length ? (int[])state.Levels[weapon].Clone() : null,
        };
    }

    /// <summary>Takes the snapshot's piece out of the giver's case; false when it has changed.</summary>
    public static bool Remove(Loadout state, int index, TransferItem item)
    {
        if (state == null || item == null || index < 0 || index >= state.Items.Count || state.Items[index].Kind != item.Kind) return false;
        state.Items.RemoveAt(index);
        if (item.Weapon >= 0 && item.Weapon < state.Loaded.Length)
        {
            state.Loaded[item.Weapon] = 0;
            if (item.Weapon < state.Exclusive.Length) state.Exclusive[item.Weapon] = false;
            if (item.Weapon < state.Levels.Length) state.Levels[item.Weapon] = new int[4];
        }
        return true;
    }

    /// <summary>Puts the item into a case; false when it does not fit or the weapon is already owned.</summary>
    public static bool Receive(Loadout state, TransferItem item)
    {
        if (state == null || item == null) return false;
        if (item.Weapon >= 0 && state.Owns(item.Weapon)) return false;
        var piece = new CaseItem(item.Kind, item.Count) { Locked = item.Locked, ThermalScope = item.ThermalScope };
        if (!state.Place(piece)) return false;
        state.Items.Add(piece);
        if (item.Weapon >= 0)
        {
            state.Grow();
            state.Loaded[item.Weapon] = item.Loaded;
            state.Exclusive[item.Weapon] = item.Exclusive;
            if (item.Levels != null) state.Levels[item.Weapon] = (int[])item.Levels.Clone();
        }
        return true;
    }
}

/// <summary>The mod's own key bindings.</summary>
public static partial class ModBindings
{
    static readonly HashSet<string> held = new();
    static readonly Dictionary<string, string> keys = new() { ["Voice"] = "V", ["Aim"] = "Right mouse", ["Fire"] = "Left mouse", ["Reload"] = "R", ["Case"] = "Tab" };

    /// <summary>Whether a binding's key is held.</summary>
    public static bool Held(string binding) => binding != null && held.Contains(binding);

    /// <summary>Presses or lets go of a binding (for the host of the stand-in).</summary>
    public static void Set(string binding, bool down)
    {
        if (down) held.Add(binding); else held.Remove(binding);
    }

    /// <summary>The key a binding is on, as shown.</summary>
    public static string Label(string binding) => binding != null && keys.TryGetValue(binding, out var key) ? key : binding ?? "";
}

/// <summary>
/// The local player's side: what they hold and do, and the combat requests they send. One instance,
/// made by the host for the local player.
/// </summary>
public partial class Controller
{
    public static Controller Instance { get; set; }

    /// <summary>The local player's body; null before one is set.</summary>
    public static PlayerControllerB Player { get; set; }

    /// <summary>The layers a shot or a sight line stops on.</summary>
    public static int WorldMask { get; set; } = 1 << 0 | 1 << 8 | 1 << 11;

    /// <summary>The local player's inventory.</summary>
    public Loadout State = new();
    public bool Ready = true;
    public bool Armed;
    public bool Aiming;
    public bool MenuOpen;
    public bool CaseOpen;
    /// <summary>Whether an overlay (chat, terminal…) takes the input.</summary>
    public bool InputOverlay;
    /// <summary>When the next combat request may be sent (Time.time).</summary>
    float nextRequest;

    /// <summary>Every toast shown, newest last.</summary>
    public readonly List<string> Toasts = new();

    public void Toast(string text) => Toasts.Add(text);

    /// <summary>Where a player's shots and swings start: the camera, or chest height.</summary>
    public static Vector3 CombatOrigin(PlayerControllerB player)
    {
        if (player == null) return Vector3.zero;
        return player.gameplayCamera != null ? player.gameplayCamera.transform.position : player.transform.position + Vector3.up * 1.5f;
    }

    /// <summary>Sends a combat request ("fire", "knife", "reload"…) to the host once the weapon is ready.</summary>
    public void SendCombat(string op, Vector3 origin, Vector3 direction)
    {
        if (Time.time < nextRequest) return;
        var weapon = State.Weapon;
        if (op == "fire" && weapon >= 0 && weapon < WeaponSpec.All.Length) nextRequest = Time.time + WeaponSpec.All[weapon].Interval;
        Session.Request(op, weapon, direction, "");
    }
}

/// <summary>
/// The session: the host keeps every player's Loadout and answers their requests; every client
/// applies what the host sends. Stand-in transport: Request goes straight to the host's Process,
/// Deliver and Broadcast straight to Apply (and are recorded in Sent).
/// </summary>
public partial class Session
{
    public static Session Instance { get; set; }

    /// <summary>Whether a session is running.</summary>
    public static bool Connected { get; set; }

    /// <summary>Whether this game is the host.</summary>
    public static bool Host { get; set; } = true;

    /// <summary>Every player's inventory, by client id (the host's view).</summary>
    public Dictionary<ulong, Loadout> Players = new();

    /// <summary>Every packet sent, with the client it went to (ulong.MaxValue for a broadcast).</summary>
    public readonly List<(ulong Client, Packet Packet)> Sent = new();

    /// <summary>The local player's client id.</summary>
    public ulong Local;

    /// <summary>Starts a session (as the host) and makes it the current one.</summary>
    public static Session Start(ulong local = 0)
    {
        Instance = new Session { Local = local };
        Connected = true;
        Host = true;
        return Instance;
    }

    /// <summary>A player's body by client id; null when there is none.</summary>
    public static PlayerControllerB FindPlayer(ulong client)
    {
        var round = StartOfRound.Instance;
        if (round?.allPlayerScripts == null) return null;
        foreach (var player in round.allPlayerScripts)
            if (player != null && player.actualClientId == client) return player;
        return null;
    }

    /// <summary>Sends a request from the local player to the host.</summary>
    public static void Request(string op, int index = 0, Vector3 point = default, string text = "")
    {
        var session = Instance;
        if (session == null || !Connected) return;
        session.Process(session.Local, new Packet { Op = op ?? "", Client = session.Local, Index = index, Point = point, Text = text ?? "" });
    }

    /// <summary>The host handles a player's request.</summary>
    public void Process(ulong client, Packet request)
    {
        if (request == null) return;
        if (!Players.TryGetValue(client, out var state)) Players[client] = state = new Loadout();
        state.Grow();
        switch (request.Op)
        {
            case "hello":
                Deliver(client, new Packet { Op = "settings", Client = client });
                break;
            case "fire":
            {
                int weapon = state.Weapon;
                if (weapon < 0 || weapon >= WeaponSpec.All.Length || !state.Owns(weapon)) break;
                var spec = WeaponSpec.All[weapon];
                if (!spec.Infinite && !state.Unlimited(weapon))
                {
                    if (state.Loaded[weapon] <= 0) break;
                    state.Loaded[weapon]--;
                }
                var player = FindPlayer(client);
                var origin = player != null ? Controller.CombatOrigin(player) : Vector3.zero;
                var direction = request.Point.sqrMagnitude > 1e-6f ? request.Point.normalized : Vector3.forward;
                using (WeaponShots.Use(new WeaponShot { Client = client, Weapon = weapon, ReferenceWeapon = WeaponSpec.Template(weapon) }))
                    ArsenalCombat.Fire(client, origin, direction, spec, spec.Power);
                Broadcast(new Packet { Op = "shot", Client = client, Index = weapon, Loaded = state.Loaded[weapon], Point = origin });
                break;
            }
            case "knife":
            {
                var player = FindPlayer(client);
                Director.Instance?.Melee(client, player, request.Point, false);
                Broadcast(new Packet { Op = "anim", Client = client, Text = "knife" });
                break;
            }
            case "reload":
            {
                int weapon = state.Weapon;
                if (state.Reload(weapon) > 0)
                    Broadcast(new Packet { Op = "anim", Client = client, Index = weapon, Text = "reload" });
                Deliver(client, new Packet { Op = "weaponammo", Client = client, Index = weapon, Loaded = weapon >= 0 && weapon < state.Loaded.Length ? state.Loaded[weapon] : 0 });
                break;
            }
            case "equip":
                if (state.Owns(request.Index)) state.Weapon = request.Index;
                Broadcast(new Packet { Op = "pose", Client = client, Amount = state.Weapon });
                break;
            case "buy":
            case "refill":
            case "ammo":
            case "upgrade":
            case "exclusive":
            case "sell":
                Merchant(client, state, request);
                break;
        }
    }

    /// <summary>
    /// The Merchant answers a buy, refill, ammo, upgrade, exclusive or sell request. Index is the
    /// weapon; for "ammo" it is the kind's place in Supplies.AmmoKinds(), and for "upgrade" Text
    /// names the stat (a WeaponUpgrade, by name or number).
    /// </summary>
    public void Merchant(ulong client, Loadout s, Packet r)
    {
        if (s == null || r == null) return;
        int weapon = r.Index;
        bool known = weapon >= 0 && weapon < WeaponSpec.All.Length;
        switch (r.Op)
        {
            case "buy":
            {
                if (!known) { Reply(client, "Not for sale"); return; }
                int price = ShopRules.Price(weapon);
                if (s.Owns(weapon)) { Reply(client, "You already have one"); return; }
                if (s.Pesetas < price) { Reply(client, "Not enough pesetas"); return; }
                if (!s.Add(WeaponSpec.All[weapon].Name, 1)) { Reply(client, "No room in your case"); return; }
                s.Pesetas -= price;
                s.Grow();
                s.Loaded[weapon] = s.Capacity(weapon);
                Reply(client, "Bought the " + WeaponSpec.All[weapon].Name);
                return;
            }
            case "refill":
            {
                if (!known || !s.Owns(weapon)) { Reply(client, "Nothing to refill"); return; }
                int price = ShopRules.Price(weapon) / 10;
                if (s.Pesetas < price) { Reply(client, "Not enough pesetas"); return; }
                s.Pesetas -= price;
                s.Loaded[weapon] = s.Capacity(weapon);
                Reply(client, "Refilled the " + WeaponSpec.All[weapon].Name);
                return;
            }
            case "ammo":
            {
                var kinds = Supplies.AmmoKinds();
                var kind = r.Index >= 0 && r.Index < kinds.Length ? kinds[r.Index] : null;
                if (kind == null || !Supplies.OnSale(s, kind)) { Reply(client, "Not for sale"); return; }
                int price = Supplies.Price(kind), count = Supplies.Stack(kind);
                if (s.Pesetas < price) { Reply(client, "Not enough pesetas"); return; }
                if (!s.Add(kind, count)) { Reply(client, "No room in your case"); return; }
                s.Pesetas -= price;
                Reply(client, $"Bought {count} {ItemNames.Display(kind)}");
                return;
            }
            case "upgrade":
            {
                if (!known || !s.Owns(weapon) || !Enum.TryParse<ResidentEvil.API.WeaponUpgrade>(r.Text, true, out var stat)
                    || !Enum.IsDefined(stat)) { Reply(client, "Nothing to upgrade"); return; }
                int category = (int)stat, level = s.Levels[weapon][category];
                if (level >= WeaponTunes.Maximum(weapon, category)) { Reply(client, "It can't be upgraded any further"); return; }
                // An add-on weapon's steps carry their own prices; a stock weapon's come from the retail tables.
                var addon = WeaponSpec.All[weapon].Addon;
                int price = addon != null ? addon.Upgrades.Where(u => u.Stat == stat).ElementAt(level).Price
                    : WeaponTunes.Price(weapon, category, level);
                if (s.Pesetas < price) { Reply(client, "Not enough pesetas"); return; }
                s.Pesetas -= price;
                s.Levels[weapon][category] = level + 1;
                Reply(client, $"Tuned up the {WeaponSpec.All[weapon].Name}: {stat} level {level + 1}");
                return;
            }
            case "exclusive":
            {
                int price = known ? WeaponTunes.ExclusivePrice(weapon) : 0;
                if (!known || !s.Owns(weapon) || price <= 0) { Reply(client, "Not for sale"); return; }
                if (s.Exclusive[weapon]) { Reply(client, "You already have it"); return; }
                if (!Enumerable.Range(0, 4).All(c => s.Levels[weapon][c] >= WeaponTunes.Maximum(weapon, c)))
                { Reply(client, "Tune it up fully first"); return; }
                if (s.Pesetas < price) { Reply(client, "Not enough pesetas"); return; }
                s.Pesetas -= price;
                s.Exclusive[weapon] = true;
                Reply(client, $"Exclusive upgrade for the {WeaponSpec.All[weapon].Name}: {WeaponTunes.ExclusiveDescription(weapon)}");
                return;
            }
            default:
                Reply(client, "The Merchant shakes his head");
                return;
        }
    }

    /// <summary>Sends a packet to one client.</summary>
    public void Deliver(ulong client, Packet packet)
    {
        if (packet == null) return;
        Sent.Add((client, packet.Copy()));
        if (client == Local) Apply(packet);
    }

    /// <summary>Sends a packet to every client.</summary>
    public void Broadcast(Packet packet)
    {
        if (packet == null) return;
        Sent.Add((ulong.MaxValue, packet.Copy()));
        Apply(packet);
    }

    /// <summary>Tells a client something (a toast), with their loadout attached.</summary>
    public void Reply(ulong client, string text, int index = 0, float seconds = 0f)
    {
        Players.TryGetValue(client, out var state);
        Deliver(client, new Packet { Op = "reply", Client = client, Text = text ?? "", Index = index, State = state, Amount = (int)(seconds * 1000f) });
    }

    /// <summary>A client applies a packet from the host.</summary>
    public void Apply(Packet p)
    {
        if (p == null) return;
        var controller = Controller.Instance;
        switch (p.Op)
        {
            case "reply":
                if (controller != null && !string.IsNullOrEmpty(p.Text)) controller.Toast(p.Text);
                if (controller != null && p.State != null && p.Client == Local) controller.State = p.State;
                break;
            case "shot":
                Presentation.Act(p.Client, "fire");
                Presentation.Get(p.Client).Loaded = p.Loaded;
                if (p.Index >= 0 && p.Index < WeaponSpec.All.Length)
                    PlayAtPlayer(p, WeaponSpec.All[p.Index].Sound, WeaponSpec.All[p.Index].ShotSound);
                break;
            case "weaponammo":
                Presentation.Get(p.Client).Loaded = p.Loaded;
                break;
            case "anim":
                Presentation.Act(p.Client, p.Text);
                if (p.Text == "reload" && p.Index >= 0 && p.Index < WeaponSpec.All.Length)
                    PlayAtPlayer(p, WeaponSpec.All[p.Index].MotionBank, WeaponSpec.All[p.Index].ReloadWave);
                break;
            case "nativestun":
            {
                // Client is the enemy's network object id, Amount the stun in milliseconds.
                var enemy = UnityEngine.Object.FindObjectsOfType<EnemyAI>().FirstOrDefault(e => e.NetworkObjectId == p.Client);
                if (enemy != null) enemy.SetEnemyStunned(true, p.Amount / 1000f);
                break;
            }
            case "pose":
            {
                var pose = Presentation.Get(p.Client);
                pose.Weapon = p.Amount;
                pose.Armed = p.Amount >= 0;
                break;
            }
        }
    }

    /// <summary>Plays a sound of a bank at the packet's player (at its Point when the player has no body).</summary>
    void PlayAtPlayer(Packet p, string bank, int index)
    {
        var body = FindPlayer(p.Client);
        Assets.Play(bank, index, body != null ? body.transform.position : p.Point, 1f, p.Client == Local);
    }

    /// <summary>Leaves the session.</summary>
    public void Detach()
    {
        Players.Clear();
        Connected = false;
        if (Instance == this) Instance = null;
    }
}
