/*
 * Harmony patches that fit extra guns into an existing weapon system. Most of them redirect a
 * gun's index to the stock weapon it is posed like, the scope it borrows or its template. Prefix
 * and postfix pairs carry the gun's own index through __state, so the gun can still get its own
 * fore-end, sights, dot, sounds and starter stock. ClaspPatches and Patches resolve private types,
 * fields and methods by reflection into static handles that the patch methods read, and throw when
 * a checked one is missing. Shared static state links the pieces: clasped tracks fitted gloves per
 * character root, sightsMoved carries the last sight shift between frames, and reloading and
 * shotRounds hold only during one Session.Apply call.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using RE4Company;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace RE5Arsenal
{
    public sealed partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Resolves the WeaponHands members that the glove code reads and writes, then hooks
        /// ClaspHand after WeaponHands.Apply. Any missing member throws here rather than later
        /// inside ClaspHand.
        /// </summary>
        void ClaspPatches()
        {
            // Of reads the handSwap field when it is called, not when it is declared, so handSwap
            // has to be set before the first call below.
            FieldInfo Of(string name) =>
                AccessTools.Field(handSwap, name)
                ?? throw new MissingFieldException("WeaponHands", name);
            handSwap = Internal("WeaponHands");
            (swapLeft, swapOriginals, swapWeapon) = (Of("left"), Of("originalLeft"), Of("weapon"));
            // Only the Attach overload that takes a GameObject and a string is wanted, matching
            // how ClaspHand invokes it with the root and a glove name.
            attachHand = AccessTools.Method(typeof(Assets), "Attach",
                             new[] { typeof(GameObject), typeof(string) })
                         ?? throw new MissingMethodException("Assets", "Attach");
            // The patch is registered under its own Harmony id, separate from Patcher.
            new Harmony("evnonor.re5gameplay.clasp").Patch(
                AccessTools.Method(handSwap, "Apply")
                ?? throw new MissingMethodException("WeaponHands", "Apply"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(ClaspHand)));
        }

        /// <summary>After WeaponHands has set up a character, attach the glove
        /// that fits the held weapon and hide the gun's own left hands.</summary>
        static void ClaspHand(GameObject root, string character, ActorPose pose)
        {
            // An empty leftHands means gloves are off: either none were loaded, or the catch below
            // cleared them after a failure.
            if (leftHands.Count == 0 || root == null || pose == null)
            {
                return;                              // no glove support in this run
            }
            try
            {
                int rootId = root.GetInstanceID();
                // clasped keeps, per root instance id, the glove model fitted last and the grip it
                // was fitted for. A destroyed glove compares equal to null under Unity's equality,
                // so it counts as unbound.
                bool bound = clasped.TryGetValue(rootId, out var held)
                             && held.Glove != null;
                // A glove is wanted only when a weapon is out, the character is not climbing, no
                // knife action is playing, and the character has left-hand models.
                bool armed = pose.Armed && !pose.Climbing
                             && (!pose.Acting || pose.Action != "knife")
                             && leftHands.ContainsKey(character);
                int grip = armed ? LeftGrip(pose.Weapon) : -1;
                int template = armed ? WeaponSpec.Template(pose.Weapon) : -1;
                // The wrap test gives 1 when the template is in wraps, or when any wrapped weapon
                // is posed like the template, and 0 otherwise. The gun needs a glove when its grip
                // differs from that value. For example, a wrapped template with grip 1 is not
                // gloved, while grip 0 or 2 is.
                bool gloved = armed && grip != (wraps.Contains(template)
                                                || wraps.Any(w => Posed(w) == template) ? 1 : 0);
                // Nothing is done when the glove for this grip is already on, or when no glove is
                // wanted and none was fitted. This keeps repeated Apply calls from rebuilding the
                // model each time.
                if (gloved ? bound && held.Grip == grip : !bound)
                {
                    return;
                }
                // handSwap is a Type found at runtime, so the Type overload of GetComponent is
                // used. A root without that component has no hands to change.
                var swap = root.GetComponent(handSwap);
                if (swap == null)
                {
                    return;
                }
                if (!gloved)                         // not our weapon's hands
                {
                    // The record is forgotten so that a later armed call fits a new glove instead
                    // of stopping at the early return above.
                    clasped.Remove(rootId);
                    swapWeapon.SetValue(swap, -2);
                    return;
                }
                // Whatever sits in the left field, the hand WeaponHands made or an earlier glove,
                // is destroyed before the new model replaces it.
                if (swapLeft.GetValue(swap) is GameObject old && old != null)
                {
                    UnityEngine.Object.Destroy(old);
                }
                // leftHands maps each character to glove names indexed by grip, and the grip from
                // LeftGrip is used directly as that index.
                var glove = leftHands[character][grip];
                // Attach is static, hence the null target. It receives the root and the glove name
                // and returns the attached model, which is stored as the new left hand.
                GameObject model = (GameObject)attachHand.Invoke(null, new object[] { root, glove });
                swapLeft.SetValue(swap, model);
                // The component's original left-hand objects are only deactivated, not destroyed,
                // and null entries are skipped.
                foreach (var original in (GameObject[])swapOriginals.GetValue(swap))
                {
                    if (original != null)
                    {
                        original.SetActive(false);
                    }
                }
                clasped[rootId] = (model, grip);
            }
            catch (Exception e)
            {
                // Any failure, including one thrown inside Attach and wrapped by Invoke, empties
                // leftHands so every later call stops at the first check. The inner exception's
                // message is logged because it names the real cause.
                leftHands.Clear();
                log.LogWarning("Left hand not fitted to the gun: "
                               + (e.InnerException ?? e).Message);
            }
        }

        /// <summary>Put back the parts saved before the first-person model
        /// was built.</summary>
        static void EverydayHands(PlayableCharacter who)
        {
            // This runs as the finalizer of FirstPersonViewModel.Create, so it also runs when
            // Create throws. Nulling everydayParts makes each saved set be copied back once, and
            // who.Parts must be at least as long as the saved array.
            if (everydayParts != null)
            {
                Array.Copy(everydayParts, who.Parts, everydayParts.Length);
                everydayParts = null;
            }
        }

        /// <summary>WeaponHands' bindings, loaded from weapon_hands.json
        /// when it holds none yet.</summary>
        static Traverse<WeaponHandBinding[]> HandBindings()
        {
            // Traverse.Create over a Type reaches the static bindings field of WeaponHands.
            var bindings = Traverse.Create(Internal("WeaponHands"))
                                   .Field<WeaponHandBinding[]>("bindings");
            string path = Path.Combine(RE4Company.Plugin.AssetPath, "weapon_hands.json");
            // Only a null value is filled in: a present file is parsed into its catalog's
            // bindings, and a missing file gives an empty array. Once the field holds an array,
            // later calls leave it alone.
            bindings.Value ??= File.Exists(path)
                ? UiDataJson.Read<WeaponHandCatalog>(File.ReadAllText(path), "weapon hands").bindings
                : System.Array.Empty<WeaponHandBinding>();
            return bindings;
        }

        /// <summary>
        /// Registers the remaining patches on Patcher and resolves the reflection handles their
        /// patch methods use. Session.Apply, Assets.Weapon, Presentation.Act and
        /// FirstPersonViewModel.Tick each get several Patch calls; Harmony adds each call's patches
        /// to those already there.
        /// </summary>
        void Patches()
        {
            var harmony = Patcher;
            // The remap prefixes take a ref int whose name must match the target's parameter
            // (weapon or index), because Harmony binds patch arguments by name.
            var remapWeapon = new HarmonyMethod(typeof(Plugin), nameof(RemapWeapon));
            var remapIndex = new HarmonyMethod(typeof(Plugin), nameof(RemapIndex));
            var remapScope = new HarmonyMethod(typeof(Plugin), nameof(RemapScope));
            // Both scope queries are answered for the borrowed scope's weapon or for the template,
            // never for the gun's own index.
            harmony.Patch(AccessTools.Method(typeof(ScopeRules), "Supported"), prefix: remapScope);
            harmony.Patch(AccessTools.Method(typeof(ScopeRules), "Maximum"), prefix: remapScope);
            harmony.Patch(AccessTools.Method(typeof(MotionRules), "Grip"), prefix: remapWeapon);
            // CopiedProfile and OwnForeEnd share one __state, which carries the gun's own index
            // from the prefix to the postfix.
            harmony.Patch(AccessTools.Method(typeof(HeldWeaponRules), "For"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(CopiedProfile)),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(OwnForeEnd)));
            harmony.Patch(AccessTools.Method(typeof(HeldWeaponRules), "SupportIK"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(ReachForeEnd)));
            // HandBefore records the support hand's position before Support runs, and ReportHand
            // compares it with the position afterwards.
            harmony.Patch(AccessTools.Method(typeof(HeldWeaponPlacement), "Support"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(HandBefore)),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(ReportHand)));
            harmony.Patch(AccessTools.Method(typeof(HeldWeaponRules), "Wrist"), prefix: remapIndex);
            harmony.Patch(AccessTools.Method(typeof(SourceGripAim), "Apply"), prefix: remapIndex);
            // A postfix on the Loadout constructor, so every new Loadout is checked for the
            // starter gun.
            harmony.Patch(AccessTools.Constructor(typeof(Loadout)),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(GrantStarter)));
            harmony.Patch(AccessTools.Method(typeof(Loadout), "Reload"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(ReloadBefore)),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(ReloadLog)));
            harmony.Patch(AccessTools.Method(typeof(Assets), "Character"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(KeepMotions)));
            harmony.Patch(AccessTools.Method(typeof(Assets), "SizeCharacter"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(OwnHeight)));

            // FirstPersonViewModel is found by name. Its static root, weapon and weaponIndex
            // fields are read by the Tick postfixes below.
            Type viewModel = Internal("FirstPersonViewModel");
            // EverydayHands, as a finalizer, puts back the parts saved before Create, also when
            // Create throws.
            harmony.Patch(AccessTools.Method(viewModel, "Create"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(FirstPersonHands)),
                finalizer: new HarmonyMethod(typeof(Plugin), nameof(EverydayHands)));
            firstPersonRoot = AccessTools.Field(viewModel, "root");
            firstPersonWeapon = AccessTools.Field(viewModel, "weapon");
            firstPersonIndex = AccessTools.Field(viewModel, "weaponIndex");
            firstPersonCharacter = AccessTools.Field(viewModel, "character");
            harmony.Patch(AccessTools.Method(viewModel, "Tick"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(RegripFirstPerson)));
            // KeepSightsInView and ProjectDot read these three fields without null checks, so
            // loading stops here if one is missing; character is not checked.
            if (firstPersonRoot == null || firstPersonWeapon == null || firstPersonIndex == null)
            {
                throw new MissingFieldException("FirstPersonViewModel", "root, weapon or weaponIndex");
            }
            harmony.Patch(AccessTools.Method(viewModel, "Tick"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(KeepSightsInView)));
            // Priority.Last runs ProjectDot after the other Tick postfixes, so the dot is placed
            // against the view model where KeepSightsInView left it.
            harmony.Patch(AccessTools.Method(viewModel, "Tick"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(ProjectDot)) { priority = Priority.Last });
            harmony.Patch(AccessTools.Method(typeof(SourceGripAim), "Actor"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(ReportAimView)));

            findPlayer = AccessTools.Method(typeof(Session), "FindPlayer")
                         ?? throw new MissingMethodException("Session", "FindPlayer");
            harmony.Patch(AccessTools.Method(typeof(Assets), "Weapon"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(AddJet)));
            harmony.Patch(AccessTools.Method(typeof(Presentation), "Act"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(FeedJets)));
            harmony.Patch(AccessTools.Method(typeof(Session), "Apply"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(NoKick)));

            projectile = AccessTools.Inner(typeof(ArsenalCombat), "Projectile")
                         ?? throw new MissingMemberException("ArsenalCombat", "Projectile");
            shots = AccessTools.Field(typeof(ArsenalCombat), "shots")
                    ?? throw new MissingFieldException("ArsenalCombat", "shots");
            // The projectile's fields are only checked here, not stored, so a missing one stops
            // loading before the bomb patches are registered.
            foreach (string field in new[] { "Client", "Position", "Velocity", "Power", "Shot", "Mode", "Expires", "Detonate" })
            {
                if (AccessTools.Field(projectile, field) == null)
                {
                    throw new MissingFieldException("ArsenalCombat.Projectile", field);
                }
            }
            model = AccessTools.Method(typeof(Assets), "Model", new[] { typeof(string) })
                    ?? throw new MissingMethodException("Assets", "Model");
            // The enemy type is taken from the second parameter of CombatImpact.Hit rather than by
            // name, and its members are then resolved on it.
            enemy = AccessTools.Method(typeof(CombatImpact), "Hit").GetParameters()[1].ParameterType;
            enemyDead = AccessTools.Field(enemy, "isEnemyDead")
                        ?? throw new MissingFieldException("EnemyAI", "isEnemyDead");
            // In the same way, the round type comes from the first parameter of LeonSuit.Register,
            // and its Instance and inShipPhase are looked up on it.
            Type roundType = typeof(LeonSuit).GetMethod("Register").GetParameters()[0].ParameterType;
            round = AccessTools.Property(roundType, "Instance")
                    ?? throw new MissingMemberException("StartOfRound", "Instance");
            inOrbit = AccessTools.Field(roundType, "inShipPhase")
                      ?? throw new MissingFieldException("StartOfRound", "inShipPhase");
            harmony.Patch(AccessTools.Method(typeof(ArsenalCombat), "Fire"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(LayBomb)));
            harmony.Patch(AccessTools.Method(typeof(ArsenalCombat), "Tick"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(WatchBombs)));
            harmony.Patch(AccessTools.Method(typeof(Session), "Apply"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(SeeBombs)));
            combatOrigin = AccessTools.Method(typeof(Controller), "CombatOrigin")
                           ?? throw new MissingMethodException("Controller", "CombatOrigin");
            stagger = AccessTools.Method(typeof(Director), "Stagger")
                      ?? throw new MissingMethodException("Director", "Stagger");
            networkId = AccessTools.Property(enemy, "NetworkObjectId")
                        ?? throw new MissingMemberException("EnemyAI", "NetworkObjectId");
            // clone is not checked here; OwnForeEnd looks it up again if it is null.
            clone = AccessTools.Method(typeof(object), "MemberwiseClone");

            harmony.Patch(AccessTools.Method(typeof(Assets), "Knife"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(AddRod)));
            harmony.Patch(AccessTools.Method(typeof(Presentation), "Act"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(ShowRod)));
            harmony.Patch(AccessTools.Method(typeof(Director), "Melee"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(WideSwing)),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(ShockEnemy)));
            harmony.Patch(AccessTools.Method(typeof(Session), "Request"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(SayHello)));
            harmony.Patch(AccessTools.Method(typeof(Session), "Process"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(Heard)));
            // Unlimit is a finalizer, so it runs after Deliver even when Deliver throws.
            harmony.Patch(AccessTools.Method(typeof(Session), "Deliver"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(Limit)),
                finalizer: new HarmonyMethod(typeof(Plugin), nameof(Unlimit)));
            harmony.Patch(AccessTools.Method(typeof(Session), "Detach"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(LeftLobby)));

            // A second postfix on Assets.Weapon, next to AddJet, adds the red dot to guns that
            // have one.
            harmony.Patch(AccessTools.Method(typeof(Assets), "Weapon"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(AddDot)));
            harmony.Patch(AccessTools.Method(typeof(UiArt), "Sprite"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(BorrowedScopeArt)));
            Type scopeView = Internal("ScopeView");
            scoped = AccessTools.Property(scopeView, "Active")
                      ?? throw new MissingMemberException("ScopeView", "Active");
            harmony.Patch(AccessTools.Method(scopeView, "Tick"),
                finalizer: new HarmonyMethod(typeof(Plugin), nameof(NightSight)));
            // ReloadBegins and ReloadEnds bracket Session.Apply, so the flags OwnReloadSound reads
            // are set only while a packet is being applied.
            harmony.Patch(AccessTools.Method(typeof(Session), "Apply"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(ReloadBegins)),
                finalizer: new HarmonyMethod(typeof(Plugin), nameof(ReloadEnds)));
            harmony.Patch(AccessTools.Method(typeof(Assets), "Play"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(OwnReloadSound)));
        }

        /// <summary>The stock weapon an RE5 gun takes its poses from; any
        /// other weapon is its own.</summary>
        static int Posed(int weapon) =>
            weapon >= baseCount && weapon < baseCount + poses.Length ? poses[weapon - baseCount] : weapon;

        /// <summary>
        /// Stock and unknown indices pass through Posed unchanged. For example, with baseCount 40
        /// and three poses, weapon 41 becomes poses[1] and weapon 43 stays 43.
        /// </summary>
        static void RemapWeapon(ref int weapon) => weapon = Posed(weapon);

        /// <summary>
        /// The same remap, for targets whose parameter is named index.
        /// </summary>
        static void RemapIndex(ref int index) => index = Posed(index);

        /// <summary>A gun with a borrowed scope answers as that scope's
        /// weapon, any other as its template.</summary>
        static void RemapScope(ref int weapon) =>
            weapon = scopes.TryGetValue(weapon, out int scope) ? scope : Template(weapon);

        /// <summary>Asks for the profile of the weapon the gun is posed like;
        /// __state keeps the gun for OwnForeEnd.</summary>
        static void CopiedProfile(ref int weapon, out int __state)
        {
            // The gun's own index goes out through __state before the argument is replaced,
            // because OwnForeEnd needs it after For has answered for the stock weapon.
            __state = weapon;
            weapon = Posed(weapon);
        }

        /// <summary>Puts the gun's own fore-end (Guns.Holds) on a copy of
        /// that profile, so the stock weapon keeps its own.</summary>
        static void OwnForeEnd(int __state, ref HeldWeaponProfile __result)
        {
            // Guns without an entry in holds keep the stock weapon's profile as returned.
            if (__result == null || !holds.TryGetValue(__state, out System.Numerics.Vector3 hold))
            {
                return;
            }
            // MemberwiseClone makes a shallow copy, so setting ForeEnd on it leaves the profile
            // For returned, which the stock weapon also uses, unchanged.
            __result = (HeldWeaponProfile)(clone ??= AccessTools.Method(typeof(object), "MemberwiseClone")).Invoke(__result, null);
            __result.ForeEnd = hold;
        }

        /// <summary>A gun with its own fore-end always brings the support
        /// hand to it.</summary>
        static void ReachForeEnd(int weapon, ref bool __result)
        {
            // Only guns with their own fore-end force this true; every other weapon keeps the
            // original answer.
            if (holds.ContainsKey(weapon))
            {
                __result = true;
            }
        }

        /// <summary>The hand that does not hold the grip: 10 when the grip is
        /// on bone 16, else 16.</summary>
        static Transform SupportHand(Re4Rig rig, int weapon) =>
            rig.Bone(HeldWeaponRules.For(weapon).GripBone == 16 ? 10 : 16);

        /// <summary>Where the support hand was before Support pinned it, for
        /// ReportHand.</summary>
        static void HandBefore(Re4Rig rig, ActorPose pose, out Vector3? __state)
        {
            // __state stays null unless the gun has its own fore-end and a support hand bone is
            // found, and a null __state makes ReportHand return at once.
            __state = null;
            Transform hand = rig != null && pose != null && holds.ContainsKey(pose.Weapon)
                ? SupportHand(rig, pose.Weapon) : null;
            if (hand != null)
            {
                __state = hand.position;
            }
        }

        /// <summary>Logs once per gun, view and aim how far Support moved the
        /// hand and how far from the gun's fore-end it ended.</summary>
        static void ReportHand(Re4Rig rig, GameObject weapon, ActorPose pose, Vector3? __state)
        {
            if (!__state.HasValue || weapon == null || !holds.TryGetValue(pose.Weapon, out var hold))
            {
                return;
            }
            // The rig counts as first person when its parent carries a Camera.
            bool firstPerson = rig.transform.parent != null && rig.transform.parent.GetComponent<Camera>() != null;
            Transform hand = SupportHand(rig, pose.Weapon);
            // handsReported keeps each (gun, view, aim) triple it has seen, so a failed Add means
            // this case was logged already.
            if (hand == null || !handsReported.Add((pose.Weapon, firstPerson, pose.Aiming)))
            {
                return;
            }
            // The fore-end offset is in the gun's local space, so TransformPoint gives its world
            // position for comparison with the hand.
            Vector3 foreEnd = weapon.transform.TransformPoint(new Vector3(hold.X, hold.Y, hold.Z));
            // Distances are in world units, multiplied by 100 for the centimetre figures in the
            // message.
            log.LogInfo($"{WeaponSpec.All[pose.Weapon].Name} support hand ({(firstPerson ? "first" : "third")} person, "
                        + $"{(pose.Aiming ? "aimed" : "lowered")}): moved {Vector3.Distance(__state.Value, hand.position) * 100f:0.0} cm, "
                        + $"{Vector3.Distance(hand.position, foreEnd) * 100f:0.0} cm from the fore-end");
        }

        /// <summary>Every new case gets the RE5 starter gun, loaded, when
        /// there is room for it.</summary>
        static void GrantStarter(Loadout __instance)
        {
            // FindIndex gives -1 when the starter is missing from Guns.All, which makes starter
            // baseCount - 1 and fails the check below. With baseCount 40 and the starter third in
            // Guns.All, starter is 42.
            int starter = baseCount + Array.FindIndex(Guns.All, g => g.Name == Guns.Starter);
            // Nothing is granted if the case already owns the gun or Add refuses it, so a gun
            // already held is not refilled.
            if (starter < baseCount || __instance.Owns(starter) || !__instance.Add(Guns.Starter, 1))
            {
                return;
            }
            // The new gun starts with a full magazine at its capacity.
            __instance.Loaded[starter] = __instance.Capacity(starter);
        }

        /// <summary>
        /// Saves the magazine count before Reload, or -1 for an index outside Loaded, which tells
        /// ReloadLog to skip.
        /// </summary>
        static void ReloadBefore(Loadout __instance, int weapon, out int __state)
        {
            __state = weapon >= 0 && weapon < __instance.Loaded.Length ? __instance.Loaded[weapon] : -1;
        }

        /// <summary>Logs the first 20 reloads of RE5 guns: the magazine before
        /// and after, and the ammunition left in the case.</summary>
        static void ReloadLog(Loadout __instance, int weapon, int __state)
        {
            // Because of short-circuiting, the counter goes up only when every earlier test
            // passes, so it counts RE5 reloads alone; values 0 to 19 log and then logging stops.
            if (__state < 0 || weapon < baseCount || weapon >= baseCount + Guns.All.Length || reloadsLogged++ >= 20)
            {
                return;
            }
            var spec = WeaponSpec.All[weapon];
            log.LogInfo($"{spec.Name} reloaded: {__state} to {__instance.Loaded[weapon]} of {__instance.Capacity(weapon)}, "
                        + $"{__instance.Count(spec.Ammo)} {spec.Ammo} left");
        }

        // Where KeepSightsInView left the view model last frame, and by how much it had moved it.
        static (Vector3 Placed, Vector3 Shift) sightsMoved;

        /// <summary>While aiming in first person, moves the view model so the
        /// gun's top sits SightClearance under the line of sight (a sighted
        /// gun's top is set so the line runs through the sight), then drops
        /// and pulls back the guns in Guns.AimDrops.</summary>
        static void KeepSightsInView()
        {
            // root is a static field, so GetValue takes null; with no view model there is nothing
            // to move.
            if (!(firstPersonRoot.GetValue(null) is GameObject root) || root == null)
            {
                return;
            }
            // A view model that Tick did not pose again this frame still carries the last move,
            // which is taken back first so it does not add up.
            if (root.transform.localPosition == sightsMoved.Placed)
            {
                root.transform.localPosition -= sightsMoved.Shift;
            }
            // The position is recorded with no shift before the checks below, so a frame that
            // returns early leaves nothing to take back next frame.
            sightsMoved = (root.transform.localPosition, Vector3.zero);
            Controller control = Controller.Instance;
            Camera camera = Controller.Player?.gameplayCamera;
            // The move applies only while armed and aiming, with a weapon view model whose index
            // has a top height in tops.
            if (control == null || camera == null || !control.Armed || !control.Aiming
                || !(firstPersonWeapon.GetValue(null) is GameObject weapon) || weapon == null
                || !(firstPersonIndex.GetValue(null) is int index) || !tops.TryGetValue(index, out float top))
            {
                return;
            }
            Transform view = camera.transform;
            // above is the height of the gun's top over the line of sight, measured along the
            // camera's up axis.
            float above = view.InverseTransformPoint(weapon.transform.TransformPoint(new Vector3(0f, top, 0f))).y;
            // Guns missing from aimDrops get a zero drop, so only the sight correction applies to
            // them.
            aimDrops.TryGetValue(index, out Vector2 drop);
            Vector3 was = root.transform.localPosition;
            // The root goes down by above + SightClearance + drop.x and back by drop.y, which
            // leaves the top SightClearance + drop.x under the line. With above 0.02,
            // SightClearance 0.01 and no drop, it moves 0.03 down and the top ends 0.01 under.
            root.transform.position -= view.up * (above + SightClearance + drop.x) + view.forward * drop.y;
            // The local shift is kept so the next frame can take it back if Tick has not posed the
            // root again.
            sightsMoved = (root.transform.localPosition, root.transform.localPosition - was);
        }

        /// <summary>Keeps the first-person red dot where the line of sight
        /// crosses the sight's glass, so it marks the aim; off the glass it is
        /// hidden.</summary>
        static void ProjectDot()
        {
            Camera camera = Controller.Player?.gameplayCamera;
            // An empty dots table means no dot is shown, whether no gun has one or AddDot failed
            // and cleared it.
            if (dots.Count == 0 || camera == null
                || !(firstPersonWeapon.GetValue(null) is GameObject weapon) || weapon == null)
            {
                return;
            }
            int index = (int)firstPersonIndex.GetValue(null);
            // Find searches only direct children, which is where AddDot parents the dot.
            Transform pip = weapon.transform.Find(DotName);
            if (pip == null || !dots.TryGetValue(index, out Vector3 dot) || !openings.TryGetValue(index, out Vector2 opening))
            {
                return;
            }
            // The eye and the look in the gun's own frame, measured from the glass at the dot.
            Vector3 eye = weapon.transform.InverseTransformPoint(camera.transform.position) - dot;
            // look is a direction, so it is transformed by rotation and scale only, without the
            // position.
            Vector3 look = weapon.transform.InverseTransformDirection(camera.transform.forward);
            // OnGlass takes the eye relative to the dot, the look direction and the opening's two
            // sizes; a null answer hides the dot.
            var glass = Guns.OnGlass(eye.x, eye.y, eye.z, look.x, look.y, look.z, opening.x, opening.y);
            pip.gameObject.SetActive(glass.HasValue);
            if (glass.HasValue)
            {
                // The hit's X and Y are offsets from the dot in the gun's local frame, and the dot
                // keeps its depth.
                pip.localPosition = dot + new Vector3((float)glass.Value.X, (float)glass.Value.Y, 0f);
            }
        }

        /// <summary>Logs once per gun and view where the eye sits over an
        /// aimed RE5 gun's top, as RE4Gameplay aims it.</summary>
        static void ReportAimView(Re4Rig rig, GameObject weapon, ActorPose pose)
        {
            if (rig == null || weapon == null || pose == null || !pose.Aiming || !tops.TryGetValue(pose.Weapon, out float top))
            {
                return;
            }
            // The rig counts as first person when its parent carries a Camera.
            Camera camera = rig.transform.parent != null ? rig.transform.parent.GetComponent<Camera>() : null;
            // Third person has no eye, so the neck stands in.
            Transform eye = camera != null ? camera.transform : rig.Bone(4);
            // viewsReported keeps each (gun, first person) pair, so each combination is logged
            // once.
            if (eye == null || !viewsReported.Add((pose.Weapon, camera != null)))
            {
                return;
            }
            // seen is the eye in the gun's local frame; its height over top and its sideways x are
            // logged in centimetres.
            Vector3 seen = weapon.transform.InverseTransformPoint(eye.position);
            log.LogInfo($"{WeaponSpec.All[pose.Weapon].Name} aimed ({(camera != null ? "first" : "third")} person): "
                        + $"eye {(seen.y - top) * 100f:0.0} cm over the top, {seen.x * 100f:0.0} cm across");
        }

        /// <summary>Notes whether the packet being applied is a reload or a
        /// shot, and how many rounds a shot fires.</summary>
        static void ReloadBegins(Packet p)
        {
            // A reload is an anim packet whose text is reload. A shot packet counts rounds only
            // when its Index is a valid weapon, and is 0 otherwise.
            reloading = p.Op == "anim" && p.Text == "reload";
            shotRounds = p.Op == "shot" && p.Index >= 0 && p.Index < WeaponSpec.All.Length
                ? RoundsFired(p)
                : 0;
        }

        /// <summary>
        /// Clears both flags whether Apply returned or threw, and hands the exception back
        /// unchanged so Harmony rethrows it; null means there was none.
        /// </summary>
        static Exception ReloadEnds(Exception __exception)
        {
            reloading = false;
            shotRounds = 0;
            return __exception;
        }

        static int RoundsFired(Packet p)
        {
            var spec = WeaponSpec.All[p.Index];
            // Burst weapons with limited ammunition fire up to Burst rounds, but no more than
            // Loaded + 1 and never fewer than 1. With Burst 3, Loaded 1 gives 2 and Loaded 5 gives
            // 3. Any other weapon fires 1.
            if (spec.Burst > 1 && !spec.Infinite)
            {
                return Math.Max(1, Math.Min(spec.Burst, p.Loaded + 1));
            }
            return 1;
        }

        /// <summary>Plays the burst's follow-up shot sound while a shot is
        /// applied, and the weapon's own reload sound while a reload is.</summary>
        static void OwnReloadSound(ref string bank, ref int index)
        {
            if (shotRounds > 0)
            {
                // ref parameters cannot be captured in a lambda, so the bank and index are copied
                // first.
                string playing = bank;
                int number = index;
                var spec = WeaponSpec.All.FirstOrDefault(w => w.Sound == playing && w.ShotSound == number);
                // A follow-up sound numbered 200 + shotRounds is used only while shotRounds is
                // below Burst and its file exists. With shotRounds 2 the file is bank_202.wav and
                // index becomes 202. A shot always returns here, so the reload swap is never tried
                // during one.
                if (spec != null && shotRounds < spec.Burst
                    && File.Exists(string.Format("{0}_{1:000}.wav", bank, 200 + shotRounds)))
                {
                    index = 200 + shotRounds;
                }
                return;
            }
            if (!reloading || Controller.Instance == null)
            {
                return;
            }
            // The reload sound is matched to the local controller's current weapon, not to the
            // packet being applied.
            int weapon = Controller.Instance.State.Weapon;
            if (reloadSounds.Contains(weapon))
            {
                var spec = WeaponSpec.All[weapon];
                // Only the stock reload wave of the weapon's motion bank is replaced, by entry 2
                // of the weapon's own sound bank.
                if (bank == spec.MotionBank && index == spec.ReloadWave)
                {
                    bank = spec.Sound;
                    index = 2;
                }
            }
        }

        /// <summary>Swaps a scope sprite name for its borrowed art.</summary>
        static void BorrowedScopeArt(ref string name)
        {
            if (scopeArt.TryGetValue(name, out var art))
            {
                name = art;
            }
        }

        /// <summary>Adds a small glowing red sphere at the dot position of
        /// the weapons that have one.</summary>
        static void AddDot(int index, GameObject __result)
        {
            // Only weapons listed in dots get a dot; __result is the model Assets.Weapon built for
            // that index.
            if (__result == null || !dots.TryGetValue(index, out Vector3 at))
            {
                return;
            }
            try
            {
                // One material is made on first use and shared by every dot.
                if (dotRed == null)
                {
                    dotRed = new Material(WeaponEffects.Material());
                    // Each color is set only if the shader has that property, so other shaders
                    // keep their defaults.
                    if (dotRed.HasProperty("_UnlitColor"))
                    {
                        // Full red, with green and blue both at 0.05.
                        dotRed.SetColor("_UnlitColor", new Color(1f, 0.05f, 0.05f, 1f));
                    }
                    if (dotRed.HasProperty("_EmissiveColor"))
                    {
                        dotRed.SetColor("_EmissiveColor", new Color(1f, 0.05f, 0.05f));
                    }
                }
                var pip = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                // The collider is removed so the dot takes no part in physics; Unity's Destroy
                // acts at the end of the frame.
                UnityEngine.Object.Destroy(pip.GetComponent<Collider>());
                // ProjectDot finds the dot by this name among the gun's direct children.
                pip.name = DotName;
                // Passing false keeps at as a position in the gun's own frame, the frame the dots
                // table uses.
                pip.transform.SetParent(__result.transform, false);
                pip.transform.localPosition = at;
                // Scaled to 0.003 units across.
                pip.transform.localScale = Vector3.one * 0.003f;
                var render = pip.GetComponent<Renderer>();
                render.sharedMaterial = dotRed;
                render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            catch (Exception e)
            {
                // Clearing dots stops AddDot for later weapons and makes ProjectDot return at
                // once.
                dots.Clear();
                log.LogWarning("Red dot not shown: " + e.Message);
            }
        }
    }
}
