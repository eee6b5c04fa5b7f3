/*
 * Poses a rig's bones each frame for particular weapons and changes how the rod's melee hit is
 * judged. The rod sits in a right-hand guard that eases between hanging and raised, and a swing
 * curve takes over during its 'knife' action. One-handed carried guns sit at the hip, with the
 * left hand on a carry bar or on the weapon's hold spot. Per-rig state is kept in dictionaries
 * keyed by Re4Rig, which are pruned of null keys once they pass 32 entries. Any exception in a
 * posing path sets a broken flag, and that path returns early from then on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using RE4Company;
using UnityEngine;

namespace RE5Arsenal;

/// <summary>
/// The Stun Rod held in the right hand with a guard for the left, a one-handed
/// gun carried at the hip, the rod's wide swing, the crouch, and the outline
/// rings drawn on the ground.
/// </summary>
public sealed partial class Plugin
{
    /// <summary>
    /// Overrides the animated pose of a rig holding the rod. It measures the arm, blends a hanging
    /// and a raised guard by a per-rig eased value, and swaps in SwingAt during a swing. It turns
    /// the torso, solves both arms with Arm, attaches the weapon to the right hand, and stores the
    /// final bones so the next switch between guard and swing can crossfade from them.
    /// </summary>
    private static void HoldBat(Re4Rig __instance, ActorPose pose, GameObject weapon)
    {
        // Nothing is posed once batBroken is set, when no rod exists (rod < 0), when another
        // weapon is out, or while unarmed or climbing.
        if (batBroken || rod < 0 || pose == null || weapon == null || pose.Weapon != rod ||
            !pose.Armed || pose.Climbing)
        {
            return;
        }

        // 'knife' is the rod's own swing; any other action keeps its own pose.
        bool swing = pose.Acting && pose.Action == "knife";

        // Every action other than the rod's swing keeps its animated pose untouched.
        if (pose.Acting && !swing)
        {
            return;
        }

        // An exception sets batBroken, so every later call stops at the first check.
        try
        {
            Transform body = __instance.transform;
            Transform neck = __instance.Bone(4);
            Transform shoulder = __instance.Bone(7);
            Transform elbow = __instance.Bone(8);
            Transform hand = __instance.Bone(10);
            Transform leftShoulder = __instance.Bone(13);
            Transform leftHand = __instance.Bone(16);

            // All six bones must resolve, or the frame keeps its animation.
            if (neck == null || shoulder == null || elbow == null || hand == null ||
                leftShoulder == null || leftHand == null)
            {
                return;
            }

            // A Camera on the body's parent marks first person. The log below prints "first" for
            // that case and "third" otherwise.
            Camera camera = body.parent != null ? body.parent.GetComponent<Camera>() : null;
            Transform[] bones = __instance.Bones;

            // Entries whose key compares equal to null are dropped only once the map passes 32
            // entries. This keeps the scan off most frames.
            if (rodBodies.Count > 32)
            {
                foreach (Re4Rig gone in rodBodies.Keys.Where(r => r == null).ToList())
                {
                    rodBodies.Remove(gone);
                }
            }

            // The cache is rebuilt when it is missing or the bone count has changed. It starts
            // with Swing equal to the current state, so no crossfade fires on the first frame.
            if (!rodBodies.TryGetValue(__instance, out RodBody held) || held.P == null ||
                held.P.Length != bones.Length)
            {
                rodBodies[__instance] = held = new RodBody{ Swing = swing, P = new Vector3[bones.Length],
                    R = new Quaternion[bones.Length], FromP = new Vector3[bones.Length],
                    FromR = new Quaternion[bones.Length] };
            }

            // The last pose's bones are the start of the way to this one.
            if (held.Swing != swing && held.Frame >= Time.frameCount - 2)
            {
                // held.P holds the last frame's final posed bones, so the crossfade starts from
                // what was actually shown. The Frame check skips a pose more than two frames old.
                Array.Copy(held.P, held.FromP, bones.Length);
                Array.Copy(held.R, held.FromR, bones.Length);
                held.At = Time.time;
            }

            held.Swing = swing;

            // settle is the fraction of BodyFade elapsed since the switch. Once it reaches 1, the
            // blend loop is skipped.
            float settle = (Time.time - held.At) / BodyFade;

            if (settle < 1)
            {
                // Smoothstep easing: 0.25 becomes 0.15625, 0.5 stays 0.5, and 0.75 becomes
                // 0.84375.
                settle = settle * settle * (3 - 2 * settle);

                // Each bone moves from the stored pose towards this frame's animated pose, before
                // any of the overrides below.
                for (int i = 0; i < bones.Length; i++)
                {
                    bones[i].localPosition = Vector3.Lerp(held.FromP[i], bones[i].localPosition, settle);
                    bones[i].localRotation = Quaternion.Slerp(held.FromR[i], bones[i].localRotation, settle);
                }
            }

            // First person: the body stands at RE4Company's own anchor.
            if (camera != null && fpAnchor != null)
            {
                // The anchor is read with a null target and replaces the body's local position
                // before anything is measured.
                body.localPosition = (Vector3)fpAnchor.GetValue(null);
            }

            // In the right shoulder's frame, in arm lengths (RodPose). The
            // eye is where the lens is; in third person it is below the neck.
            float scale = Mathf.Max(0.0001f, body.lossyScale.x);
            // The arm's length is upper arm plus forearm, brought to body-local units. For
            // example, segments of 0.3 and 0.28 at scale 1 give an arm of 0.58, and every offset
            // below is multiplied by it.
            float arm = (Vector3.Distance(shoulder.position, elbow.position) +
                         Vector3.Distance(elbow.position, hand.position)) / scale;
            // Pose offsets are measured along these three body-local axes: left, up and back.
            Vector3 mirror = Vector3.left;
            Vector3 up = Vector3.up;
            Vector3 backward = Vector3.back;
            Vector3 eye = camera != null ? body.InverseTransformPoint(camera.transform.position)
                                          : body.InverseTransformPoint(neck.position) + up * -RodEyeDrop * arm;

            // How far the rod is raised into the guard; at 0 it hangs.
            if (rodGuard.Count > 32)
            {
                foreach (Re4Rig gone in rodGuard.Keys.Where(r => r == null).ToList())
                {
                    rodGuard.Remove(gone);
                }
            }

            // A rig seen for the first time reads 0, so its guard starts hanging. MoveTowards
            // takes RodGuardTime seconds to go from 0 to 1.
            rodGuard.TryGetValue(__instance, out float guard);
            guard = rodGuard[__instance] = Mathf.MoveTowards(
                guard, pose.Aiming ? 1 : 0, Time.deltaTime / RodGuardTime);

            // RodHang is an offset from the shoulder in arm lengths. This point is re-expressed
            // relative to the eye and divided by arm, which puts it in the same units as RodPose.
            Vector3 hang = (body.InverseTransformPoint(shoulder.position) +
                (mirror * RodHang.x + up * RodHang.y + backward * RodHang.z) * arm - eye) / arm;
            // Because the axes are unit vectors, the dot products just pick out the left, up and
            // back components.
            RodPose hanging = new RodPose(Vector3.Dot(hang, mirror), Vector3.Dot(hang, up),
                Vector3.Dot(hang, backward), RodHold.Yaw, RodHold.Rise);
            Vector3 ready = (body.InverseTransformPoint(shoulder.position) +
                (mirror * RodReady.x + up * RodReady.y + backward * RodReady.z) * arm - eye) / arm;
            RodPose readied = new RodPose(Vector3.Dot(ready, mirror), Vector3.Dot(ready, up),
                Vector3.Dot(ready, backward), RodGuard.Yaw, RodGuard.Rise);
            // Smoothstep of guard. The pose, sway, torso turn, elbow and left hand all follow this
            // eased value rather than the linear one.
            float eased = guard * guard * (3 - 2 * guard);
            RodPose blend = RodPose.Lerp(hanging, readied, eased);

            // The guard sways a little around its mean, the more the higher it is held.
            float phase = Time.time + (__instance.GetInstanceID() & 0xFF) * 0.37f;

            // The sway is multiplied by GuardSway × eased, so a hanging rod (eased 0) does not
            // sway at all.
            blend = blend + new RodPose(
                0.012f * Mathf.Sin(phase * 1.3f),
                0.015f * Mathf.Sin(phase * 1.7f + 1),
                0.008f * Mathf.Sin(phase * 0.9f + 2),
                2 * Mathf.Sin(phase * 1.1f + 0.5f),
                2.5f * Mathf.Sin(phase * 1.5f + 2.5f)) * (GuardSway * eased);

            RodPose rodPose = blend;
            float strike = 0f;

            if (swing)
            {
                // t runs from 0 to 1 over the action. The 0.05 floor keeps a zero Duration from
                // dividing by zero.
                float t = Mathf.Clamp01(pose.Age / Mathf.Max(0.05f, pose.Duration));
                // strike ramps up over the first 15% of the swing and down over the last 15%. For
                // example, t = 0.075 gives 0.5, and anything between 0.15 and 0.85 gives 1.
                strike = Mathf.Clamp01(Mathf.Min(t, 1 - t) / 0.15f);

                strike = strike * strike * (3 - 2 * strike);
                rodPose = SwingAt(t, blend);
            }

            // The spine turns into the guard and with the swing; the chest is
            // turned back so the head keeps facing ahead.
            Transform spine = __instance.Bone(1);
            Transform chest = __instance.Bone(3);

            if (spine != null && chest != null)
            {
                // Between swings, the turn follows the guard's GuardTurn. During a swing it moves
                // towards the pose's yaw times SwingTurn, clamped to ±TurnMost.
                float turn = Mathf.Lerp(GuardTurn * eased, Mathf.Clamp(rodPose.Yaw * SwingTurn, -TurnMost, TurnMost), strike);
                // The axis is the body's up direction in world space, because the rotation is
                // applied to world rotations.
                Quaternion torso = Quaternion.AngleAxis(turn, body.TransformDirection(up));

                spine.rotation = torso * spine.rotation;
                chest.rotation = Quaternion.Inverse(torso) * chest.rotation;
            }

            // The hand's point, and the rod laid along the pose's yaw and rise.
            Vector3 reach = eye + (mirror * rodPose.X + up * rodPose.Y + backward * rodPose.Z) * arm;
            float yaw = rodPose.Yaw * Mathf.Deg2Rad;
            float rise = rodPose.Rise * Mathf.Deg2Rad;
            // Yaw 0 and rise 0 lay the rod along backward; positive yaw turns it towards mirror, and
            // a rise of 90 points it straight up.
            Vector3 along = body.TransformDirection(mirror * (Mathf.Sin(yaw) * Mathf.Cos(rise)) +
                up * Mathf.Sin(rise) + backward * (Mathf.Cos(yaw) * Mathf.Cos(rise)));
            // The body's left direction, projected off the rod's axis, serves as the up hint for
            // LookRotation.
            Vector3 roll = Vector3.ProjectOnPlane(body.TransformDirection(mirror), along);

            // When the rod lies almost along the body's left (for example yaw 90, rise 0), the
            // projection vanishes, so the body's up is used instead.
            if (roll.sqrMagnitude < 0.0001f)
            {
                roll = Vector3.ProjectOnPlane(body.TransformDirection(up), along);
            }

            // This maps the weapon's KnifeBlade direction onto along, with the weapon's up turned
            // to roll.
            Quaternion socket = Quaternion.LookRotation(along, roll) *
                Quaternion.Inverse(Quaternion.LookRotation(KnifeBlade.normalized, Vector3.up));

            // rodLogged holds one entry per view, so this logs at most once for first person and
            // once for third, and only when fully guarded while aiming.
            if (pose.Aiming && !swing && guard >= 1 && rodLogged.Add(camera != null))
            {
                // hand.rotation has not been set by Arm yet, so this measures the animation's own
                // fist against the roll used here.
                float measured = Vector3.SignedAngle(roll,
                    Vector3.ProjectOnPlane(hand.rotation * Vector3.up, along), along);

                log.LogInfo($"Stun Rod pose ({(camera != null ? "first" : "third")} person): right shoulder" +
                    $" {(body.InverseTransformPoint(shoulder.position) - eye) / arm:F2} from the eye in arm" +
                    $" lengths (x left, z back), arm {arm * body.lossyScale.x:F2} m; RE4's aimed fist is" +
                    $" rolled {measured:0} degrees from ours");
            }

            // The right elbow goes from hanging to the guard's, and to the
            // striking one during a swing.
            Vector3 shoulderPoint = body.InverseTransformPoint(shoulder.position);
            Vector3 leftPoint = body.InverseTransformPoint(leftShoulder.position);
            // The elbow hint eases from relaxed to guard, then moves towards ActiveElbow by strike
            // during a swing.
            Vector3 bend = Vector3.Lerp(Vector3.Lerp(RelaxedElbow, GuardElbow, eased), ActiveElbow, strike);

            __instance.Arm(true, reach, shoulderPoint + (mirror * bend.x + up * bend.y + backward * bend.z) * arm,
                socket);

            // The left hand hangs at rest and comes up as a fist for the guard.
            Vector3 restHand = leftPoint + (-up * 0.92f + backward * 0.12f - mirror * 0.08f) * arm;
            Vector3 restElbow = leftPoint + (-up * 0.5f - mirror * 0.3f - backward * 0.6f) * arm;
            Vector3 guardHand = leftPoint + (mirror * LeftGuard.x + up * LeftGuard.y + backward * LeftGuard.z) * arm;
            Vector3 guardBend = leftPoint + (-mirror * 0.8f + up * LeftGuard.y + backward * 0.1f) * arm;
            // This turns the LeftFistBar direction to the body's up, with the body's backward as
            // up.
            Quaternion fist = Quaternion.LookRotation(body.TransformDirection(up), body.TransformDirection(backward)) *
                Quaternion.Inverse(Quaternion.LookRotation(LeftFistBar, Vector3.up));

            // The rotation eases from the left hand's current rotation, so at eased 0 the hand
            // keeps its animated turn.
            __instance.Arm(false, Vector3.Lerp(restHand, guardHand, eased), Vector3.Lerp(restElbow, guardBend, eased),
                Quaternion.Slerp(leftHand.rotation, fist, eased));

            // The weapon is placed after Arm has moved the hand, so it lands where the hand ended
            // up.
            weapon.transform.SetPositionAndRotation(hand.position, hand.rotation);

            // The final pose is stored for the next crossfade, together with the frame it was
            // taken on.
            for (int i = 0; i < bones.Length; i++)
            {
                held.P[i] = bones[i].localPosition;
                held.R[i] = bones[i].localRotation;
            }

            held.Frame = Time.frameCount;
        }
        catch (Exception error)
        {
            // The rod is left to its default pose from here on.
            batBroken = true;
            log.LogWarning("Stun Rod not held as a bat: " + error.Message);
        }
    }

    /// <summary>
    /// Replaces the rod's melee hit with an arc test that strikes every enemy in reach. It returns
    /// true on each path that leaves the hit to be judged elsewhere, and false only after setting
    /// __result itself.
    /// </summary>
    private static bool WideSwing(ulong client, PlayerControllerB player, Vector3 direction, bool kick,
        ref bool __result)
    {
        // arcSwing is cleared on every call and is true only after this arc struck at least one
        // enemy.
        arcSwing = false;

        if (rod < 0 | kick || player == null)
        {
            return true;
        }

        try
        {
            // The arc applies only when the client's loadout is the rod, the client is armed, and
            // the player has no native melee attached.
            if (!Session.Instance.Players.TryGetValue(client, out Loadout loadout) ||
                loadout.Weapon != rod || !Presentation.Get(client).Armed ||
                NativeMelee.Attached(player) != null)
            {
                return true;
            }

            // Every enemy inside the rod's arc is struck, not only the nearest.
            Vector3 hand = Controller.CombatOrigin(player);
            // The swing direction is flattened to the ground plane. A vertical or zero direction
            // falls back to the player's forward.
            Vector3 forward = Vector3.ProjectOnPlane(direction, Vector3.up);
            forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : player.transform.forward;
            // Cross(up, forward) points to the swing's right, so each hit point is split into its
            // forward, sideways and height parts.
            Vector3 across = Vector3.Cross(Vector3.up, forward);

            List<EnemyAI> struck = new List<EnemyAI>();

            // The sphere reaches 0.5 past the rod's reach, over every layer and including
            // triggers. InSwing then narrows the hits to the arc.
            foreach (Collider collider in Physics.OverlapSphere(hand, Guns.Rod.Reach + 0.5f, ~0,
                QueryTriggerInteraction.Collide))
            {
                EnemyAI enemy = collider.GetComponentInParent<EnemyAI>();

                // An enemy with several colliders is counted once.
                if (enemy == null || enemy.isEnemyDead || struck.Contains(enemy))
                {
                    continue;
                }

                // ClosestPoint needs a convex collider; a concave mesh answers from its bounds.
                Vector3 nearness = (collider is MeshCollider mesh && !mesh.convex
                    ? collider.bounds.ClosestPoint(hand)
                    : collider.ClosestPoint(hand)) - hand;

                if (!Guns.InSwing(Vector3.Dot(nearness, forward), Vector3.Dot(nearness, across), nearness.y))
                {
                    continue;
                }

                // Nothing of the world may stand between the hand and the enemy.
                if (nearness.sqrMagnitude <= 0.01f ||
                    !Physics.Raycast(hand, nearness.normalized, Mathf.Max(0, nearness.magnitude - 0.04f),
                        Controller.WorldMask, QueryTriggerInteraction.Ignore))
                {
                    struck.Add(enemy);
                }
            }

            // Nobody in the arc: RE4Company's own knife hit decides.
            if (struck.Count == 0)
            {
                // With nobody in the arc, the native knife hit decides, and its answer becomes the
                // result.
                __result = NativeKnifeObjects.Hit(client, player, direction);
                return false;
            }

            foreach (EnemyAI enemy in struck)
            {
                // Each struck enemy takes a full hit and is stunned.
                DamageScale.FullHit(client, enemy, 1, direction);
                // jolt is in seconds; Stun takes milliseconds, so 2.5 becomes 2500.
                Stun(enemy, (int)(Guns.Rod.jolt * 1000f), true);
            }

            arcSwing = __result = true;
            return false;
        }
        catch (Exception error)
        {
            // After an exception, the caller's usual judgement runs.
            log.LogWarning("Stun Rod swing judged by RE4Gameplay's knife: " + error.Message);
            return true;
        }
    }

    /// <summary>
    /// When gripShifts has an entry for this index, the first child of the returned object is moved
    /// by that System.Numerics offset, added to its current local position.
    /// </summary>
    private static void ShiftGrip(int index, GameObject __result)
    {
        if (!gripShifts.TryGetValue(index, out System.Numerics.Vector3 shift) || __result == null ||
            __result.transform.childCount == 0)
        {
            return;
        }

        __result.transform.GetChild(0).localPosition += new Vector3(shift.X, shift.Y, shift.Z);
    }

    /// <summary>
    /// Poses a rig carrying a gun listed in carries. The right hand is placed at HipGrip, turned
    /// towards the target as aiming eases in, and the gun is put at the hand through the profile's
    /// wrist offset. The left hand is then placed on the carry bar or on the weapon's hold spot. If
    /// that spot is out of reach, the right hand is pulled towards the left shoulder and everything
    /// is re-solved once.
    /// </summary>
    private static void HoldHip(Re4Rig __instance, ActorPose pose, GameObject weapon)
    {
        // The bool in carries says whether the weapon may be posed while aiming. A non-aimable
        // weapon keeps its animation while aimed, and any action or climbing also skips this pose.
        if (hipBroken || pose == null || weapon == null || !carries.TryGetValue(pose.Weapon, out bool aimable) ||
            (!aimable && pose.Aiming) || !pose.Armed ||
            pose.Climbing || pose.Acting)
        {
            return;
        }

        try
        {
            HeldWeaponProfile profile = HeldWeaponRules.For(pose.Weapon);
            Transform body = __instance.transform;
            Transform neck = __instance.Bone(4);
            Transform shoulder = __instance.Bone(7);
            Transform elbow = __instance.Bone(8);
            Transform hand = __instance.Bone(10);
            Transform leftShoulder = __instance.Bone(13);
            Transform leftHand = __instance.Bone(16);

            // The profile's grip bone must be the same bone 10 used as the hand here. The weapon
            // also needs both a fist and a fist-back vector.
            if (profile.GripBone != 10 || neck == null || shoulder == null || elbow == null ||
                hand == null || leftShoulder == null || leftHand == null ||
                !fists.TryGetValue(pose.Weapon, out Vector3 fist) ||
                !fistBacks.TryGetValue(pose.Weapon, out Vector3 back))
            {
                return;
            }

            Camera camera = body.parent != null ? body.parent.GetComponent<Camera>() : null;

            // First person: RE4Company's own anchor.
            if (camera != null && fpAnchor != null)
            {
                body.localPosition = (Vector3)fpAnchor.GetValue(null);
            }

            float scale = Mathf.Max(0.0001f, body.lossyScale.x);
            float arm = (Vector3.Distance(shoulder.position, elbow.position) +
                         Vector3.Distance(elbow.position, hand.position)) / scale;
            Vector3 mirror = Vector3.left;
            Vector3 up = Vector3.up;
            Vector3 backward = Vector3.back;

            // The eye, where the lens is; in third person below the neck.
            Vector3 eye = camera != null ? body.InverseTransformPoint(camera.transform.position)
                                          : body.InverseTransformPoint(neck.position) + up * -RodEyeDrop * arm;

            // The gun's lean is the grip's, turned by the profile's yaw.
            Quaternion lean = Quaternion.Euler(0, profile.Yaw, 0) *
                Quaternion.LookRotation(Vector3.down, Vector3.right);
            Quaternion socket = Quaternion.LookRotation(body.TransformDirection(backward), body.TransformDirection(up));

            // For weapons in hip, the shared hipAimed flag replaces the pose's own aiming.
            bool aimed = hip.Contains(pose.Weapon) ? hipAimed : pose.Aiming;

            if (carryAim.Count > 32)
            {
                foreach (Re4Rig gone in carryAim.Keys.Where(r => r == null).ToList())
                {
                    carryAim.Remove(gone);
                }
            }

            carryAim.TryGetValue(__instance, out float blend);
            // This eases to 1 while aimed and back to 0 otherwise, taking AimEase seconds for the
            // full change. A rig seen for the first time starts at 0.
            blend = carryAim[__instance] = Mathf.MoveTowards(
                blend, aimed ? 1f : 0f, Time.deltaTime / AimEase);

            if (blend > 0f)
            {
                Vector3 wristAt = body.TransformPoint(eye + (mirror * HipGrip.x + up * HipGrip.y + backward * HipGrip.z) * arm);
                // First person aims at the laser's point within the weapon's range; third person,
                // 30 m along the pose's direction; with no direction, one unit backward from the
                // wrist.
                Vector3 target = camera != null
                    ? AimLaser.Target(camera, WeaponSpec.All[pose.Weapon].Range)
                    : pose.Direction.sqrMagnitude > 0.01f ? body.TransformPoint(eye) + pose.Direction.normalized * 30f
                                                           : wristAt + body.TransformDirection(backward);

                // A target within 0.1 m of the wrist is skipped, so LookRotation is never given a
                // near-zero direction.
                if ((target - wristAt).sqrMagnitude > 0.01f)
                {
                    // The aimed rotation is kept within AimTurn degrees of the carry socket.
                    Quaternion aiming = Quaternion.RotateTowards(socket,
                        Quaternion.LookRotation(target - wristAt, body.TransformDirection(up)), AimTurn);

                    socket = Quaternion.Slerp(socket, aiming, blend * blend * (3 - 2 * blend));
                }
            }

            Vector3 reach = eye + (mirror * HipGrip.x + up * HipGrip.y + backward * HipGrip.z) * arm;

            Vector3 shoulderPoint = body.InverseTransformPoint(shoulder.position);

            // The elbow hint is fixed: half an arm to the left, 0.6 forward and 0.3 down from the
            // shoulder.
            __instance.Arm(true, reach, shoulderPoint + (mirror * 0.5f + backward * -0.6f + up * -0.3f) * arm,
                socket * lean);

            // The gun at the right hand, offset by the profile's wrist.
            System.Numerics.Vector3 wristBone = HeldWeaponRules.Wrist(pose.Weapon);
            // Undoing lean leaves the gun at the socket, since the hand was solved to socket ×
            // lean. The position then puts the profile's wrist point on the hand.
            weapon.transform.rotation = hand.rotation * Quaternion.Inverse(lean);
            weapon.transform.position = hand.position - weapon.transform.TransformVector(
                new Vector3(wristBone.X, wristBone.Y, wristBone.Z));

            // The left fist's turn, from the weapon's own fist bar and back.
            Vector3 fistWorld = weapon.transform.TransformDirection(fist);
            Vector3 backWorld = weapon.transform.TransformDirection(back);
            Quaternion turn = Quaternion.LookRotation(fistWorld, backWorld) *
                Quaternion.Inverse(Quaternion.LookRotation(LeftFistBar, Vector3.up));
            // spot stays default unless the weapon's hold is read below.
            System.Numerics.Vector3 spot = default;

            // Left hand: on the carry bar, hollowed along and off the palm, for
            // the carried gun; at the weapon's own hold otherwise.
            Vector3 want;
            if (pose.Weapon == carried)
            {
                // The carry bar point is moved back along the fist's right by HollowAlong and off
                // the palm along the fist back by HollowPalm, both scaled to world units.
                want = weapon.transform.TransformPoint(new Vector3(
                    (float)Guns.CarryBar.X, (float)Guns.CarryBar.Y, (float)Guns.CarryBar.Z)) -
                    turn * Vector3.right * (HollowAlong * scale) +
                    backWorld.normalized * (HollowPalm * scale);
            }
            else if (!holds.TryGetValue(pose.Weapon, out spot))
            {
                // A weapon with neither the carry bar nor a hold spot leaves the left arm
                // animated, although the right arm is already posed.
                return;
            }
            else
            {
                want = weapon.transform.TransformPoint(
                    new Vector3(spot.X, spot.Y, spot.Z));
            }

            Vector3 leftPoint = body.InverseTransformPoint(leftShoulder.position);
            // This is the distance from the left shoulder to the spot, in arm lengths.
            float far = Vector3.Distance(leftShoulder.position, want) / scale / arm;

            // Out of the left arm's reach: the right hand comes in towards it.
            if (far > CarryReach)
            {
                // The pull points from the spot towards the left shoulder. Its length is the
                // excess distance, capped at CarryPullMost. For example, far 1.2, CarryReach 1 and
                // arm 0.6 give 0.12 before the scale.
                Vector3 pull = (leftShoulder.position - want).normalized *
                    Mathf.Min((far - CarryReach) * arm, CarryPullMost) * scale;

                // The right arm is solved again with the pulled reach. The gun, the fist turn and
                // the spot are then rebuilt from the moved hand.
                reach += body.InverseTransformVector(pull);
                __instance.Arm(true, reach,
                    shoulderPoint + (mirror * 0.5f + backward * -0.6f + up * -0.3f) * arm, socket * lean);
                weapon.transform.rotation = hand.rotation * Quaternion.Inverse(lean);
                weapon.transform.position = hand.position - weapon.transform.TransformVector(
                    new Vector3(wristBone.X, wristBone.Y, wristBone.Z));
                Vector3 movedFistWorld = weapon.transform.TransformDirection(fist);
                backWorld = weapon.transform.TransformDirection(back);
                turn = Quaternion.LookRotation(movedFistWorld, backWorld) *
                    Quaternion.Inverse(Quaternion.LookRotation(LeftFistBar, Vector3.up));
                want = pose.Weapon == carried
                    ? weapon.transform.TransformPoint(new Vector3(
                        (float)Guns.CarryBar.X, (float)Guns.CarryBar.Y, (float)Guns.CarryBar.Z)) -
                        turn * Vector3.right * (HollowAlong * scale) +
                        backWorld.normalized * (HollowPalm * scale)
                    : weapon.transform.TransformPoint(new Vector3(spot.X, spot.Y, spot.Z));
            }

            // The left wrist goes to the spot, with a fixed elbow hint down, right and slightly
            // back.
            __instance.Arm(false, body.InverseTransformPoint(want),
                leftPoint + (-up * 0.6f + -mirror * 0.6f + backward * 0.2f) * arm, turn);

            // This logs once per weapon and view. It reports how far the animated left wrist was
            // from the spot before the solve.
            if (carryLogged.Add((pose.Weapon, camera != null)))
            {
                log.LogInfo($"{WeaponSpec.All[pose.Weapon].Name} carry ({(camera != null ? "first" : "third")}" +
                    $" person): left wrist {Vector3.Distance(leftHand.position, want) / scale * 100:0.0} cm from where it" +
                    $" should hold, that spot {Vector3.Distance(leftShoulder.position, want) / scale / arm:F2}" +
                    " arm lengths from the left shoulder");
            }
        }
        catch (Exception error)
        {
            // The hip carry is left to its default pose from here on.
            hipBroken = true;
            log.LogWarning("Gatling Gun carried as RE4Gameplay carries it: " + error.Message);
        }
    }

    /// <summary>
    /// Returns false only for the bomb. A null pose gives true.
    /// </summary>
    private static bool NoDiscAim(ActorPose pose)
    {
        return pose == null || pose.Weapon != bomb;
    }

    /// <summary>
    /// Lowers the hips by amount, measured in leg lengths, and leans the spine. Each leg is then
    /// re-solved so the feet stay where they were.
    /// </summary>
    private static void Crouch(Re4Rig rig, float amount)
    {
        Transform hips = rig.Bone(0);
        Transform spine = rig.Bone(1);

        if (hips == null || spine == null)
        {
            return;
        }

        (Transform thigh, Transform knee, Transform foot, float sign)[] legs = {
            (rig.Bone(18), rig.Bone(19), rig.Bone(20), 1f),
            (rig.Bone(22), rig.Bone(23), rig.Bone(24), -1f),
        };

        if (legs.Any(l => l.thigh == null || l.knee == null || l.foot == null))
        {
            return;
        }

        // The body's own frame, and the leg's length as the measure of the crouch.
        Transform body = rig.transform;
        Vector3 up = body.TransformDirection(Vector3.up).normalized;
        Vector3 back = body.TransformDirection(Vector3.back).normalized;
        Vector3 side = body.TransformDirection(Vector3.left).normalized;
        // Only the first leg's length is used as the measure for both legs.
        float leg = Vector3.Distance(legs[0].thigh.position, legs[0].knee.position) +
                    Vector3.Distance(legs[0].knee.position, legs[0].foot.position);

        // The feet stay where they stood before the hips go down.
        (Vector3 position, Quaternion rotation)[] feet =
            legs.Select(l => (l.foot.position, l.foot.rotation)).ToArray();

        // At amount 1, the hips drop CrouchDown and move CrouchBack, both in leg lengths.
        hips.position += (-up * CrouchDown - back * CrouchBack) * (leg * amount);
        // The spine leans about the axis Cross(up, back), by CrouchLean times amount degrees.
        spine.rotation = Quaternion.AngleAxis(CrouchLean * amount, Vector3.Cross(up, back)) * spine.rotation;

        // Each leg is solved back to its foot, the knee pointing back and out.
        for (int i = 0; i < legs.Length; i++)
        {
            (Transform thigh, Transform knee, Transform foot, float sign) = legs[i];

            // The pole hint sits one leg length back from the thigh and a quarter leg to the side,
            // so the knee bends back and out.
            Re4Rig.SolveLimb(thigh, knee, foot, feet[i].position,
                thigh.position + (back + side * (0.25f * sign)) * leg);
            // The foot's rotation is restored after the solve.
            foot.rotation = feet[i].rotation;
        }
    }

    private static void NoBombLaser(Controller controller, ref GameObject weapon)
    {
        // The weapon is cleared only when a bomb exists and the controller holds it.
        if (controller != null && bomb >= 0 && controller.State.Weapon == bomb)
        {
            weapon = null;
        }
    }

    /// <summary>
    /// Builds a closed world-space line of RingPoints points at the given width. The points
    /// themselves are not placed here.
    /// </summary>
    private static LineRenderer Ring(string name, float width)
    {
        // The material is created on the first call and shared by every ring after that.
        if (ringColour == null)
        {
            ringColour = new Material(RE4Company.WeaponEffects.Material());

            UnityEngine.Color tell = new UnityEngine.Color(1, 0.35f, 0.08f, 1);

            // Only the colour properties the shader actually has are set. The emissive colour is
            // doubled.
            if (ringColour.HasProperty("_UnlitColor")) { ringColour.SetColor("_UnlitColor", tell); }
            if (ringColour.HasProperty("_EmissiveColor")) { ringColour.SetColor("_EmissiveColor", tell * 2); }
            if (ringColour.HasProperty("_Color")) { ringColour.color = tell; }
        }

        LineRenderer ring = new GameObject(name).AddComponent<LineRenderer>();

        ring.sharedMaterial = ringColour;
        ring.useWorldSpace = true;
        ring.loop = true;
        ring.positionCount = RingPoints;
        ring.startWidth = ring.endWidth = width;
        ring.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        ring.receiveShadows = false;
        return ring;
    }
}
