// Stand-in for RE4Gameplay's combat: ArsenalCombat (the host's shots: hitscan bullets and pellets,
// and projectiles, i.e. rockets, mines and arrows, flown each Tick until they burst), WeaponShots
// and WeaponShot (the shot being resolved, and its damage scaling), DamageScale and CombatImpact
// (how hits reach enemies), Director (the host's enemy side: melee, staggers, crates, grenades),
// NativeMelee and NativeKnifeObjects (the game's own knife), Re4CrateTarget and LeonSuit.
using System;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;

namespace RE4Company;

/// <summary>The shot being resolved: who fired which weapon, and how its damage is scaled.</summary>
public sealed class WeaponShot
{
    public ulong Client;
    public int Weapon = -1;
    /// <summary>The stock weapon whose damage rules the shot uses.</summary>
    public int ReferenceWeapon = -1;
    /// <summary>Multiplies the reference weapon's damage.</summary>
    public float ReferenceDamageScale = 1f;
    /// <summary>Where the shot lands, once known.</summary>
    public Vector3? Point;

    /// <summary>The same shot, landing at a point.</summary>
    public WeaponShot At(Vector3 point)
    {
        var copy = (WeaponShot)MemberwiseClone();
        copy.Point = point;
        return copy;
    }
}

/// <summary>The shot in progress, as a stack: Use makes a shot current until disposed.</summary>
public static partial class WeaponShots
{
    static readonly Stack<WeaponShot> current = new();

    public static WeaponShot Current => current.Count > 0 ? current.Peek() : null;

    public static IDisposable Use(WeaponShot shot)
    {
        current.Push(shot);
        return new Scope();
    }

    sealed class Scope : IDisposable
    {
        bool done;

        public void Dispose()
        {
            if (done) return;
            done = true;
            if (current.Count > 0) current.Pop();
        }
    }
}

/// <summary>Turns a weapon hit into damage to an enemy.</summary>
public static partial class DamageScale
{
    /// <summary>Every hit dealt, newest last.</summary>
    public static readonly List<(ulong Client, EnemyAI Enemy, float Damage, Vector3 Direction)> Hits = new();

    /// <summary>A hit scaled by the current shot.</summary>
    public static void Hit(ulong client, EnemyAI enemy, float damage, Vector3 direction)
    {
        if (enemy == null) return;
        var shot = WeaponShots.Current;
        Deal(client, enemy, damage * (shot?.ReferenceDamageScale ?? 1f), direction);
    }

    /// <summary>A full hit of the current shot's weapon, times a multiplier.</summary>
    public static void FullHit(ulong client, EnemyAI enemy, float multiplier, Vector3 direction)
    {
        if (enemy == null) return;
        var shot = WeaponShots.Current;
        float power = shot != null && shot.Weapon >= 0 && shot.Weapon < WeaponSpec.All.Length ? WeaponSpec.All[shot.Weapon].Power : 100f;
        Hit(client, enemy, power * multiplier, direction);
    }

    static void Deal(ulong client, EnemyAI enemy, float damage, Vector3 direction)
    {
        Hits.Add((client, enemy, damage, direction));
        // RE4 power is in hundredths of an enemy health point.
        int force = Math.Max(1, (int)Math.Round(damage / 100f));
        enemy.HitEnemy(force, FindBody(client), true, -1);
    }

    static PlayerControllerB FindBody(ulong client) => Session.FindPlayer(client);
}

/// <summary>Where a shot or blast meets an enemy.</summary>
public static partial class CombatImpact
{
    public static void Hit(ulong client, EnemyAI enemy, int damage, Vector3 direction, Vector3 point, string kind)
    {
        if (enemy == null || enemy.isEnemyDead) return;
        DamageScale.Hit(client, enemy, damage, direction);
    }
}

/// <summary>
/// The host's shots. Bullets and pellets are hitscan; rocket, mine and arrow shots fly as
/// projectiles in shots until they hit or expire, and then Burst.
/// </summary>
public static partial class ArsenalCombat
{
    /// <summary>A shot in flight.</summary>
    private sealed class Projectile
    {
        public ulong Client;
        public Vector3 Position;
        public Vector3 Velocity;
        public int Power;
        public WeaponShot Shot;
        /// <summary>"rocket", "mine", "arrow", …</summary>
        public string Mode = "rocket";
        /// <summary>When the shot bursts where it is, in the air or laid (Time.time).</summary>
        public float Expires;
        /// <summary>When a laid shot goes off (Time.time); +infinity until set.</summary>
        public float Detonate = float.MaxValue;
        /// <summary>Seconds left before the shot is armed.</summary>
        public float Fuse;
    }

    static List<Projectile> shots = new();

    /// <summary>Every blast, newest last: where, how strong, whose.</summary>
    public static readonly List<(Vector3 Point, int Power, ulong Client)> Blasts = new();

    /// <summary>Fires a weapon from a point; false when nothing was fired.</summary>
    public static bool Fire(ulong client, Vector3 origin, Vector3 direction, WeaponSpec weapon, int power)
    {
        if (weapon == null) return false;
        direction = direction.sqrMagnitude > 1e-8f ? direction.normalized : Vector3.forward;
        var mode = weapon.Mode ?? "bullet";
        if (mode.StartsWith("rocket", StringComparison.Ordinal) || mode == "mine" || mode == "arrow")
        {
            float speed = mode == "arrow" ? 60f : mode == "mine" ? 25f : 40f;
            shots.Add(new Projectile
            {
                Client = client, Position = origin, Velocity = direction * speed, Power = power, Shot = WeaponShots.Current,
                Mode = mode, Expires = Time.time + 5f, Fuse = mode == "mine" ? 0.2f : 0f,
            });
            return true;
        }
        for (int pellet = 0; pellet < Math.Max(1, weapon.Pellets); pellet++)
        {
            var aim = pellet == 0 ? direction
                : (direction + UnityEngine.Random.insideUnitSphere * weapon.Spread).normalized;
            if (!Physics.Raycast(origin, aim, out var hit, weapon.Range, -1, QueryTriggerInteraction.Ignore)) continue;
            var enemy = hit.collider.GetComponentInParent<EnemyAI>();
            if (enemy != null && !enemy.isEnemyDead)
                CombatImpact.Hit(client, enemy, power / Math.Max(1, weapon.Pellets), aim, hit.point, mode);
        }
        return true;
    }

    /// <summary>Flies every projectile one frame.</summary>
    public static void Tick()
    {
        float step = Time.deltaTime;
        foreach (var shot in shots.ToList())
        {
            if (!shots.Contains(shot)) continue;
            if (shot.Fuse > 0f) shot.Fuse = Math.Max(0f, shot.Fuse - step);
            if (Time.time >= shot.Detonate) { Burst(shot); continue; }
            if (shot.Velocity.sqrMagnitude > 0f)
            {
                var motion = shot.Velocity * step;
                if (Physics.Raycast(shot.Position, motion.normalized, out var hit, motion.magnitude, Controller.WorldMask, QueryTriggerInteraction.Ignore))
                {
                    shot.Position = hit.point;
                    Burst(shot);
                    continue;
                }
                shot.Position += motion;
            }
            if (Time.time >= shot.Expires && shot.Detonate == float.MaxValue) Burst(shot);
        }
    }

    /// <summary>A projectile bursts: blast damage around it, and it is gone.</summary>
    static void Burst(Projectile shot)
    {
        shots.Remove(shot);
        Blasts.Add((shot.Position, shot.Power, shot.Client));
        float radius = shot.Mode == "mine" ? 3f : 5f;
        using (WeaponShots.Use(shot.Shot?.At(shot.Position)))
        {
            Director.Instance?.BlastCrates(shot.Position, radius);
            foreach (var enemy in Physics.OverlapSphere(shot.Position, radius, -1, QueryTriggerInteraction.Collide)
                         .Select(c => c.GetComponentInParent<EnemyAI>()).Where(e => e != null && !e.isEnemyDead).Distinct().ToList())
                CombatImpact.Hit(shot.Client, enemy, shot.Power, (enemy.transform.position - shot.Position).normalized, shot.Position, "blast");
        }
        Session.Instance?.Broadcast(new Packet { Op = "blastfx", Point = shot.Position });
    }

    /// <summary>How many projectiles are in flight.</summary>
    public static int Flying => shots.Count;

    public static void Clear() => shots.Clear();
}

/// <summary>The host's enemy side: melee hits, staggers, breakable crates and thrown grenades.</summary>
public partial class Director
{
    public static Director Instance { get; set; }

    int nextId;

    public WorldFrame World = new();

    /// <summary>Every stagger, newest last.</summary>
    public readonly List<EnemyAI> Staggered = new();

    /// <summary>Every crate blast, newest last.</summary>
    public readonly List<(Vector3 Point, float Radius)> CrateBlasts = new();

    /// <summary>The next id for a world object.</summary>
    public int NextId() => ++nextId;

    /// <summary>A player's knife (or kick) swing; true when it hit something.</summary>
    public bool Melee(ulong client, PlayerControllerB player, Vector3 direction, bool kick)
    {
        if (player == null) return false;
        if (NativeMelee.Attached(player) != null) return false;
        return NativeKnifeObjects.Hit(client, player, direction);
    }

    /// <summary>Makes an enemy flinch.</summary>
    public void Stagger(EnemyAI enemy)
    {
        if (enemy != null) Staggered.Add(enemy);
    }

    /// <summary>Breaks the crates within a radius.</summary>
    public void BlastCrates(Vector3 point, float radius)
    {
        CrateBlasts.Add((point, radius));
        foreach (var crate in Physics.OverlapSphere(point, radius, -1, QueryTriggerInteraction.Collide)
                     .Select(c => c.GetComponentInParent<Re4CrateTarget>()).Where(c => c != null).Distinct().ToList())
            crate.Break();
    }
}

/// <summary>A breakable RE4 crate: broken, it drops what CrateLoot rolls into the host's world.</summary>
public partial class Re4CrateTarget : MonoBehaviour
{
    public bool Broken;

    public void Break()
    {
        if (Broken) return;
        Broken = true;
        var (kind, count) = CrateLoot.Roll(UnityEngine.Random.Range(0, 100));
        var director = Director.Instance;
        if (kind != null && count > 0 && director != null)
            director.World.Loot.Add(new LootFrame { Id = director.NextId(), Kind = kind, Count = count, Position = transform.position });
        gameObject.SetActive(false);
    }
}

/// <summary>The game's own melee weapon a player has out, if any.</summary>
public static partial class NativeMelee
{
    static readonly Dictionary<ulong, GrabbableObject> attached = new();

    /// <summary>The game item a player swings instead of the knife; null when none.</summary>
    public static GrabbableObject Attached(PlayerControllerB player)
        => player != null && attached.TryGetValue(player.actualClientId, out var item) ? item : null;

    public static void Attach(ulong client, GrabbableObject item)
    {
        if (item == null) attached.Remove(client); else attached[client] = item;
    }
}

/// <summary>RE4's knife swing against enemies.</summary>
public static partial class NativeKnifeObjects
{
    public const float Reach = 1.6f;

    /// <summary>Hits the nearest living enemy in front of the player within reach; true when one was hit.</summary>
    public static bool Hit(ulong client, PlayerControllerB player, Vector3 direction)
    {
        if (player == null) return false;
        var origin = Controller.CombatOrigin(player);
        var forward = direction.sqrMagnitude > 1e-6f ? direction.normalized : player.transform.forward;
        var enemy = Physics.OverlapSphere(origin + forward * (Reach * 0.5f), Reach * 0.5f, -1, QueryTriggerInteraction.Collide)
            .Select(c => c.GetComponentInParent<EnemyAI>()).Where(e => e != null && !e.isEnemyDead)
            .OrderBy(e => (e.transform.position - origin).sqrMagnitude).FirstOrDefault();
        if (enemy == null) return false;
        DamageScale.Hit(client, enemy, 100f, forward);
        return true;
    }
}

/// <summary>Leon's RE4 suit: registers the suits with the game's round.</summary>
public static partial class LeonSuit
{
    public static bool Registered { get; private set; }

    public static void Register(StartOfRound round)
    {
        Registered = round != null;
    }
}
