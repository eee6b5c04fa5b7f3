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
        void ClaspPatches()
        {
            // Of reads handSwap when it is called, so handSwap must be assigned before the first
            // call.
            FieldInfo Of(string name) =>
                AccessTools.Field(handSwap, name)
                ?? throw new MissingFieldException("WeaponHands", name);
            handSwap = Internal("WeaponHands");
            (swapLeft, swapOriginals, swapWeapon) = (Of("left"), Of("originalLeft"), Of("weapon"));
            // Every lookup throws if missing, so the postfix is never installed with an unresolved
            // field or method.
            attachHand = AccessTools.Method(typeof(Assets), "Attach",
                             new[] { typeof(GameObject), typeof(string) })
                         ?? throw new MissingMethodException("Assets", "Attach");
            new Harmony("evnonor.re5gameplay.clasp").Patch(
                AccessTools.Method(handSwap, "Apply")
                ?? throw new MissingMethodException("WeaponHands", "Apply"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(ClaspHand)));
        }

        /// <summary>After WeaponHands has set up a character, attach the glove
        /// that fits the held weapon and hide the gun's own left hands.</summary>
        static void ClaspHand(GameObject root, string character, ActorPose pose)
        {
            if (leftHands.Count == 0 || root == null || pose == null)
            {
                return;                              // no glove support in this run
            }
            try
            {
                int consumer = root.GetInstanceID();
                // A stored model that Unity has destroyed compares equal to null and counts as
                // unbound, so it gets fitted again.
                bool bound = clasped.TryGetValue(consumer, out var held)
                             && held.Item1 != null;
                bool aiming = pose.Armed && !pose.Climbing
                              && (!pose.Acting || pose.Action != "knife")
                              && leftHands.ContainsKey(character);
                int grip = aiming ? LeftGrip(pose.Weapon) : -1;
                int pose4 = aiming ? WeaponSpec.Template(pose.Weapon) : -1;
                // The glove applies only when grip differs from the template's default: if the
                // template, or any Posed entry, is in wraps, grip 1 means no glove; otherwise grip
                // 0 does.
                bool wrapped = aiming && grip != (wraps.Contains(pose4)
                                                  || wraps.Any(w => Posed(w) == pose4) ? 1 : 0);
                // Nothing changes when the same grip is already fitted, or when no glove is needed
                // and none is bound, so the destroy-and-attach work runs only on a change.
                if (wrapped ? bound && held.Item2 == grip : !bound)
                {
                    return;
                }
                var swap = root.GetComponent(handSwap);
                if (swap == null)
                {
                    return;
                }
                // Forgets this root's glove and sets the component's weapon to -2.
                if (!wrapped)                        // not our weapon's hands
                {
                    clasped.Remove(consumer);
                    swapWeapon.SetValue(swap, -2);
                    return;
                }
                // Destroys the previous glove first, so each root holds at most one.
                if (swapLeft.GetValue(swap) is GameObject old && old != null)
                {
                    UnityEngine.Object.Destroy(old);
                }
                // grip must be a valid index for this character's hands; a bad one throws into the
                // catch.
                var parts = leftHands[character][grip];
                GameObject model = (GameObject)attachHand.Invoke(null, new object[] { root, parts });
                swapLeft.SetValue(swap, model);
                // The cast throws if the field is null, which lands in the catch. Entries that are
                // already destroyed are skipped.
                foreach (var originals in (GameObject[])swapOriginals.GetValue(swap))
                {
                    if (originals != null)
                    {
                        originals.SetActive(false);
                    }
                }
                // Keyed by instance ID, so each root keeps its own glove and grip.
                clasped[consumer] = (model, grip);
            }
            catch (Exception e)
            {
                // Emptying leftHands makes every later call return at the first check, so one
                // failure turns glove fitting off for the rest of the run.
                leftHands.Clear();
                log.LogWarning("Left hand not fitted to the gun: "
                               + (e.InnerException ?? e).Message);
            }
        }

        /// <summary>Put back the parts saved before the first-person model
        /// was built.</summary>
        static void EverydayHands(PlayableCharacter who)
        {
            if (everydayParts != null)
            {
                // who.Parts must be at least as long as the saved array. Clearing it afterwards
                // makes the restore happen once per save.
                Array.Copy(everydayParts, who.Parts, everydayParts.Length);
                everydayParts = null;
            }
        }

        /// <summary>WeaponHands' bindings, loaded from weapon_hands.json
        /// when it holds none yet.</summary>
        static Traverse<WeaponHandBinding[]> HandBindings()
        {
            var bindings = Traverse.Create(Internal("WeaponHands"))
                                   .Field<WeaponHandBinding[]>("bindings");
            string plans = Path.Combine(RE4Company.Plugin.AssetPath, "weapon_hands.json");
            // ??= reads the file only while the field is null. A missing file stores an empty
            // array, which is not null, so there is no retry.
            bindings.Value ??= File.Exists(plans)
                ? UiDataJson.Read<WeaponHandCatalog>(File.ReadAllText(plans), "weapon hands").bindings
                : System.Array.Empty<WeaponHandBinding>();
            return bindings;
        }

        void Patches()
        {
            var harmony = Patcher;
            var remapWeapon = new HarmonyMethod(typeof(Plugin), nameof(RemapWeapon));
            var remapIndex = new HarmonyMethod(typeof(Plugin), nameof(RemapIndex));
            var remapScope = new HarmonyMethod(typeof(Plugin), nameof(RemapScope));
            harmony.Patch(AccessTools.Method(typeof(ScopeRules), "Supported"), prefix: remapScope);
            harmony.Patch(AccessTools.Method(typeof(ScopeRules), "Maximum"), prefix: remapScope);
            harmony.Patch(AccessTools.Method(typeof(MotionRules), "Grip"), prefix: remapWeapon);
            harmony.Patch(AccessTools.Method(typeof(HeldWeaponRules), "For"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(CopiedProfile)),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(OwnForeEnd)));
            harmony.Patch(AccessTools.Method(typeof(HeldWeaponRules), "SupportIK"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(ReachForeEnd)));
            harmony.Patch(AccessTools.Method(typeof(HeldWeaponPlacement), "Support"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(HandBefore)),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(ReportHand)));
            harmony.Patch(AccessTools.Method(typeof(HeldWeaponRules), "Wrist"), prefix: remapIndex);
            harmony.Patch(AccessTools.Method(typeof(SourceGripAim), "Apply"), prefix: remapIndex);
            harmony.Patch(AccessTools.Constructor(typeof(Loadout)),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(GrantStarter)));
            harmony.Patch(AccessTools.Method(typeof(Loadout), "Reload"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(ReloadBefore)),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(ReloadLog)));
            harmony.Patch(AccessTools.Method(typeof(Assets), "Character"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(KeepMotions)));
            harmony.Patch(AccessTools.Method(typeof(Assets), "SizeCharacter"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(OwnHeight)));

            Type viewModel = Internal("FirstPersonViewModel");
            // As a finalizer, EverydayHands runs even when Create throws, so the saved parts are
            // always put back.
            harmony.Patch(AccessTools.Method(viewModel, "Create"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(FirstPersonHands)),
                finalizer: new HarmonyMethod(typeof(Plugin), nameof(EverydayHands)));
            firstPersonRoot = AccessTools.Field(viewModel, "root");
            firstPersonWeapon = AccessTools.Field(viewModel, "weapon");
            firstPersonIndex = AccessTools.Field(viewModel, "weaponIndex");
            firstPersonCharacter = AccessTools.Field(viewModel, "character");
            harmony.Patch(AccessTools.Method(viewModel, "Tick"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(RegripFirstPerson)));
            if (firstPersonRoot == null || firstPersonWeapon == null || firstPersonIndex == null)
            {
                throw new MissingFieldException("FirstPersonViewModel", "root, weapon or weaponIndex");
            }
            harmony.Patch(AccessTools.Method(viewModel, "Tick"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(KeepSightsInView)));
            // Priority.Last runs this after the other Tick postfixes, including KeepSightsInView,
            // so it sees their result.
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
            // Checks every Projectile field at load, so a missing one fails here rather than
            // mid-game.
            foreach (string field in new[] { "Client", "Position", "Velocity", "Power", "Shot", "Mode", "Expires", "Detonate" })
            {
                if (AccessTools.Field(projectile, field) == null)
                {
                    throw new MissingFieldException("ArsenalCombat.Projectile", field);
                }
            }
            model = AccessTools.Method(typeof(Assets), "Model", new[] { typeof(string) })
                    ?? throw new MissingMethodException("Assets", "Model");
            // The enemy type is taken from the second parameter of CombatImpact.Hit rather than
            // named directly.
            enemy = AccessTools.Method(typeof(CombatImpact), "Hit").GetParameters()[1].ParameterType;
            enemyDead = AccessTools.Field(enemy, "isEnemyDead")
                        ?? throw new MissingFieldException("EnemyAI", "isEnemyDead");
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
            // MemberwiseClone is protected, so it can only be reached through reflection.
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
            harmony.Patch(AccessTools.Method(typeof(Session), "Deliver"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(Limit)),
                finalizer: new HarmonyMethod(typeof(Plugin), nameof(Unlimit)));
            harmony.Patch(AccessTools.Method(typeof(Session), "Detach"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(LeftLobby)));

            harmony.Patch(AccessTools.Method(typeof(Assets), "Weapon"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(AddDot)));
            harmony.Patch(AccessTools.Method(typeof(UiArt), "Sprite"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(BorrowedScopeArt)));
            Type scopeView = Internal("ScopeView");
            @scoped = AccessTools.Property(scopeView, "Active")
                      ?? throw new MissingMemberException("ScopeView", "Active");
            harmony.Patch(AccessTools.Method(scopeView, "Tick"),
                finalizer: new HarmonyMethod(typeof(Plugin), nameof(NightSight)));
            // The prefix sets the flags and the finalizer clears them even when Apply throws, so
            // OwnReloadSound sees them only while a packet is being applied.
            harmony.Patch(AccessTools.Method(typeof(Session), "Apply"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(ReloadBegins)),
                finalizer: new HarmonyMethod(typeof(Plugin), nameof(ReloadEnds)));
            harmony.Patch(AccessTools.Method(typeof(Assets), "Play"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(OwnReloadSound)));
        }

        /// <summary>Notes whether the packet being applied is a reload or a
        /// shot, and how many rounds a shot fires.</summary>
        static void ReloadBegins(Packet p)
        {
            reloading = p.Op == "reload";
            // The bounds check must come first, because RoundsFired indexes WeaponSpec.All with
            // p.Index.
            shotRounds = p.Op == "shot" && p.Index >= 0 && p.Index < WeaponSpec.All.Length
                ? RoundsFired(p)
                : 0;
        }

        static Exception ReloadEnds(Exception __exception)
        {
            reloading = false;
            shotRounds = 0;
            // Returning the exception unchanged lets Harmony rethrow it after the state is reset.
            return __exception;
        }

        static int RoundsFired(Packet p)
        {
            var spec = WeaponSpec.All[p.Index];
            if (spec.Burst > 1 && !spec.Infinite)
            {
                // Clamps Loaded + 1 into 1..Burst. With Burst 3: Loaded 0 gives 1, Loaded 1 gives
                // 2, Loaded 5 gives 3, and a negative Loaded still gives 1.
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
                string playing = bank;
                int number = index;
                var spec = WeaponSpec.All.FirstOrDefault(w => w.Sound == playing && w.ShotSound == number);
                // Follow-up clips are numbered 200 + rounds. Burst 3 with shotRounds 2 plays index
                // 202, but only if "<bank>_202.wav" exists. Otherwise the original clip stays.
                if (spec != null && shotRounds < spec.Burst
                    && File.Exists(string.Format("{0}_{1:000}.wav", bank, 200 + shotRounds)))
                {
                    index = 200 + shotRounds;
                }
                // Returning here keeps a shot from ever taking the reload swap below.
                return;
            }
            if (!reloading || Controller.Instance == null)
            {
                return;
            }
            int weapon = Controller.Instance.State.Weapon;
            if (reloadSounds.Contains(weapon))
            {
                // Indexes WeaponSpec.All without a bounds check, so reloadSounds must hold only
                // valid indices.
                var spec = WeaponSpec.All[weapon];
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
            // Names without an entry pass through unchanged.
            if (scopeArt.TryGetValue(name, out var art))
            {
                name = art;
            }
        }

        /// <summary>Adds a small glowing red sphere at the dot position of
        /// the weapons that have one.</summary>
        static void AddDot(int index, GameObject __result)
        {
            if (__result == null || !dots.TryGetValue(index, out Vector3 at))
            {
                return;
            }
            try
            {
                // One material is built once and shared by every dot through sharedMaterial.
                if (dotRed == null)
                {
                    dotRed = new Material(WeaponEffects.Material());
                    // The properties are checked first because the effect material's shader may
                    // not have them.
                    if (dotRed.HasProperty("_UnlitColor"))
                    {
                        // Full red, with green and blue both at RingWidth.
                        dotRed.SetColor("_UnlitColor", new Color(1f, RingWidth, RingWidth, 1f));
                    }
                    if (dotRed.HasProperty("_EmissiveColor"))
                    {
                        dotRed.SetColor("_EmissiveColor", new Color(1f, RingWidth, RingWidth));
                    }
                }
                var pip = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                // The primitive's collider is removed so the dot has no physics presence on the
                // weapon.
                UnityEngine.Object.Destroy(pip.GetComponent<Collider>());
                pip.name = DotName;
                // worldPositionStays false keeps the dot position in the weapon's local space.
                pip.transform.SetParent(__result.transform, false);
                pip.transform.localPosition = at;
                pip.transform.localScale = Vector3.one * 0.003f;
                var render = pip.GetComponent<Renderer>();
                render.sharedMaterial = dotRed;
                render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            catch (Exception e)
            {
                // Emptying dots stops every later weapon from trying again.
                dots.Clear();
                log.LogWarning("Red dot not shown: " + e.Message);
            }
        }
    }
}
