/*
 * Adds RE5 weapon rules by patching game and mod methods through `Patcher` with Harmony prefixes
 * and postfixes. The first rule eases the supporting arm off the gun while its actor is airborne.
 * The second sells Proximity Bombs one at a time. The third offers unlimited ammunition as an RE5
 * gun's exclusive upgrade. The fourth locks the pricier RE5 guns until enough of Wesley's campaign
 * moons are unlocked, and a terminal "re5" command reports that state. The Install methods fill
 * the static fields these rules share (`bomb`, the reflected members and `order`) before they
 * register the patches that read them.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using RE4Company;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Unity.Netcode;
using Action = System.Action;
using Object = UnityEngine.Object;

namespace RE5Arsenal
{
#pragma warning disable IDE0251, IDE1006
    // RE5Gameplay: RE5 weapon rules layered on top of the RE4 Company overhaul.
    public sealed partial class Plugin : BaseUnityPlugin
    {
        private static class JumpHand
        {
            // While the actor is airborne the supporting arm eases off the gun over 0.15s,
            // and back onto it on landing: the arm's bones are saved before the rig pins them
            // and blended back towards that pose afterwards.
            public static void LetGoBefore(Re4Rig rig, ActorPose pose, out LetGo __state)
            {
                // A null state tells `LetGoAfter` to leave the arm as the rig posed it. Harmony
                // hands this `out __state` to the postfix's parameter of the same name.
                __state = null;
                // Only weapons with an entry in `holds` get the treatment. Once `letGoBroken` is
                // set, the method returns here while it stays set.
                if (letGoBroken || rig == null || pose == null || !holds.ContainsKey(pose.Weapon))
                {
                    return;
                }

                try
                {
                    // dead or unloaded actors leave their rigs behind
                    if (onGun.Count > 32)
                    {
                        // A destroyed Unity object compares equal to null, so these keys belong to
                        // rigs that are gone. The list is copied with `ToList` first because the
                        // dictionary cannot be changed while it is being enumerated.
                        foreach (Re4Rig dead in onGun.Keys.Where(r => r == null).ToList())
                        {
                            onGun.Remove(dead);
                        }
                    }

                    float weight = OnGun(rig);
                    // The weight moves towards 0 while the actor is airborne and towards 1 on the
                    // ground, by `Time.deltaTime / LetGoTime` each frame, and is stored back per
                    // rig.
                    onGun[rig] = weight = Mathf.MoveTowards(weight, pose.Airborne ? 0f : 1f, Time.deltaTime / LetGoTime);
                    // At full weight the rig's pinned pose stands as it is, so no arm pose is
                    // saved.
                    if (weight >= 1f)
                    {
                        return;
                    }

                    // the grip bone names the arm the rig pins the gun with
                    int[] arm = RE4Company.HeldWeaponRules.For(pose.Weapon).GripBone == 16 ? RightArm : LeftArm;
                    // The weight is eased with smoothstep, w²(3−2w), before it is stored. For
                    // example, 0.25 becomes 0.15625 and 0.5 stays 0.5, so the arm starts and ends
                    // its move slowly. Each arm bone the rig resolves is saved with its local
                    // position and rotation from before the rig runs.
                    __state = new LetGo { Weight = weight * weight * (3f - 2f * weight),
                        Arm = arm.Select(rig.Bone).Where(b => b != null).Select(b => (b, b.localPosition, b.localRotation)).ToArray() };
                }
                catch (Exception ex)
                {
                    // Setting this disables the feature for later calls, so the warning is not
                    // repeated every frame.
                    letGoBroken = true;
                    log.LogWarning($"The supporting hand stays on the gun in a jump: {ex.Message}");
                }
            }

            /// <summary>
            /// Runs after the rig has pinned the arm. Each saved bone is blended from its unpinned
            /// pose towards the pinned one by the eased weight: 0 leaves the arm fully off the gun,
            /// and 1 leaves it fully on.
            /// </summary>
            public static void LetGoAfter(LetGo __state)
            {
                if (__state != null)
                {
                    foreach (var (b, position, rotation) in __state.Arm)
                    {
                        b.localPosition = Vector3.Lerp(position, b.localPosition, __state.Weight);
                        b.localRotation = Quaternion.Slerp(rotation, b.localRotation, __state.Weight);
                    }
                }
            }
        }

        // The Merchant sells one more Proximity Bomb at a time: a normal refill, priced as the
        // whole mag spread over its rounds so a full stock still costs what the mag did.
        private static class BombRefill
        {
            /// <summary>
            /// Holds the bomb's weapon index, which is -1 until `Install` runs.
            /// </summary>
            private static int bomb = -1;

            public static void Install()
            {
                // RE5 guns follow the base weapons, so the index is `baseCount` plus the bomb's
                // position in `Guns.All`.
                bomb = baseCount + Array.FindIndex(Guns.All, g => g.Name == Guns.Bomb.Name);
                // If `FindIndex` finds no bomb it returns -1, which makes `bomb` equal `baseCount
                // - 1` and lands here.
                if (bomb < baseCount)
                {
                    throw new MissingMemberException("no Proximity Bomb in the gun table");
                }

                // `Label` runs as a postfix on the offer list, and `Buy` runs as a prefix on
                // Merchant requests.
                Patcher.Patch(AccessTools.Method(typeof(NativeMenus), nameof(NativeMenus.Offers)), null,
                    new HarmonyMethod(typeof(BombRefill), nameof(Label)), null);
                Patcher.Patch(AccessTools.Method(typeof(Session), nameof(Session.Merchant)),
                    new HarmonyMethod(typeof(BombRefill), nameof(Buy)), null);
                log.LogInfo($"Proximity Bombs: buy one more at the Merchant for {Price():N0} while you carry fewer than {WeaponSpec.All[bomb].Capacity}.");
            }

            private static int Price()
            {
                // Integer division spreads the mag's price over its capacity, with both floored at
                // 1. For example, a price of 12000 with a capacity of 5 gives 2400 per bomb, and a
                // price of 3 with a capacity of 5 gives 1 rather than 0.
                return Math.Max(1, ShopRules.Price(bomb) / Math.Max(1, WeaponSpec.All[bomb].Capacity));
            }

            private static void Label(System.Collections.IList __result)
            {
                try
                {
                    if (__result == null)
                    {
                        return;
                    }
                    foreach (object o in __result)
                    {
                        Traverse item = Traverse.Create(o);
                        // Offer entries are read by field name through reflection. Only the bomb's
                        // refill entry gets the single-bomb suffix and price.
                        if (item.Field<string>("Action").Value == "refill" && item.Field<int>("Index").Value == bomb)
                        {
                            item.Field("Suffix").SetValue(" +1 bomb");
                            item.Field("Price").SetValue(Price());
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.LogWarning($"Proximity Bomb refill not relabelled: {ex.Message}");
                }
            }

            private static bool Buy(Session __instance, ulong client, Loadout s, Packet r)
            {
                // Any request that is not a bomb refill returns true, so the original Merchant
                // handler runs.
                if (r == null || r.Op != "refill" || r.Index != bomb || s == null)
                {
                    return true;
                }
                int price = Price();
                // The bomb refill goes through `ShopRules.CanRefillRocket`. When that check fails
                // but the pesetas are enough, the reply blames the carry limit.
                if (ShopRules.CanRefillRocket(s, bomb) && s.Pesetas >= price)
                {
                    s.Pesetas -= price;
                    s.Loaded[bomb]++;
                    __instance.Reply(client, $"Bought a Proximity Bomb ({s.Loaded[bomb]} of {s.Capacity(bomb)})");
                }
                else
                {
                    __instance.Reply(client, s.Pesetas < price ? "Not enough pesetas" : "You already carry the most Proximity Bombs");
                }
                // Returning false skips the original handler, so the full-mag refill never runs
                // for the bomb, whether the purchase succeeds or is refused.
                return false;
            }
        }

        private static class UnlimitedAmmo
        {
            // Every fully upgraded RE5 gun that has Merchant upgrades sells unlimited ammunition
            // as its exclusive upgrade.
            public static void Install()
            {
                // `Describe` and `Endless` are postfixes that only override results. `Price` is a
                // prefix that replaces the original for offered guns.
                Patcher.Patch(AccessTools.Method(typeof(WeaponTunes), nameof(WeaponTunes.ExclusiveDescription)), null,
                    new HarmonyMethod(typeof(UnlimitedAmmo), nameof(Describe)));
                Patcher.Patch(AccessTools.Method(typeof(WeaponTunes), nameof(WeaponTunes.ExclusivePrice)),
                    new HarmonyMethod(typeof(UnlimitedAmmo), nameof(Price)));
                Patcher.Patch(AccessTools.Method(typeof(Loadout), nameof(Loadout.Unlimited)), null,
                    new HarmonyMethod(typeof(UnlimitedAmmo), nameof(Endless)));
                log.LogInfo("Unlimited ammunition: sold as the exclusive upgrade of every fully upgraded RE5 gun that has Merchant upgrades.");
            }

            // The RE5 guns follow the base ones, so a RE5 gun's index into Guns.All is its weapon
            // index minus the base count.
            public static bool Offered(int weapon)
            {
                // A gun qualifies only if it is an RE5 gun, has a spec entry, is not already
                // `Infinite`, and at least one of upgrade channels 0 to 3 has a maximum above
                // zero.
                return baseCount > 0 && weapon >= baseCount && weapon < baseCount + Guns.All.Length
                    && weapon < WeaponSpec.All.Length && !WeaponSpec.All[weapon].Infinite
                    && Enumerable.Range(0, 4).Any(c => WeaponTunes.Maximum(weapon, c) > 0);
            }

            private static void Describe(int weapon, ref string __result)
            {
                if (Offered(weapon))
                {
                    __result = "Unlimited ammunition";
                }
            }

            private static bool Price(int weapon, ref int __result)
            {
                if (!Offered(weapon))
                {
                    return true;
                }
                // The price comes from the gun's name and its shop price, clamped at 0. Returning
                // false skips the original price calculation.
                __result = Guns.UnlimitedAmmoPrice(WeaponSpec.All[weapon].Name, Math.Max(0, ShopRules.Price(weapon)));
                return false;
            }

            private static void Endless(Loadout __instance, int index, ref bool __result)
            {
                // This only turns a false result into true, and only for an offered gun whose
                // exclusive upgrade is bought. The bounds check keeps out indexes past the
                // `Exclusive` array.
                if (!__result && Offered(index) && index < __instance.Exclusive.Length && __instance.Exclusive[index])
                {
                    __result = true;
                }
            }
        }

        // Merchant guns unlock as Wesley's campaign moons are unlocked with tapes, cheapest first.
        // The M92F is always on sale. Locked guns are left off the Merchant's gun page and refused
        // when bought. With Wesley's progression off, or not installed, all of them are on sale.
        private static class MoonUnlocks
        {
            private static MethodInfo protection, queueTip;
            private static FieldInfo allLevels, tapeLevel;
            private static PropertyInfo extendedLevels;
            /// <summary>
            /// Stays empty until `Install` runs, so `Locked` finds no rank and locks nothing.
            /// </summary>
            private static int[] order = new int[0];
            /// <summary>
            /// `checkedFrame` and `moons` cache the moon count, so it is computed at most once per
            /// frame however many offers or requests ask for it.
            /// </summary>
            private static int checkedFrame = -1;
            private static (int unlocked, int total) moons;
            private static bool reported;

            public static void Install()
            {
                // `TypeByName` returns null when Wesley's assembly is not loaded. With
                // `protection` left null, `On` stays false and no gun is locked.
                Type scripts = AccessTools.TypeByName("WesleyMoonScripts.WesleyScripts");
                if (scripts == null)
                {
                    log.LogInfo("Wesley's Moons not found: every RE5 gun is sold from the start.");
                    return;
                }

                // Required members throw here, before any patch is applied. `queueTip` is
                // optional, and `TapeEnded` falls back to the game's HUD when it is missing.
                protection = AccessTools.Method(scripts, "ProtectionEnabled") ?? throw new MissingMethodException("WesleyScripts", "ProtectionEnabled");
                allLevels = AccessTools.Field(AccessTools.TypeByName("WesleyMoonScripts.ScriptableObjects.WesleyProgressionIntegration"), "AllLevels")
                    ?? throw new MissingFieldException("WesleyProgressionIntegration", "AllLevels");
                extendedLevels = AccessTools.Property(AccessTools.TypeByName("LethalLevelLoader.PatchedContent"), "ExtendedLevels")
                    ?? throw new MissingMemberException("LethalLevelLoader.PatchedContent", "ExtendedLevels");
                queueTip = AccessTools.Method(AccessTools.TypeByName("JLL.API.JHudHelper"), "QueueDisplayTip");

                // The tape's level name is read as it ends, to announce the guns it opened (TapeEnded).
                Type tape = AccessTools.TypeByName("WesleyMoonScripts.Components.LevelCassetteLoader") ?? throw new MissingMemberException("WesleyMoonScripts", "LevelCassetteLoader");
                tapeLevel = AccessTools.Field(tape, "unlockedLevelName") ?? throw new MissingFieldException("LevelCassetteLoader", "unlockedLevelName");

                // Cheaper guns come first, so at any point the locked ones are the most expensive.
                order = Enumerable.Range(0, Guns.All.Length).Where(i => Guns.All[i].Name != "M92F")
                    .OrderBy(i => ShopRules.Price(baseCount + i)).ThenBy(i => i).Select(i => baseCount + i).ToArray();

                // The order above excludes the M92F, sorts the RE5 guns by shop price, and breaks
                // ties by table position so equal prices keep a fixed order. `HideLocked` and
                // `TapeEnded` are postfixes, `RefuseLocked` is a prefix, and `TapeEnding` captures
                // state before `TapeEnded` runs.
                Patcher.Patch(AccessTools.Method(typeof(NativeMenus), nameof(NativeMenus.Offers)), null,
                    new HarmonyMethod(typeof(MoonUnlocks), nameof(HideLocked)));
                Patcher.Patch(AccessTools.Method(typeof(Session), nameof(Session.Merchant)),
                    new HarmonyMethod(typeof(MoonUnlocks), nameof(RefuseLocked)));
                Patcher.Patch(AccessTools.Method(tape, "TapeEnded"),
                    new HarmonyMethod(typeof(MoonUnlocks), nameof(TapeEnding)),
                    new HarmonyMethod(typeof(MoonUnlocks), nameof(TapeEnded)));
                // The progression switch is read once here for the log. Later checks go through
                // `On`, which asks again on every call.
                log.LogInfo(((bool)protection.Invoke(null, null) ? "Wesley's Moons progression is on" : "Wesley's Moons found, its progression is off (LockMoons)") +
                    ": RE5 guns unlock one per moon unlocked with a tape, in this order: "
                    + string.Join(", ", order.Select(w => WeaponSpec.All[w].Name)) + ".");
            }

            /// <summary>
            /// The switch is invoked by reflection on each use, so turning it on or off takes
            /// effect without reinstalling.
            /// </summary>
            private static bool On => protection != null && (bool)protection.Invoke(null, null);

            private static (int unlocked, int total) Moons()
            {
                if (checkedFrame == Time.frameCount)
                {
                    return moons;
                }
                checkedFrame = Time.frameCount;

                // A campaign moon is one Wesley force-locks; it counts as unlocked once its route
                // is no longer locked.
                Dictionary<string, bool> route = new Dictionary<string, bool>();
                // Maps each loaded level's scene name to whether its route is locked. If two
                // levels share a scene name, the later one wins.
                foreach (object content in (System.Collections.IEnumerable)extendedLevels.GetValue(null))
                {
                    Traverse t = Traverse.Create(content);
                    string scene = t.Property("SelectableLevel").Field<string>("sceneName").Value;
                    if (scene != null)
                    {
                        route[scene] = t.Property<bool>("IsRouteLocked").Value;
                    }
                }

                int unlocked = 0, total = 0;
                foreach (object data in (System.Collections.IEnumerable)allLevels.GetValue(null))
                {
                    Traverse t = Traverse.Create(data);
                    // A level counts only if Wesley force-locks it and its scene appears among the
                    // loaded levels. Levels missing from the route map are left out of both
                    // counts.
                    if (!t.Field<bool>("forceLock").Value || !route.TryGetValue(t.Field<string>("sceneName").Value ?? "", out bool locked))
                    {
                        continue;
                    }
                    total++;
                    if (!locked)
                    {
                        unlocked++;
                    }
                }
                moons = (unlocked, total);

                // The summary is logged the first time any campaign moons are found, and not after
                // that.
                if (!reported && total > 0)
                {
                    reported = true;
                    log.LogInfo($"Wesley's Moons: {unlocked} of {total} campaign moons unlocked, so {GunsFor(unlocked, total)} of {order.Length} RE5 guns are on sale.");
                }
                return moons;
            }

            private static int GunsFor(int unlocked, int total)
            {
                if (total <= 0)
                {
                    return order.Length;
                }
                // Guns are rationed in proportion to the unlocked moons, rounded up. With 10 guns
                // and 5 moons, 2 unlocked moons give ceil(10·2/5) = 4 guns. With at least as many
                // moons as guns, each moon adds one gun, capped at the total. With no moons
                // counted, every gun is on sale.
                return total >= order.Length ? Math.Min(unlocked, order.Length) : (int)Math.Ceiling((double)order.Length * unlocked / total);
            }

            public static bool Locked(int weapon)
            {
                if (!On)
                {
                    return false;
                }
                // Guns outside `order`, such as base weapons and the M92F, are never locked.
                int rank = Array.IndexOf(order, weapon);
                if (rank < 0)
                {
                    return false;
                }
                (int unlocked, int total) = Moons();
                // Ranks are zero-based, so with 4 guns on sale, ranks 0 to 3 are open and rank 4
                // onwards is locked.
                return rank >= GunsFor(unlocked, total);
            }

            // Typing "re5" at the terminal shows the RE5 gun report.
            public static void InstallTerminal()
            {
                Patcher.Patch(AccessTools.Method(typeof(Terminal), nameof(Terminal.ParsePlayerSentence)), null,
                    new HarmonyMethod(typeof(MoonUnlocks), nameof(Re5Command)));
            }

            private static void Re5Command(Terminal __instance, ref TerminalNode __result)
            {
                try
                {
                    string screen = __instance.screenText.text;
                    // `textAdded` is clamped to the screen's length, so `Substring` cannot run out
                    // of range. Only the text the player typed is compared, case-insensitively and
                    // trimmed.
                    int typed = Math.Max(0, Math.Min(__instance.textAdded, screen.Length));
                    if (screen.Substring(screen.Length - typed).Trim().ToLowerInvariant() != "re5")
                    {
                        return;
                    }

                    // Replacing the parsed node shows the report in place of the game's own
                    // response, and clears the previous screen.
                    TerminalNode node = ScriptableObject.CreateInstance<TerminalNode>();
                    node.displayText = Report() + "\n\n";
                    node.clearPreviousText = true;
                    __result = node;
                }
                catch (Exception ex)
                {
                    log.LogWarning($"re5 terminal command failed: {ex.Message}");
                }
            }

            private static string Report()
            {
                string report = "RE5 GAMEPLAY: WEAPONS\n\n"
                    + "Unlimited ammunition: buy it at the Merchant as the exclusive upgrade of any fully upgraded RE5 gun that has upgrades.\n\n";
                if (protection == null)
                {
                    return report + "Wesley's Moons is not installed: every RE5 gun is on sale.";
                }
                if (!On)
                {
                    return report + "Wesley's Moons progression is off (LockMoons): every RE5 gun is on sale.";
                }

                (int unlocked, int total) = Moons();
                int available = GunsFor(unlocked, total);
                report += $"Campaign moons unlocked: {unlocked} / {total}\nRE5 guns on sale: {available} / {order.Length} (plus the free M92F)\n\n";
                if (available > 0)
                {
                    report += "On sale: " + string.Join(", ", order.Take(available).Select(w => WeaponSpec.All[w].Name)) + "\n\n";
                }
                if (available >= order.Length)
                {
                    return report + "Every RE5 gun is unlocked.";
                }

                // The following line shows what one more unlocked moon would add. With 10 guns, 4
                // moons and 1 unlocked, 3 guns are on sale and 5 would be after the next moon, so
                // 2 names are listed. It always lists at least one name.
                int after = GunsFor(Math.Min(total, unlocked + 1), total);
                report += "Next moon unlocks: " + string.Join(", ", order.Skip(available).Take(Math.Max(1, after - available)).Select(w => WeaponSpec.All[w].Name));
                // In the same example, 10 − max(4, 5) leaves 5 guns still locked after the next
                // moon.
                int still = order.Length - Math.Max(available + 1, after);
                return still > 0 ? report + $"\nStill locked after that: {still} more" : report;
            }

            // Locked guns are removed from the Merchant's gun page (page 0).
            private static void HideLocked(NativeMenus __instance, System.Collections.IList __result)
            {
                try
                {
                    // Only the gun page is filtered. Other pages keep their offers, including bomb
                    // refills.
                    if (__result == null || Traverse.Create(__instance).Field<int>("shopPage").Value != 0)
                    {
                        return;
                    }
                    // The list is walked backwards so that `RemoveAt` does not shift entries that
                    // have not been checked yet.
                    for (int i = __result.Count - 1; i >= 0; i--)
                    {
                        Traverse item = Traverse.Create(__result[i]);
                        if (item.Field<string>("Action").Value == "buy" && Locked(item.Field<int>("Index").Value))
                        {
                            __result.RemoveAt(i);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.LogWarning($"Locked RE5 guns not hidden at the Merchant: {ex.Message}");
                }
            }

            // A buy request for a gun that is still locked is refused, unless the buyer already owns it.
            private static bool RefuseLocked(Session __instance, ulong client, Loadout s, Packet r)
            {
                // The index is range-checked before `Owns` and `Locked` see it. Owners, other
                // requests and unlocked guns all return true, so the original handler runs.
                if (r == null || r.Op != "buy" || s == null || r.Index < 0 || r.Index >= WeaponSpec.All.Length
                    || s.Owns(r.Index) || !Locked(r.Index))
                {
                    return true;
                }
                __instance.Reply(client, $"{WeaponSpec.All[r.Index].Name} unlocks with more moons");
                return false;
            }

            private static void TapeEnding(object __instance, out string __state)
            {
                // The unlocked level's name is read before the original `TapeEnded` runs, and
                // reaches the postfix through Harmony's `__state`.
                __state = tapeLevel.GetValue(__instance) as string;
            }

            // Announces the guns that moon's tape opened; a tape that added nothing stays silent.
            private static void TapeEnded(string __state)
            {
                if (string.IsNullOrEmpty(__state) || !On)
                {
                    return;
                }

                try
                {
                    (int unlocked, int total) = Moons();
                    int now = GunsFor(unlocked, total);
                    // The moon this tape opened is taken as the last one counted, so comparing the
                    // counts with one fewer moon gives the guns it added. With 10 guns and 4
                    // moons, going from 1 to 2 unlocked moons moves from 3 to 5 guns, which
                    // announces ranks 3 and 4.
                    int before = GunsFor(Math.Max(0, unlocked - 1), total);
                    if (now <= before)
                    {
                        return;
                    }

                    string names = string.Join(", ", order.Skip(before).Take(now - before).Select(w => WeaponSpec.All[w].Name));
                    log.LogInfo($"{__state} unlocked: the Merchant now sells {names} ({now} of {order.Length} RE5 guns).");
                    if (queueTip != null)
                    {
                        // The tip is queued through JLL when it is loaded, and otherwise shown
                        // directly on the game's HUD.
                        queueTip.Invoke(null, new object[] { "Weapon Unlocked!", "Merchant: " + names, false, false, "LC_Tip1" });
                    }
                    else
                    {
                        HUDManager.Instance?.DisplayTip("Weapon Unlocked!", "Merchant: " + names, false, false, "LC_Tip1");
                    }
                }
                catch (Exception ex)
                {
                    log.LogWarning($"RE5 gun unlock not announced: {ex.Message}");
                }
            }
        }
    }
}
