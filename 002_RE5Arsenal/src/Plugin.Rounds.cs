/*
 * Extends the plugin with Harmony patches on the host game's ammunition, shop, crate, combat,
 * model and case code, in three groups. Grenade rounds come in several kinds and the launcher
 * fires whichever kind is loaded, RPG rockets get their own supply, and the RPG model and icon
 * switch to empty versions when it is unloaded. A loadout tagged for slots lays its case out as a
 * grid of single cells. The round kind is carried as a "re5gameplay.round:" tag in SeenPickups and
 * on each shot as a "rocket <kind>" mode string. RoundPatches must run first, because it fills
 * launcher, rpg and the reflected Projectile fields that the static hooks and RpgPatches read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using RE4Company;
using RE5Arsenal.Re5;
using UnityEngine;

namespace RE5Arsenal
{
    public sealed partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Reads everything it needs and throws if anything is missing, before any patch is
        /// applied, so a failure leaves the game unpatched.
        /// </summary>
        private void RoundPatches()
        {
            // Only the first weapon whose ammo is the rounds ammo becomes the launcher. Later
            // hooks compare against this object, and HideRounds and ShowRounds rewrite its Ammo.
            launcherIndex = Array.FindIndex(WeaponSpec.All, w => w.Ammo == Guns.RoundsAmmo);
            if (launcherIndex < 0)
                throw new MissingMemberException("no weapon uses Grenade rounds");
            launcher = WeaponSpec.All[launcherIndex];
            // Only the RPG-7 NVS takes RPG rockets until Re4Launchers gives them to RE4's launchers too.
            rpgIndex = Array.FindIndex(WeaponSpec.All, w => w.Ammo == Guns.Rockets);
            // rpg stays null when no weapon takes rockets, and most rocket hooks test for that
            // before acting.
            rpg = rpgIndex < 0 ? null : WeaponSpec.All[rpgIndex];
            // Re4Launchers also builds rocketLaunchers, which HideRounds and ShowRounds walk.
            if (rpg != null) Re4Launchers();

            // A local helper that names the missing Projectile field in its exception instead of
            // returning null.
            FieldInfo Shot(string name) => AccessTools.Field(projectile, name)
                ?? throw new MissingFieldException("ArsenalCombat.Projectile", name);
            // GetValue(null) reads a static field, so flying is the game's own list of shots in
            // flight. Adding to it or removing from it here changes what the game moves.
            flying = (IList)shots.GetValue(null);
            (shotClient, shotMode, shotPower, shotPosition, shotVelocity, shotExpires, shotFuse) =
                (Shot("Client"), Shot("Mode"), Shot("Power"), Shot("Position"), Shot("Velocity"), Shot("Expires"), Shot("Fuse"));
            // FlyRounds calls Burst through this handle. Burst is also patched below, so those
            // calls pass through the RoundBurst prefix.
            burst = AccessTools.Method(typeof(ArsenalCombat), "Burst")
                ?? throw new MissingMethodException("ArsenalCombat", "Burst");

            // Each row names a target and the Plugin methods to attach as prefix, postfix and
            // finalizer, where null means none.
            var targets = new (MethodBase method, string prefix, string postfix, string finalizer)[]
            {
                (AccessTools.Method(typeof(ItemNames), nameof(ItemNames.Describe)), null, nameof(RoundText), null),
                (AccessTools.Method(typeof(Loadout), nameof(Loadout.Count)), nameof(LoadedKind), null, null),
                (AccessTools.Method(typeof(Loadout), nameof(Loadout.Take)), nameof(LoadedKind), null, null),
                (AccessTools.Method(typeof(Supplies), nameof(Supplies.AmmoKinds)), null, nameof(RoundsSupplied), null),
                (AccessTools.Method(typeof(Supplies), nameof(Supplies.OnSale)), null, nameof(RoundsOnSale), null),
                (AccessTools.Method(typeof(Supplies), nameof(Supplies.Stack)), null, nameof(RoundsSold), null),
                (AccessTools.Method(typeof(Supplies), nameof(Supplies.Price)), null, nameof(RoundsPrice), null),
                // The crate rolls with the launchers on RE4's rockets, so it never drops a generic
                // "Grenade rounds" or RPG rockets by itself; RoundsInCrate decides those.
                (AccessTools.Method(typeof(CrateLoot), nameof(CrateLoot.Roll)), nameof(HideRounds), nameof(RoundsInCrate), nameof(ShowRounds)),
                (AccessTools.Method(typeof(Session), nameof(Session.Process)), null, nameof(SayRound), null),
                (AccessTools.Method(typeof(ArsenalCombat), nameof(ArsenalCombat.Fire)), null, nameof(TagRound), null),
                (AccessTools.Method(typeof(ArsenalCombat), nameof(ArsenalCombat.Tick)), nameof(FlyRounds), null, nameof(ReturnRounds)),
                (burst, nameof(RoundBurst), null, null)
            };
            // Every target is resolved before the first patch, as in SlotPatches.
            if (targets.Any(t => t.method == null))
                throw new MissingMethodException("RE4Gameplay's ammunition code changed");
            // The Tick finalizer ReturnRounds and the Roll finalizer ShowRounds run even when
            // their target throws, which undoes the changes their prefixes made.
            foreach (var (method, prefix, postfix, finalizer) in targets)
                Patcher.Patch(method,
                    prefix: prefix == null ? null : new HarmonyMethod(typeof(Plugin), prefix),
                    postfix: postfix == null ? null : new HarmonyMethod(typeof(Plugin), postfix),
                    finalizer: finalizer == null ? null : new HarmonyMethod(typeof(Plugin), finalizer));
        }

        /// <summary>
        /// Postfix on item descriptions. A round kind gets a launcher text with its cue, and RPG
        /// rockets get singular or plural wording, so a count of 1 reads "1 rocket". Any other kind
        /// keeps the game's text.
        /// </summary>
        private static void RoundText(string kind, int count, ref string __result)
        {
            // Array.Find returns the default tuple when no kind matches, which is why Name is
            // tested for null.
            var r = Array.Find(Guns.Rounds, x => x.Name == kind);
            if (r.Name != null)
                __result = $"{count} rounds for the {launcher.Name}. {r.Cue} " +
                    "Reload a full launcher to change the kind loaded.";
            else if (kind == "RPG rockets" && rpg != null)
                __result = $"{count} {(count == 1 ? "rocket" : "rockets")} for the {rpg.Name} and the Rocket Launchers. " +
                    "A fired launcher stays in your inventory, empty, until you reload it.";
        }

        /// <summary>
        /// Prefix that rewrites the kind argument before Count and Take run. A request for generic
        /// grenade rounds then counts or takes the kind the loadout's tag says is loaded.
        /// </summary>
        private static void LoadedKind(Loadout __instance, ref string kind)
        {
            if (kind == "Grenade rounds")
                kind = Guns.Loaded(__instance.SeenPickups);
        }

        /// <summary>
        /// The generic kind is dropped and every round kind name is appended after the remaining
        /// kinds, in Guns.Rounds order.
        /// </summary>
        private static void RoundsSupplied(ref string[] __result)
            => __result = __result.Where(k => k != "Grenade rounds")
                .Concat(Guns.Rounds.Select(r => r.Name)).ToArray();

        /// <summary>
        /// A round kind is only on sale while the loadout owns the launcher. Every other kind keeps
        /// the game's answer.
        /// </summary>
        private static void RoundsOnSale(Loadout state, string kind, ref bool __result)
        {
            if (Guns.IsRound(kind))
                __result = state.Owns(launcherIndex);
        }

        /// <summary>
        /// Sets the stack size sold for any round kind and for RPG rockets. Other kinds keep the
        /// game's value.
        /// </summary>
        private static void RoundsSold(string kind, ref int __result)
        {
            if (Guns.IsRound(kind))
                __result = Guns.RoundsSold;
            else if (kind == "RPG rockets")
                __result = Guns.RocketsSold;
        }

        /// <summary>
        /// Each round kind has its own price, taken from its Guns.Rounds entry. Rockets use one
        /// fixed price.
        /// </summary>
        private static void RoundsPrice(string kind, ref int __result)
        {
            if (Guns.IsRound(kind))
                __result = Array.Find(Guns.Rounds, x => x.Name == kind).Price;
            else if (kind == "RPG rockets")
                __result = Guns.RocketPrice;
        }

        /// <summary>
        /// The roll is tested for rounds before rockets, and rockets can only drop when the RPG
        /// exists. Random.Range with int bounds excludes the upper bound, so each round kind is
        /// picked uniformly from index 0 to Length-1.
        /// </summary>
        private static void RoundsInCrate(int roll, ref (string kind, int count) __result)
        {
            if (Guns.RoundsInCrate(roll))
                __result = (Guns.Rounds[UnityEngine.Random.Range(0, Guns.Rounds.Length)].Name, Guns.RoundsFound);
            else if (rpg != null && Guns.RocketsInCrate(roll))
                __result = ("RPG rockets", Guns.RocketsFound);
        }

        /// <summary>
        /// Prefix on the crate roll that relabels the launcher and the RPG launchers as plain
        /// rockets, so the roll cannot choose their own ammo kinds.
        /// </summary>
        private static void HideRounds()
        {
            launcher.Ammo = "Rockets";
            foreach (var w in rocketLaunchers) w.Ammo = "Rockets";
        }

        /// <summary>
        /// Finalizer that restores the labels changed by HideRounds, even when Roll throws.
        /// </summary>
        private static void ShowRounds()
        {
            launcher.Ammo = "Grenade rounds";
            foreach (var w in rocketLaunchers) w.Ammo = "RPG rockets";
        }

        /// <summary>
        /// Only listed RE4 launchers that have no addon, fire in "rocket" mode and have no infinite
        /// ammo are switched to RPG rockets.
        /// </summary>
        private static void Re4Launchers()
        {
            foreach (var w in WeaponSpec.All)
                if (Array.IndexOf(Guns.Re4Launchers, w.Name) >= 0 && w.Addon == null
                    && w.Mode == "rocket" && !w.Infinite)
                {
                    w.Mode = "rocket rpg";
                    w.Ammo = "RPG rockets";
                }

            // Built after the retagging, so this holds every weapon whose ammo is now RPG rockets.
            rocketLaunchers = WeaponSpec.All.Where(w => w.Ammo == "RPG rockets").ToArray();
        }

        /// <summary>
        /// True only when the local player owns the RPG and it has zero loaded. The bounds test
        /// comes before indexing Loaded.
        /// </summary>
        private static bool LocalRpgEmpty()
        {
            var inventory = Controller.Instance?.State;
            return rpgIndex >= 0 && inventory != null
                && rpgIndex < inventory.Loaded.Length && inventory.Owns(rpgIndex)
                && inventory.Loaded[rpgIndex] == 0;
        }

        /// <summary>
        /// The result is the path without its extension, but it is used only when the .png file is
        /// actually in the cache. Otherwise the game's art stays.
        /// </summary>
        private static void EmptyRpgArt(string kind, ref string __result)
        {
            if (rpg != null && kind == rpg.Name && LocalRpgEmpty()
                && File.Exists(Path.Combine(cache, "icons", "wp35_empty_8x2.png")))
                __result = Path.Combine(cache, "icons", "wp35_empty_8x2");
        }

        /// <summary>
        /// Needs rpg from RoundPatches and the empty model file on disk. It throws before patching
        /// if either is missing.
        /// </summary>
        private void RpgPatches()
        {
            if (rpg == null || rpgIndex < 0)
                throw new MissingMemberException("no weapon uses RPG rockets");
            if (!File.Exists(rpg.Model + "_empty.r4m"))
                throw new FileNotFoundException("empty RPG model missing", rpg.Model + "_empty.r4m");

            Patcher.Patch(AccessTools.Method(typeof(Assets), "Weapon"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(TrackRpg)));
            Patcher.Patch(AccessTools.Method(typeof(Re4Rig), "Player"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(ShowRpgLoaded)));
            Patcher.Patch(AccessTools.Method(typeof(UiArt), nameof(UiArt.Item)),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(EmptyRpgArt)));
        }

        /// <summary>
        /// Postfix on weapon creation. The empty mesh is loaded once, then each spawned RPG has its
        /// hull renderer and loaded mesh recorded. Any failure sets rpgBroken, which stops all
        /// later swapping.
        /// </summary>
        private static void TrackRpg(int index, GameObject __result)
        {
            if (rpgBroken || index != rpgIndex || __result == null) return;
            try
            {
                if (emptyRpg == null)
                {
                    // The empty model is instantiated only to take its mesh, then destroyed.
                    var scene = (GameObject)model.Invoke(null, new object[] { rpg.Model + "_empty" });
                    emptyRpg = scene.GetComponentInChildren<SkinnedMeshRenderer>(true)?.sharedMesh;
                    UnityEngine.Object.Destroy(scene);
                    if (emptyRpg == null) throw new InvalidDataException("the empty RPG model has no mesh");
                }

                // The hull is the renderer whose mesh has the same vertex count as the empty mesh,
                // which is what allows one mesh to be swapped for the other.
                var hull = __result.GetComponentsInChildren<SkinnedMeshRenderer>(true)
                    .FirstOrDefault(r => r.sharedMesh != null && r.sharedMesh.vertexCount == emptyRpg.vertexCount);
                if (hull != null)
                {
                    // Unity's overloaded equality treats destroyed objects as null, so entries for
                    // despawned weapons are pruned here.
                    rpgs.RemoveAll(r => r.weapon == null);
                    rpgs.Add((__result, hull, hull.sharedMesh));
                }
            }
            catch (Exception e)
            {
                rpgBroken = true;
                log.LogWarning("The RPG-7 NVS keeps its rocket on show when empty: " +
                    (e.InnerException ?? e).Message);
            }
        }

        /// <summary>
        /// Postfix on each player pose update for the RPG. It shows the empty mesh at zero loaded
        /// and the recorded mesh otherwise.
        /// </summary>
        private static void ShowRpgLoaded(ActorPose pose, GameObject weapon)
        {
            if (rpgBroken || emptyRpg == null || pose == null || weapon == null || pose.Weapon != rpgIndex) return;
            var at = rpgs.FindIndex(r => r.weapon == weapon);
            if (at < 0 || rpgs[at].hull == null) return;

            var shown = pose.Loaded == 0 ? emptyRpg : rpgs[at].loaded;
            // The mesh is assigned only when it differs from the one shown, so it is not set again
            // on every pose update.
            if (rpgs[at].hull.sharedMesh != shown) rpgs[at].hull.sharedMesh = shown;
        }

        /// <summary>
        /// Acts only while the player holds and owns the launcher. A launcher that is not full,
        /// with spare rounds of the loaded kind, is left to the normal reload. Otherwise the next
        /// kind is chosen, for example a full launcher with 3 of kind A and Next giving B: 3 A go
        /// back to the inventory, Loaded becomes 0 and the tag becomes B.
        /// </summary>
        private static void SwitchRounds(Session session, ulong client)
        {
            if (launcher == null || !session.Players.TryGetValue(client, out var inventory)
                || inventory.Weapon != launcherIndex || !inventory.Owns(launcherIndex)) return;
            var kind = Guns.Loaded(inventory.SeenPickups);
            if (inventory.Loaded[launcherIndex] < inventory.Capacity(launcherIndex)
                && inventory.Count(kind) > 0)
                return;

            var next = Guns.Next(kind, inventory.Count);
            if (next == null) return;

            // If the inventory cannot take back the loaded rounds, nothing changes and the player
            // is told why.
            if (inventory.Loaded[launcherIndex] > 0 && !inventory.Add(kind, inventory.Loaded[launcherIndex]))
            {
                roundNote = (client, $"No room to unload the {kind}");
                return;
            }

            inventory.Loaded[launcherIndex] = 0;
            var seen = inventory.SeenPickups ??= new List<string>();
            // An ordinal prefix match removes every old round tag, so exactly one remains.
            seen.RemoveAll(s => s.StartsWith("re5gameplay.round:", StringComparison.Ordinal));
            seen.Add("re5gameplay.round:" + next);
            // roundNote holds one pending note, so a second switch before SayRound runs replaces
            // the first note.
            roundNote = (client, $"{next} loaded");
        }

        /// <summary>
        /// Postfix on session processing that sends the pending note to its client. The note is
        /// cleared before sending.
        /// </summary>
        private static void SayRound(Session __instance)
        {
            if (roundNote is var n && n.HasValue)
            {
                roundNote = null;
                __instance.Deliver(n.Value.client, new Packet { Op = LobbyNote, Text = n.Value.message });
            }
        }

        /// <summary>
        /// Assumes the shot just fired is last in flying. It is tagged only when its client matches
        /// the one who fired.
        /// </summary>
        private static void TagRound(ulong client, WeaponSpec weapon)
        {
            if (weapon != launcher || flying.Count == 0 || !Session.Instance.Players.TryGetValue(client, out var inventory)) return;
            var shot = flying[flying.Count - 1];
            if ((ulong)shotClient.GetValue(shot) != client) return;
            shotMode.SetValue(shot, "rocket " + Guns.Loaded(inventory.SeenPickups));
        }

        /// <summary>
        /// Host-only prefix on Tick that moves round shots whose fuse has run out, one at a time.
        /// Each such shot is taken out of flying so the game's Tick does not move it again, and a
        /// shot still flying is parked in aside until ReturnRounds puts it back.
        /// </summary>
        private static void FlyRounds()
        {
            if (roundsBroken || !Session.Connected || !Session.Host || flying.Count == 0) return;
            try
            {
                // The step is capped at 0.1 s, so a shot at 50 m/s sweeps at most 5 m in one
                // frame.
                var step = Mathf.Min(Time.deltaTime, 0.1f);
                // The loop runs over a copy, because shots are removed from flying inside it.
                foreach (var shot in flying.Cast<object>().ToArray())
                {
                    var mode = (string)shotMode.GetValue(shot);
                    if (!Array.Exists(Guns.Rounds, r => mode == "rocket " + r.Name)
                        || (float)shotFuse.GetValue(shot) > 0f) continue; // not ours, or still armed
                    var from = (Vector3)shotPosition.GetValue(shot);
                    var motion = (Vector3)shotVelocity.GetValue(shot) * step;
                    // A thin sphere is swept along this frame's motion on all layers, ignoring
                    // triggers, players' colliders and anything Stops rejects. The nearest
                    // remaining hit wins.
                    var hit = Physics.SphereCastAll(from, 0.035f, motion.normalized, motion.magnitude,
                        -1, QueryTriggerInteraction.Ignore)
                        .Where(h => h.collider.GetComponentInParent<PlayerControllerB>() == null && Stops(h.collider))
                        .OrderBy(h => h.distance).FirstOrDefault();
                    // A shot expires only if it hit nothing this step.
                    var expired = hit.collider == null && Time.time >= (float)shotExpires.GetValue(shot);
                    flying.Remove(shot);
                    if (hit.collider == null && !expired)
                    {
                        shotPosition.SetValue(shot, from + motion);
                        aside.Add(shot);
                        continue;
                    }
                    // The burst is moved to the hit point, so it happens on the surface struck
                    // rather than at the start of the sweep.
                    if (hit.collider != null) shotPosition.SetValue(shot, hit.point);
                    // Logging stops after the first 20 bursts.
                    if (roundsLogged++ < 20)
                        log.LogInfo(hit.collider != null
                            ? $"Grenade round burst on {hit.collider.name} " +
                              $"(layer {LayerMask.LayerToName(hit.collider.gameObject.layer)})"
                            : "Grenade round burst in the air after 5 s");
                    burst.Invoke(null, new object[] { shot });
                }
            }
            catch (Exception e)
            {
                // After one failure, roundsBroken disables this hook for good.
                roundsBroken = true;
                log.LogWarning($"Grenade rounds left to RE4Gameplay: {(e.InnerException ?? e).Message}");
            }
        }

        /// <summary>
        /// Puts parked shots back into flying after Tick. The exception is returned unchanged, so
        /// errors are not swallowed.
        /// </summary>
        private static Exception ReturnRounds(Exception __exception)
        {
            if (aside.Count > 0) { foreach (var shot in aside) flying.Add(shot); aside.Clear(); }
            return __exception;
        }

        /// <summary>
        /// Living enemies stop a round and dead ones do not, crate targets always do, and anything
        /// else must be a solid collider on a world layer. Shift binds tighter than &amp;, so layer
        /// 8 tests bit 256 of WorldMask.
        /// </summary>
        private static bool Stops(Collider c)
        {
            var e = c.GetComponentInParent<EnemyAI>();
            if (e != null) return !e.isEnemyDead;
            if (c.GetComponentInParent<Re4CrateTarget>() != null) return true;
            return !c.isTrigger && (1 << c.gameObject.layer & Controller.WorldMask) != 0;
        }

        /// <summary>
        /// Prefix on Burst. Returning false skips the game's burst, which happens only for ball
        /// kinds. Shots that are not rounds, or that fail here, burst normally.
        /// </summary>
        private static bool RoundBurst(object shot)
        {
            try
            {
                var mode = (string)shotMode.GetValue(shot);
                var r = Array.Find(Guns.Rounds, x => mode == "rocket " + x.Name);
                if (r.Name == null) return true;

                var at = (Vector3)shotPosition.GetValue(shot);

                // Ball kinds spawn a grenade instead of an explosion. It starts 0.3 m back along
                // the shot's path, drops at 15 m/s and detonates after 10 s.
                if (r.Ball != null)
                {
                    // Writing back through the pre-increment advances the director's private id
                    // counter, so the new grenade gets the next id.
                    var ids = Traverse.Create(Director.Instance).Field<int>("nextId");
                    Director.Instance.World.Grenades.Add(new GrenadeFrame
                    {
                        Id = ++ids.Value, Client = (ulong)shotClient.GetValue(shot), Kind = r.Ball, Scale = 1.3600353f,
                        LastTick = Time.time, Detonate = Time.time + 10f,
                        Position = at - ((Vector3)shotVelocity.GetValue(shot)).normalized * 0.3f,
                        Velocity = Vector3.down * 15f
                    });
                    return false;
                }

                // Power is scaled and then truncated, so 100 at a scale of 1.5 becomes 150.
                shotPower.SetValue(shot, (int)((int)shotPower.GetValue(shot) * r.Scale));
                // Only kinds with a stun go on to stun. Each distinct living enemy within 4 m is
                // stunned for Stun seconds given in milliseconds, so 2.5 becomes 2500.
                if (r.Stun <= 0f) return true;
                const float StunRange = 4f;
                foreach (var e in Physics.OverlapSphere(at, StunRange, -1, QueryTriggerInteraction.Ignore)
                    .Select(c => c.GetComponentInParent(enemy)).Where(e => e != null && !(bool)enemyDead.GetValue(e)).Distinct().ToArray())
                    Stun(e, (int)(r.Stun * 1000), r.Explosive);
            }
            catch (Exception e) { log.LogWarning($"Grenade round burst as a plain one: {(e.InnerException ?? e).Message}"); }
            return true;
        }

        /// <summary>
        /// Resolves the menu's private fields and checks their exact list types before patching, so
        /// a changed layout throws instead of being misread.
        /// </summary>
        private void SlotPatches()
        {
            characterFor = AccessTools.Method(typeof(PlayableCharacters), nameof(PlayableCharacters.For))
                ?? throw new MissingMethodException(nameof(PlayableCharacters), nameof(PlayableCharacters.For));
            menuGrid = AccessTools.Field(typeof(NativeMenus), "grid")
                ?? throw new MissingFieldException(nameof(NativeMenus), "grid");
            menuPieces = AccessTools.Field(typeof(NativeMenus), "pieces")
                ?? throw new MissingFieldException(nameof(NativeMenus), "pieces");
            menuRoot = AccessTools.Field(typeof(NativeMenus), "itemsRoot")
                ?? throw new MissingFieldException(nameof(NativeMenus), "itemsRoot");
            if (menuGrid.FieldType != typeof(List<(RectTransform root, float x, float y, float w, float h)>)
                || menuPieces.FieldType != typeof(List<(RectTransform root, int left, int bottom, int width, int height)>))
                throw new MissingFieldException(nameof(NativeMenus), "grid and pieces as lists of rectangles");

            var targets = new (MethodBase method, string prefix, string postfix)[]
            {
                (AccessTools.PropertyGetter(typeof(CaseItem), nameof(CaseItem.Size)), nameof(SlotSize), null),
                (AccessTools.Method(typeof(Loadout), nameof(Loadout.CanPlace)), nameof(MarkItem), nameof(InsideSlots)),
                (AccessTools.Method(typeof(CaseModel), nameof(CaseModel.CenteredCell)), nameof(SlotGrid), null),
                (AccessTools.Method(typeof(CaseModel), nameof(CaseModel.CenteredProject)), nameof(SlotGrid), null),
                (AccessTools.Method(typeof(InventoryImage), nameof(InventoryImage.DrawCase)), nameof(SlotPicture), null),
                (AccessTools.Method(typeof(CaseModel), nameof(CaseModel.Draw)), nameof(NoCase), null),
                (AccessTools.Method(typeof(NativeMenus), nameof(NativeMenus.Case)), null, nameof(SlotScreen)),
                (AccessTools.Method(typeof(CaseSort), nameof(CaseSort.Apply)), nameof(SlotSort), null),
                (AccessTools.Method(typeof(ArsenalCombat), nameof(ArsenalCombat.Tick)), null, nameof(WatchCharacters))
            };
            if (targets.Any(t => t.method == null))
                throw new MissingMethodException("RE4Gameplay's case code changed");
            foreach (var (method, prefix, postfix) in targets)
                Patcher.Patch(method,
                    prefix: prefix == null ? null : new HarmonyMethod(typeof(Plugin), prefix),
                    postfix: postfix == null ? null : new HarmonyMethod(typeof(Plugin), postfix));
        }

        /// <summary>
        /// Null-safe: a missing loadout or pickup list counts as not slots.
        /// </summary>
        private static bool IsSlots(Loadout inventory) => inventory?.SeenPickups?.Contains("re5gameplay.slots") == true;

        // Which cells a piece counts for, kept on the piece so the two methods below share one truth.
        private static void Mark(CaseItem item, bool slots)
        {
            // A negative NativeHeight marks slot mode. The map h to -h-1 sends 0 to -1 and 2 to -3
            // and is its own inverse, and it is only applied when the mark disagrees with slots.
            if (slots != (item.NativeHeight < 0)) item.NativeHeight = -item.NativeHeight - 1;
        }

        /// <summary>
        /// Marked pieces fill one cell. Unmarked ones fall through to the game's size.
        /// </summary>
        private static bool SlotSize(CaseItem __instance, ref (int width, int height) __result)
        {
            if (__instance.NativeHeight >= 0) return true;
            __result = (1, 1);
            return false;
        }

        /// <summary>
        /// Marks the piece before CanPlace runs, so the Size getter it calls already sees slot
        /// mode.
        /// </summary>
        private static void MarkItem(Loadout __instance, CaseItem item) => Mark(item, IsSlots(__instance));

        /// <summary>
        /// In slot mode, a placement the game accepts must also fall inside the slot columns and
        /// rows.
        /// </summary>
        private static void InsideSlots(Loadout __instance, int x, int y, ref bool __result)
        {
            if (__result && IsSlots(__instance)) __result = x < Slots.Columns(__instance.CaseWidth) && y < Slots.Rows;
        }

        /// <summary>
        /// Packs items in row-major order by their old position and clears rotation, then skips the
        /// game's sort. With 4 columns the sixth item, packed 5, lands at (1,1).
        /// </summary>
        private static bool SlotSort(Loadout state, ref bool __result)
        {
            if (!IsSlots(state)) return true;
            var columns = Slots.Columns(state.CaseWidth);
            var packed = 0;
            foreach (var item in state.Items.OrderBy(i => i.Y).ThenBy(i => i.X).ToList())
            {
                Mark(item, true);
                (item.X, item.Y) = (packed % columns, packed / columns);
                item.Rotated = false;
                packed++;
            }
            __result = true;
            return false;
        }

        /// <summary>
        /// In local slot mode, centering works on the shown slot grid instead of the case size.
        /// </summary>
        private static void SlotGrid(ref int width, ref int height)
        {
            if (!localSlots) return;
            width = Slots.ShownColumns(width);
            height = Slots.ShownRows(height);
        }

        private static void SlotPicture(ref int caseWidth, ref int caseHeight) => SlotGrid(ref caseWidth, ref caseHeight);

        /// <summary>
        /// Skips the game's case drawing while local slots are on.
        /// </summary>
        private static bool NoCase() => !localSlots;

        /// <summary>
        /// Sprites are cached by file and rectangle. Rects are given from the top, but Unity counts
        /// from the bottom, so y 64 and h 32 on a 512-high texture start at 416. An out-of-bounds
        /// request returns null without caching.
        /// </summary>
        private static Sprite Hud(string file, int x, int y, int w, int h)
        {
            var key = $"{file}:{x},{y},{w},{h}";
            if (hudSprites.TryGetValue(key, out var existing)) return existing;
            var whole = UiArt.Sprite(Path.ChangeExtension(Converter.HudFile(cache, file), null));
            if (whole == null || x + w > whole.texture.width || y + h > whole.texture.height) return null;
            return hudSprites[key] = Sprite.Create(whole.texture, new Rect(x, whole.texture.height - y - h, w, h), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// The empty RPG art takes priority. For the grenade launcher the icon follows the loaded
        /// round kind, and otherwise the kind's own cell is used.
        /// </summary>
        private static Sprite Icon(IEnumerable<string> seen, string kind)
        {
            if (seen != null && rpg != null && kind == rpg.Name && LocalRpgEmpty())
            {
                var empty = UiArt.Sprite(Path.Combine(cache, "icons", "wp35_empty_slot"));
                if (empty != null) return empty;
            }
            (int row, int column)? roundCell = null;
            if (seen != null && Array.Exists(WeaponSpec.All, w => w.Name == kind && w.Ammo == "Grenade rounds"))
                roundCell = Slots.LauncherIcons.Where(l => l.launcher == Guns.Loaded(seen))
                    .Select(l => ((int row, int column)?)(l.row, l.column)).FirstOrDefault();
            var cell = roundCell ?? Slots.Icons.Where(i => i.kind == kind)
                .Select(i => ((int row, int column)?)(i.row, i.column)).FirstOrDefault();
            if (cell == null) return null;
            var (row, column) = cell.Value;
            // Cells are IconCell squares, so row 2, column 3 starts 3 cells across and 2 cells
            // down.
            return Hud("items", column * Slots.IconCell, row * Slots.IconCell, Slots.IconCell, Slots.IconCell);
        }
    }
}
