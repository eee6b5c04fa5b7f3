// Stand-in for RE4Gameplay's character rig and weapon holding: Re4Rig (RE4's skeleton on a player's
// body, posed each frame by Player), ActorPose and Presentation (what every player's body is
// doing), SourceGripAim, HeldWeaponPlacement, AimLaser, the first-person view model and scope
// (FirstPersonViewModel, ScopeView), ExplorationAim, and the per-weapon rules ScopeRules and
// MotionRules, and PlayerBodies (the other players' bodies, in third person). The posing is plain:
// the weapon is put in the grip hand and aimed, the supporting hand pinned to a two-handed weapon,
// and an aimed bow's drawing hand brought back behind the nock (at the hip when lowered or just fired).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RE4Company;

/// <summary>What one player's body is doing: armed with which weapon, aiming, acting, and so on.</summary>
public sealed class ActorPose
{
    public bool Armed;
    public int Weapon = -1;
    public bool Aiming;
    public bool Acting;
    /// <summary>The action being played ("knife", "reload", "kick"…) while Acting.</summary>
    public string Action = "";
    /// <summary>Seconds since the action started.</summary>
    public float Age;
    /// <summary>How long the action lasts, in seconds.</summary>
    public float Duration;
    public bool Climbing;
    public bool Airborne;
    /// <summary>The aim direction, in world space.</summary>
    public Vector3 Direction;
    /// <summary>When the last shot was fired (Time.time); -10 for none.</summary>
    public float ShotAt = -10f;
    /// <summary>Rounds loaded in the weapon.</summary>
    public int Loaded;
}

/// <summary>Every player's pose, by client id, and the actions played on them.</summary>
public static partial class Presentation
{
    static readonly Dictionary<ulong, ActorPose> poses = new();

    /// <summary>A player's pose; a new, unarmed one for a player not seen before.</summary>
    public static ActorPose Get(ulong client)
    {
        if (!poses.TryGetValue(client, out var pose)) poses[client] = pose = new ActorPose();
        return pose;
    }

    /// <summary>Plays an action ("knife", "reload", "fire"…) on a player's body.</summary>
    public static void Act(ulong client, string action)
    {
        var pose = Get(client);
        if (action == "fire" || action == "shot")
        {
            pose.ShotAt = Time.time;
            return;
        }
        pose.Acting = !string.IsNullOrEmpty(action);
        pose.Action = action ?? "";
        pose.Age = 0f;
        pose.Duration = action == "knife" ? 0.6f : action == "reload" && pose.Weapon >= 0 && pose.Weapon < WeaponSpec.All.Length
            ? WeaponSpec.All[pose.Weapon].Reload : 0.5f;
    }

    /// <summary>Advances every action; one that has run its duration ends.</summary>
    public static void Tick(float seconds)
    {
        foreach (var pose in poses.Values.Where(p => p.Acting))
        {
            pose.Age += seconds;
            if (pose.Age >= pose.Duration) { pose.Acting = false; pose.Action = ""; }
        }
    }

    public static void Clear() => poses.Clear();
}

/// <summary>
/// RE4's skeleton on a body. Bones by number: 0 hips, 1 spine, 2 chest, 3 upper chest, 4 neck,
/// 5 head, 6-11 right arm (7 shoulder, 8 elbow, 10 hand), 12-17 left arm (13 shoulder, 14 elbow,
/// 16 hand), 18-20 right leg, 22-24 left leg.
/// </summary>
public partial class Re4Rig : MonoBehaviour
{
    public const int BoneCount = 26;

    Transform[] bones;

    /// <summary>The motion bank the body is animated from.</summary>
    public string MotionBank;

    static readonly int[] parents = { -1, 0, 1, 2, 3, 4, 3, 6, 7, 8, 9, 10, 3, 12, 13, 14, 15, 16, 0, 18, 19, 20, 0, 22, 23, 24 };

    static readonly Vector3[] offsets =
    {
        new(0f, 1f, 0f), new(0f, 0.1f, 0f), new(0f, 0.15f, 0f), new(0f, 0.15f, 0f), new(0f, 0.12f, 0f), new(0f, 0.1f, 0f),
        new(-0.05f, 0.05f, 0f), new(-0.12f, 0f, 0f), new(-0.28f, 0f, 0f), new(-0.12f, 0f, 0f), new(-0.13f, 0f, 0f), new(-0.08f, 0f, 0f),
        new(0.05f, 0.05f, 0f), new(0.12f, 0f, 0f), new(0.28f, 0f, 0f), new(0.12f, 0f, 0f), new(0.13f, 0f, 0f), new(0.08f, 0f, 0f),
        new(-0.1f, -0.05f, 0f), new(0f, -0.45f, 0f), new(0f, -0.45f, 0f), new(0f, -0.05f, 0.1f),
        new(0.1f, -0.05f, 0f), new(0f, -0.45f, 0f), new(0f, -0.45f, 0f), new(0f, -0.05f, 0.1f),
    };

    /// <summary>Every bone, by number.</summary>
    public Transform[] Bones => bones ??= Build();

    /// <summary>Builds the skeleton under the rig (once).</summary>
    public Transform[] Build()
    {
        if (bones != null) return bones;
        var built = new Transform[parents.Length];
        for (int i = 0; i < built.Length; i++)
        {
            built[i] = new GameObject("bone" + i.ToString("00")).transform;
            built[i].SetParent(parents[i] < 0 ? transform : built[parents[i]], false);
            built[i].localPosition = offsets[i];
        }
        return bones = built;
    }

    /// <summary>A bone by number; null when there is no such bone.</summary>
    public Transform Bone(int index)
    {
        var all = Bones;
        return index >= 0 && index < all.Length ? all[index] : null;
    }

    /// <summary>
    /// Poses the body for a frame: the weapon in the grip hand when armed. crouchDrop is how far
    /// the body is lowered by a crouch.
    /// </summary>
    public void Player(ActorPose pose, GameObject weapon, float crouchDrop)
    {
        if (pose == null) return;
        var hips = Bone(0);
        if (hips != null) hips.localPosition = offsets[0] - new Vector3(0f, crouchDrop, 0f);
        if (weapon == null) return;
        weapon.SetActive(pose.Armed);
        if (!pose.Armed) return;
        var grip = Bone(HeldWeaponRules.For(pose.Weapon).GripBone);
        if (grip != null) weapon.transform.SetPositionAndRotation(grip.position, grip.rotation);
        SourceGripAim.Actor(this, weapon, pose);
        HeldWeaponPlacement.Support(this, weapon, pose);
        // The bow's aim motion draws the string: the right hand comes back behind the nock. Lowered,
        // or while its fire motion runs (the weapon's interval after a shot), the hand hangs at the hip.
        if (WeaponSpec.All[WeaponSpec.Stock(pose.Weapon)].Motion == 5)
        {
            var elbow = Bone(8);
            bool drawn = pose.Aiming && Time.time - pose.ShotAt >= WeaponSpec.All[pose.Weapon].Interval;
            Arm(true, drawn ? transform.InverseTransformPoint(weapon.transform.TransformPoint(new Vector3(-0.5f, 0f, 0f))) : new Vector3(-0.2f, 0.9f, 0.1f),
                elbow != null ? transform.InverseTransformPoint(elbow.position) : Vector3.zero, drawn ? weapon.transform.rotation : transform.rotation);
        }
    }

    /// <summary>
    /// Puts an arm's hand at a point (in the rig's space), bending the elbow towards another, and
    /// turns the hand.
    /// </summary>
    public void Arm(bool right, Vector3 hand, Vector3 elbow, Quaternion rotation)
    {
        var upper = Bone(right ? 7 : 13);
        var lower = Bone(right ? 8 : 14);
        var end = Bone(right ? 10 : 16);
        if (upper == null || lower == null || end == null) return;
        SolveLimb(upper, lower, end, transform.TransformPoint(hand), transform.TransformPoint(elbow));
        end.rotation = rotation;
    }

    /// <summary>
    /// Two-bone IK: turns upper and lower so that end reaches the target (or as near as the limb
    /// allows), the middle joint bending towards the hint.
    /// </summary>
    public static void SolveLimb(Transform upper, Transform lower, Transform end, Vector3 target, Vector3 hint)
    {
        if (upper == null || lower == null || end == null) return;
        float a = Vector3.Distance(upper.position, lower.position);
        float b = Vector3.Distance(lower.position, end.position);
        var root = upper.position;
        var toTarget = target - root;
        float reach = Mathf.Clamp(toTarget.magnitude, 0.0001f, a + b - 0.0001f);
        var direction = toTarget.sqrMagnitude > 1e-8f ? toTarget.normalized : Vector3.forward;
        var bend = Vector3.ProjectOnPlane(hint - root, direction);
        if (bend.sqrMagnitude < 1e-8f) bend = Vector3.ProjectOnPlane(Vector3.up, direction);
        bend = bend.sqrMagnitude < 1e-8f ? Vector3.right : bend.normalized;
        // Law of cosines: how far along the target line the middle joint sits, and how far out.
        float along = (a * a - b * b + reach * reach) / (2f * reach);
        float outward = Mathf.Sqrt(Mathf.Max(0f, a * a - along * along));
        var joint = root + direction * along + bend * outward;
        var endAt = root + direction * reach;
        upper.rotation = Quaternion.FromToRotation(lower.position - root, joint - root) * upper.rotation;
        lower.rotation = Quaternion.FromToRotation(end.position - lower.position, endAt - joint) * lower.rotation;
    }
}

/// <summary>Points the arms holding a weapon at where the player aims.</summary>
public static partial class SourceGripAim
{
    /// <summary>Aims a body's held weapon for the frame.</summary>
    public static void Actor(Re4Rig rig, GameObject weapon, ActorPose pose)
    {
        if (rig == null || weapon == null || pose == null || !pose.Aiming || pose.Direction.sqrMagnitude < 1e-6f) return;
        weapon.transform.rotation = Quaternion.LookRotation(pose.Direction.normalized, Vector3.up);
    }

    /// <summary>Turns a weapon to the grip of weapon index in a rig's hand.</summary>
    public static void Apply(Re4Rig rig, GameObject weapon, int index)
    {
        if (rig == null || weapon == null) return;
        var wrist = HeldWeaponRules.Wrist(index);
        var hand = rig.Bone(HeldWeaponRules.For(index).GripBone);
        if (hand == null) return;
        weapon.transform.rotation = hand.rotation;
        weapon.transform.position = hand.position - weapon.transform.TransformVector(new Vector3(wrist.X, wrist.Y, wrist.Z));
    }
}

/// <summary>Puts the supporting hand on a two-handed weapon.</summary>
public static partial class HeldWeaponPlacement
{
    public static void Support(Re4Rig rig, GameObject weapon, ActorPose pose)
    {
        if (rig == null || weapon == null || pose == null || !pose.Armed || !HeldWeaponRules.SupportIK(pose.Weapon)) return;
        var profile = HeldWeaponRules.For(pose.Weapon);
        var fore = weapon.transform.TransformPoint(new Vector3(profile.ForeEnd.X, profile.ForeEnd.Y, profile.ForeEnd.Z));
        var right = profile.GripBone == 16;
        var elbow = rig.Bone(right ? 8 : 14);
        rig.Arm(right, rig.transform.InverseTransformPoint(fore),
            elbow != null ? rig.transform.InverseTransformPoint(elbow.position) : Vector3.zero,
            weapon.transform.rotation);
    }
}

/// <summary>The aiming laser from the held weapon's muzzle, drawn for the local player.</summary>
public partial class AimLaser : MonoBehaviour
{
    static AimLaser instance;

    /// <summary>The laser's beam.</summary>
    LineRenderer beam;

    public static AimLaser Instance => instance != null ? instance
        : instance = new GameObject("RE4 aim laser").AddComponent<AimLaser>();

    void Awake()
    {
        beam = gameObject.AddComponent<LineRenderer>();
        beam.positionCount = 2;
        beam.enabled = false;
    }

    /// <summary>Draws the laser from the weapon's muzzle to where the camera aims.</summary>
    public void Tick(Controller controller, GameObject weapon)
    {
        if (beam == null) Awake();
        bool on = controller != null && controller.Aiming && weapon != null && Controller.Player?.gameplayCamera != null;
        beam.enabled = on;
        if (!on) return;
        var camera = Controller.Player.gameplayCamera;
        var weaponIndex = controller.State.Weapon;
        float range = weaponIndex >= 0 && weaponIndex < WeaponSpec.All.Length ? WeaponSpec.All[weaponIndex].Range : 30f;
        beam.SetPosition(0, weapon.transform.TransformPoint(MuzzleLocal(weapon)));
        beam.SetPosition(1, Target(camera, range));
    }

    /// <summary>Where the camera's aim meets the world within range (or the point at range).</summary>
    public static Vector3 Target(Camera camera, float range)
    {
        if (camera == null) return Vector3.zero;
        var eye = camera.transform;
        return Physics.Raycast(eye.position, eye.forward, out var hit, range, Controller.WorldMask, QueryTriggerInteraction.Ignore)
            ? hit.point : eye.position + eye.forward * range;
    }

    /// <summary>The muzzle of a weapon model, in the weapon's space: the far end of its model along -z.</summary>
    public static Vector3 MuzzleLocal(GameObject weapon)
    {
        if (weapon == null) return Vector3.zero;
        var muzzle = weapon.transform.Find("muzzle");
        if (muzzle != null) return weapon.transform.InverseTransformPoint(muzzle.position);
        return new Vector3(0f, 0.05f, -0.3f);
    }
}

/// <summary>Takes the aim point the exploration camera sees to the one the weapon hits.</summary>
internal static class ExplorationAim
{
    public static Vector3 Target(Camera camera, Vector3 current) => current;
}

/// <summary>The first-person arms and weapon under the local player's camera.</summary>
internal static class FirstPersonViewModel
{
    /// <summary>Where the body stands under the camera.</summary>
    static Vector3 anchor = new(0f, -1.55f, -0.05f);
    static GameObject root;
    static GameObject weapon;
    static int weaponIndex = -1;
    /// <summary>The character the arms were built for; "" rebuilds them.</summary>
    static string character = "";

    /// <summary>Builds the first-person body for a character.</summary>
    public static void Create(PlayableCharacter who)
    {
        if (root != null) UnityEngine.Object.Destroy(root);
        root = who == null ? null : Assets.Character(who);
        if (root != null) Assets.SizeCharacter(root);
        character = who?.Key ?? "";
        weaponIndex = -1;
        weapon = null;
        var camera = Controller.Player?.gameplayCamera;
        if (root != null && camera != null)
        {
            root.transform.SetParent(camera.transform, false);
            root.transform.localPosition = anchor;
        }
    }

    /// <summary>Keeps the first-person body and weapon up to date for the frame.</summary>
    public static void Tick(Controller controller, Camera camera)
    {
        var who = PlayableCharacters.For(Controller.Player);
        if (who == null) return;
        if (root == null || character != who.Key) Create(who);
        PlayerBodies.Hold(root, ref weapon, ref weaponIndex, controller != null && controller.Armed ? controller.State.Weapon : -1);
        if (root == null || Controller.Player == null) return;
        var pose = Presentation.Get(Controller.Player.actualClientId);
        WeaponHands.Apply(root, who.Key, pose);
        var rig = root.GetComponent<Re4Rig>();
        if (rig != null && weapon != null) rig.Player(pose, weapon, 0f);
    }
}

/// <summary>The other players' bodies, seen in third person: each built from its character under
/// the player, holding its pose's weapon, and posed every frame.</summary>
internal static class PlayerBodies
{
    sealed class Body { public GameObject Root; public string Character; public GameObject Weapon; public int Index = -1; }

    static readonly Dictionary<ulong, Body> bodies = new();

    public static void Tick()
    {
        foreach (var player in StartOfRound.Instance?.allPlayerScripts ?? Array.Empty<GameNetcodeStuff.PlayerControllerB>())
        {
            var who = player == null || player == Controller.Player ? null : PlayableCharacters.For(player);
            if (who == null) continue;
            if (!bodies.TryGetValue(player.actualClientId, out var body)) bodies[player.actualClientId] = body = new Body();
            if (body.Root == null || body.Character != who.Key)
            {
                if (body.Root != null) UnityEngine.Object.Destroy(body.Root);
                body.Root = Assets.Character(who);
                body.Root.transform.SetParent(player.transform, false);
                Assets.SizeCharacter(body.Root);
                body.Character = who.Key;
                body.Index = -1;
            }
            var pose = Presentation.Get(player.actualClientId);
            Hold(body.Root, ref body.Weapon, ref body.Index, pose.Armed ? pose.Weapon : -1);
            WeaponHands.Apply(body.Root, who.Key, pose);
            if (body.Weapon != null) body.Root.GetComponent<Re4Rig>().Player(pose, body.Weapon, 0f);
        }
    }

    /// <summary>Puts the wanted weapon (-1 none) in a body's hands when it is not the one held.</summary>
    internal static void Hold(GameObject root, ref GameObject weapon, ref int index, int wanted)
    {
        if (wanted == index) return;
        if (weapon != null) UnityEngine.Object.Destroy(weapon);
        weapon = wanted >= 0 ? Assets.Weapon(wanted) : null;
        index = wanted;
        if (weapon != null && root != null) weapon.transform.SetParent(root.transform, false);
    }
}

/// <summary>The scope view: shown while aiming a weapon that has a scope.</summary>
internal static class ScopeView
{
    static GameObject root;

    public static bool Active { get; private set; }

    public static void Tick()
    {
        var c = Controller.Instance;
        Active = c != null && c.Aiming && c.State.Weapon >= 0 && ScopeRules.Supported(c.State.Weapon);
        if (root == null && Active)
        {
            root = new GameObject("RE4 scope");
            new GameObject("reticle").transform.SetParent(root.transform, false);
        }
        if (root != null) root.SetActive(Active);
    }
}

/// <summary>Which weapons have a scope, and how far it zooms.</summary>
public static partial class ScopeRules
{
    public static bool Supported(int weapon) => Maximum(weapon) > 1f;

    /// <summary>The scope's most zoom; 1 for weapons without a scope.</summary>
    public static float Maximum(int weapon)
    {
        if (weapon < 0 || weapon >= WeaponSpec.All.Length) return 1f;
        // The stock rifles and the Mine Thrower carry a scope.
        var name = WeaponSpec.All[WeaponSpec.Stock(weapon)].Name;
        return name == "Rifle" || name == "Semi-auto Rifle" ? 4f : name == "Mine Thrower" ? 2f : 1f;
    }
}

/// <summary>The motion rules of a weapon: which grip its animations use.</summary>
public static partial class MotionRules
{
    /// <summary>The grip motion of a weapon: its stock row's Motion, as text.</summary>
    public static string Grip(int weapon)
        => weapon >= 0 && weapon < WeaponSpec.All.Length ? System.Convert.ToString(WeaponSpec.All[WeaponSpec.Stock(weapon)].Motion) : "";
}
