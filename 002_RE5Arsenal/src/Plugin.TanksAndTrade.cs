/*
 * Adds three features to the game: a recharge gauge for the L.T.D. on the HUD, fuel tanks with a
 * hose on whoever holds the flamethrower, and a partner inventory where players standing near each
 * other can see, ask for and hand over case items. TankPatches and TradePatches install Harmony
 * hooks, and those hooks share static state on Plugin such as charge, worn, partner, asked and the
 * broken flags. Trading runs as request packets handled before Session.Process. A peek returns the
 * nearest eligible partner's items, an ask is forwarded to the owner, and a give moves one item
 * from giver to taker, putting it back when the taker has no room. After its first exception the
 * tanks or trade feature sets its broken flag and the gauge clears hudArt, so each hook returns
 * early on later calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using RE4Company;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace RE5Arsenal
{
    public sealed partial class Plugin : BaseUnityPlugin
    {
        // The L.T.D. gauge sits over the ammo circle and fills until the next shot is ready.
        static void RechargeBar(StatusHud __instance)
        {
            // Returns at once while ltd is negative, and after a failure has cleared hudArt.
            if (ltd < 0 || hudArt == null) return;
            try
            {
                var local = Controller.Instance;
                // hudArt is a reflected field, and the "as" cast gives null for any other type,
                // which ends the frame quietly.
                var hud = hudArt.GetValue(__instance) as OriginalUi;
                if (hud == null || local == null) return;
                var shown = local.Armed && hud.Root.gameObject.activeInHierarchy;
                // Weapons in uncounted have their ammo readout hidden whenever the HUD shows,
                // whether or not the gauge is drawn.
                if (shown && uncounted.Contains(local.State.Weapon)) HideAmmo(__instance, hud);
                var gauge = shown && local.State.Weapon == ltd;
                // circle may stay null; the code then falls back to hud.Mark(0) with CircleOffset
                // and a 92 by 92 size.
                hud.Nodes.TryGetValue(CircleUnit, out var circle);
                // The gauge is built lazily, once, on the first frame the L.T.D. is shown; later
                // frames reuse it.
                if (charge == null && gauge)
                {
                    charge = new GameObject("RE5 L.T.D. charge", typeof(RectTransform)).GetComponent<RectTransform>();
                    var anchor = circle?.Rect ?? hud.Mark(0).Rect;
                    charge.SetParent(anchor.parent, false);
                    // As the next sibling in the same parent, the gauge renders just after the
                    // anchor, so it is drawn on top of it.
                    charge.SetSiblingIndex(anchor.GetSiblingIndex() + 1);
                    chargeFill = charge.gameObject.AddComponent<Image>();
                    chargeFill.raycastTarget = false;
                    // The sprite comes from the first BallUnits node that has one, and otherwise
                    // from the circle's sprite.
                    chargeFill.sprite = BallUnits.Select(u => hud.Nodes.TryGetValue(u, out var n) ? n.Image?.sprite : null)
                        .FirstOrDefault(s => s != null) ?? circle?.Image?.sprite;
                    chargeFill.type = Image.Type.Filled;
                    chargeFill.fillMethod = Image.FillMethod.Vertical;
                    // Vertical fill from origin 0 grows from the bottom upward as fillAmount
                    // rises.
                    chargeFill.fillOrigin = 0;
                }
                // If the gauge was never created and is not needed, there is nothing to hide or
                // update.
                if (charge == null) return;
                charge.gameObject.SetActive(gauge);
                if (!gauge) return;
                HideAmmo(__instance, hud);
                var place = circle?.Rect ?? hud.Mark(0).Rect;
                charge.anchorMin = place.anchorMin;
                charge.anchorMax = place.anchorMax;
                charge.anchoredPosition = circle != null ? place.anchoredPosition : place.anchoredPosition + CircleOffset;
                // The gauge is 94% of the circle, so a 100 by 100 circle gives 94 by 94, and the
                // fallback gives 92 × 0.94 = 86.48.
                charge.sizeDelta = (circle != null ? circle.Rect.sizeDelta : new Vector2(92f, 92f)) * 0.94f;
                var interval = WeaponSpec.All[ltd].Interval;
                // Remaining wait is divided by the larger of 0.1 s and the interval, and
                // Clamp01 keeps the result in 0..1. With a divisor of 2 s and 0.5 s left, ready is
                // 1 - 0.25 = 0.75. Once Time.time passes the next shot, ready stays at 1.
                var ready = 1f - Mathf.Clamp01(((float)nextShot.GetValue(local) - Time.time) / Mathf.Max(0.1f, interval));
                chargeFill.fillAmount = ready;
                // When full, it pulses between two greens on unscaled time, so it keeps pulsing
                // while game time is paused. While charging, it shifts from red to orange as ready
                // rises.
                chargeFill.color = ready >= 1f
                    ? Color.Lerp(new Color(0.22f, 0.78f, 0.2f), new Color(0.45f, 1f, 0.4f), 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 4f))
                    : Color.Lerp(new Color(0.85f, 0.12f, 0.08f), new Color(0.98f, 0.55f, 0.06f), ready);
            }
            catch (Exception e)
            {
                // Hides the gauge and clears hudArt, so the check at the top stops every later
                // attempt.
                if (charge != null) charge.gameObject.SetActive(false);
                hudArt = null;
                log.LogWarning("L.T.D. charge gauge not shown: " + e.Message);
            }
        }

        void TankPatches()
        {
            // The tanks hook is installed only when a flamethrower index was found.
            if (flame >= 0)
                Patcher.Patch(AccessTools.Method(typeof(Re4Rig), "Player"),
                    postfix: new HarmonyMethod(typeof(Plugin), nameof(WearTanks)));
        }

        /// <summary>
        /// Turns the double tuples stored in Guns into a float Vector3.
        /// </summary>
        static Vector3 TankPoint((double, double, double) p) => new Vector3((float)p.Item1, (float)p.Item2, (float)p.Item3);

        // Whoever holds the flamethrower carries its tanks on the back, with a hose to the gun.
        static void WearTanks(Re4Rig __instance, ActorPose pose, GameObject weapon)
        {
            // Once tanksBroken is set, no rig gets tanks again.
            if (tanksBroken || __instance == null) return;
            try
            {
                // worn maps each rig to its tanks and hose, and rig stays null for rigs not yet
                // seen.
                worn.TryGetValue(__instance, out var rig);
                var parent = __instance.transform.parent;
                // A rig under the camera is the first-person view and wears no tanks.
                if (parent != null && parent.GetComponent<Camera>() != null || pose == null || !pose.Armed || pose.Weapon != flame)
                {
                    // Tanks are hidden rather than destroyed, so switching back to the
                    // flamethrower reuses them.
                    if (rig != null && rig.Tanks != null) rig.Tanks.SetActive(false);
                    return;
                }
                if (rig == null || rig.Tanks == null)
                {
                    var path = WeaponSpec.All[flame].Model + "_tanks";
                    var chest = __instance.Bone(2);
                    // With no chest bone or no model file, nothing is cached, so this check runs
                    // again on every call.
                    if (chest == null || !File.Exists(path + ".r4m")) return;
                    // Past 32 cached rigs, entries whose rig has been destroyed are pruned.
                    // Copying the keys first avoids changing the dictionary while it is
                    // enumerated.
                    if (worn.Count > 32)
                        foreach (var gone in new List<Re4Rig>(worn.Keys))
                            if (gone == null) worn.Remove(gone);
                    // Also replaces an entry whose Tanks object was destroyed.
                    rig = worn[__instance] = Mount(chest, path);
                }
                rig.Tanks.SetActive(true);
                // The weapon's first child serves as the nozzle; without one the tanks still show
                // but the hose is turned off.
                var nozzle = weapon != null && weapon.transform.childCount > 0 ? weapon.transform.GetChild(0) : null;
                rig.Hose.enabled = nozzle != null;
                if (nozzle == null) return;
                // TankOutlet is given in the centred holder's space and HoseInlet in the nozzle's
                // space, and both are converted to world space because the hose uses world
                // positions.
                var start = rig.Hose.transform.parent.TransformPoint(TankPoint(Guns.TankOutlet));
                var end = nozzle.TransformPoint(TankPoint(Guns.HoseInlet));
                var scale = __instance.transform.lossyScale.x;
                // The control points hang below the ends, scaled by the rig's x scale. At scale 1,
                // pull sits 0.35 below start and push sits 0.21 below end, shifted 0.15 along the
                // nozzle's right.
                var sag = 0.35f * scale;
                var down = -__instance.transform.up;
                var pull = start + down * sag;
                var push = end + down * sag * 0.6f + nozzle.TransformDirection(Vector3.right) * 0.15f * scale;
                // Samples a cubic Bézier curve. With the 16 points from Mount, t steps by 1/15, so
                // point 0 is start and point 15 is end.
                for (var i = 0; i < rig.Hose.positionCount; i++)
                {
                    var t = (float)i / (rig.Hose.positionCount - 1);
                    var u = 1f - t;
                    rig.Hose.SetPosition(i, u * u * u * start + 3f * u * u * t * pull + 3f * u * t * t * push + t * t * t * end);
                }
                rig.Hose.startWidth = rig.Hose.endWidth = (float)Guns.HoseWidth * scale;
            }
            catch (Exception e)
            {
                // The flag stays set, so every later call returns at the first check.
                tanksBroken = true;
                log.LogWarning("Flamethrower tanks not worn: " + (e.InnerException ?? e).Message);
            }
        }

        /// <summary>
        /// Builds the worn hierarchy under the chest bone: a rotated tanks node offset by TankUp
        /// and TankBack, an inner holder carrying the loaded model, and the hose. The model comes
        /// from the reflected model method invoked with the path.
        /// </summary>
        static Worn Mount(Transform chest, string path)
        {
            var tanks = new GameObject("RE5 fuel tanks").transform;
            tanks.SetParent(chest, false);
            tanks.localRotation = Quaternion.LookRotation(Vector3.down, Vector3.left);
            tanks.localPosition = new Vector3(0f, (float)Guns.TankUp, (float)Guns.TankBack);
            var loaded = (GameObject)model.Invoke(null, new object[] { path });
            var mesh = loaded.GetComponentInChildren<SkinnedMeshRenderer>()?.sharedMesh
                ?? loaded.GetComponentInChildren<MeshFilter>()?.sharedMesh;
            // bounds.center is in mesh space. Shifting the holder by its negative puts the model's
            // centre on the tanks node, and with no mesh there is no shift.
            var centre = mesh != null ? mesh.bounds.center : Vector3.zero;
            var holder = new GameObject("RE5 fuel tanks model").transform;
            holder.SetParent(tanks, false);
            holder.localPosition = -centre;
            loaded.transform.SetParent(holder, false);
            // The hose is a child of the holder, so WearTanks reads the holder as its parent when
            // placing the tank outlet.
            var hose = new GameObject("RE5 fuel hose").AddComponent<LineRenderer>();
            hose.transform.SetParent(holder, false);
            // All hoses share one dark material, created on the first mount, and only properties
            // the shader actually has are set.
            if (hoseColour == null)
            {
                hoseColour = new Material(WeaponEffects.Material());
                var dark = new Color(0.07f, 0.07f, 0.07f, 1f);
                if (hoseColour.HasProperty("_UnlitColor")) hoseColour.SetColor("_UnlitColor", dark);
                if (hoseColour.HasProperty("_EmissiveColor")) hoseColour.SetColor("_EmissiveColor", Color.black);
                if (hoseColour.HasProperty("_Color")) hoseColour.color = dark;
            }
            hose.sharedMaterial = hoseColour;
            hose.positionCount = 16;
            hose.useWorldSpace = true;
            hose.numCapVertices = 2;
            hose.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return new Worn { Tanks = tanks.gameObject, Hose = hose };
        }

        void TradePatches()
        {
            // Reflected members are resolved first and throw when missing, so a mismatch fails
            // before any trade hook is installed.
            menuButton = AccessTools.Method(typeof(NativeMenus), nameof(NativeMenus.Button))
                ?? throw new MissingMethodException(nameof(NativeMenus), nameof(NativeMenus.Button));
            menuSelected = menuSelected ?? AccessTools.Field(typeof(NativeMenus), "selected")
                ?? throw new MissingFieldException(nameof(NativeMenus), "selected");
            storageOpen = AccessTools.Field(Internal("SharedStorage"), "Open")
                ?? throw new MissingFieldException("SharedStorage", "Open");
            var h = Patcher;
            h.Patch(AccessTools.Method(typeof(Session), "Process"),
                new HarmonyMethod(typeof(Plugin), nameof(TradeRequests)));
            h.Patch(AccessTools.Method(typeof(Session), "Apply"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(PartnerSeen)));
            h.Patch(AccessTools.Method(typeof(ArsenalCombat), "Tick"),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(AskPartner)));
            h.Patch(AccessTools.Method(typeof(NativeMenus), nameof(NativeMenus.Case)),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(PartnerPanel)));
            h.Patch(AccessTools.Method(typeof(NativeMenus), nameof(NativeMenus.Tick)),
                postfix: new HarmonyMethod(typeof(Plugin), nameof(PartnerBesideYours)));
        }

        /// <summary>
        /// findPlayer is a reflected method, and the "as" cast gives null for any result that is
        /// not a PlayerControllerB.
        /// </summary>
        static PlayerControllerB PlayerBody(ulong client) => findPlayer.Invoke(null, new object[] { client }) as PlayerControllerB;
        static string Username(ulong client) => PlayerBody(client)?.playerUsername ?? "Teammate";
        /// <summary>
        /// True only for two different clients who are both controlled, alive and within Reach, and
        /// whose known entries both equal Guns.All.Length.
        /// </summary>
        static bool Near(ulong a, ulong b)
        {
            var bodyA = PlayerBody(a); var bodyB = PlayerBody(b);
            return a != b && bodyA != null && bodyB != null && bodyA.isPlayerControlled && bodyB.isPlayerControlled
                && !bodyA.isPlayerDead && !bodyB.isPlayerDead
                && Vector3.Distance(bodyA.transform.position, bodyB.transform.position) <= Reach
                && known.TryGetValue(a, out var ak) && ak == Guns.All.Length
                && known.TryGetValue(b, out var bk) && bk == Guns.All.Length;
        }

        static void TradeRequests(Session __instance, ulong client, Packet request)
        {
            // Runs as a prefix returning void, so Session.Process still runs afterwards; every
            // other op is left alone.
            if (tradeBroken || request == null || (request.Op != PeekCall && request.Op != GiveCall
                && request.Op != "re5gameplay.ask" && request.Op != "re5gameplay.refuse")) return;
            try
            {
                if (request.Op == "re5gameplay.ask" || request.Op == "re5gameplay.refuse") { AskOrRefuse(__instance, client, request); return; }

                if (request.Op == PeekCall)
                {
                    var me = PlayerBody(client);
                    // Picks the closest client that passes Near. me is only used for such
                    // candidates, and Near requires the client's own body.
                    var near = __instance.Players.Keys.Where(k => Near(client, k))
                        .OrderBy(k => Vector3.Distance(PlayerBody(k).transform.position, me.transform.position))
                        .Select(k => (ulong?)k).FirstOrDefault();
                    // The reply text is the partner's name, a newline, then Slots.Write of their
                    // non-native items. With no partner, Client is ulong.MaxValue, which
                    // PartnerSeen reads as no partner.
                    __instance.Deliver(client, near.HasValue
                        ? new Packet { Op = PartnerCall, Client = near.Value,
                            Text = Username(near.Value) + "\n" + Slots.Write(__instance.Players[near.Value].Items.Where(i => !i.IsNative)
                                .Select(i => (i.Kind, i.Count, i.X, i.Y, i.Rotated, i.Locked, i.ThermalScope))) }
                        : new Packet { Op = PartnerCall, Client = ulong.MaxValue });
                    return;
                }

                // GiveCall: "<kind>|<taker>", sent when the asked player presses Y.
                var p = (request.Text ?? "").Split('|');
                // Giver and taker must both pass Near and both have loadouts in the session.
                if (p.Length != 2 || !ulong.TryParse(p[1], out var takerId) || !Near(client, takerId)
                    || !__instance.Players.TryGetValue(client, out var giver)
                    || !__instance.Players.TryGetValue(takerId, out var taker))
                { __instance.Reply(client, "Too far away to give anything"); return; }
                // Index and kind must still match, because the giver's items may have changed
                // since the ask was sent.
                if (request.Index < 0 || request.Index >= giver.Items.Count || giver.Items[request.Index].Kind != p[0])
                { __instance.Reply(client, "That item has moved; select it again"); return; }
                var name = ItemNames.Display(p[0]);
                var item = EquipmentTransfer.Snapshot(giver, request.Index);
                if (item == null) { __instance.Reply(client, name + " cannot be given"); return; }
                // A weapon is never given to someone who already owns one of the same kind.
                if (item.Weapon >= 0 && taker.Owns(item.Weapon)) { __instance.Reply(client, Username(takerId) + " already has a " + name); return; }
                // The item is removed first and then received. If the taker has no room it is
                // returned to the giver, and if that also fails the loss is logged.
                if (!EquipmentTransfer.Remove(giver, request.Index, item))
                { __instance.Reply(client, name + " cannot be given"); return; }
                if (!EquipmentTransfer.Receive(taker, item))
                {
                    if (!EquipmentTransfer.Receive(giver, item))
                        log.LogError(name + " could be neither given to " + Username(takerId) + " nor put back: " + item.Count + " lost.");
                    __instance.Reply(client, Username(takerId) + " has no room for " + name); return;
                }

                // Parting with the held gun switches to another one still owned, and a grenade
                // no longer carried is cleared.
                if (!giver.Owns(giver.Weapon))
                {
                    // Switches to the first weapon in WeaponSpec.All order that the giver still
                    // carries; if there is none, Weapon is left unchanged.
                    var held = Array.FindIndex(WeaponSpec.All, w => giver.Count(w.Name) > 0);
                    if (held >= 0) giver.Weapon = held;
                }
                if (giver.Grenade.Length > 0 && giver.Count(giver.Grenade) == 0) giver.Grenade = "";
                // Only stacks of more than one non-weapon item get a count, so three items read "3
                // " and a weapon never shows one.
                var countText = item.Count > 1 && item.Weapon < 0 ? item.Count + " " : "";
                log.LogInfo(Username(client) + " gave " + countText + name + " to " + Username(takerId) + ".");
                __instance.Reply(client, "Gave " + countText + name + " to " + Username(takerId));
                __instance.Reply(takerId, Username(client) + " gave you " + countText + name);
            }
            catch (Exception e) { tradeBroken = true; log.LogError("RE5 partner inventory stopped: " + e); }
        }

        // A request reaches the other player only while both stand close; a refusal names the
        // item back to the asker.
        static void AskOrRefuse(Session session, ulong client, Packet request)
        {
            // Text is "<kind>|<other client>"; malformed requests are dropped without a reply.
            var p = (request.Text ?? "").Split('|');
            if (p.Length != 2 || !ulong.TryParse(p[1], out var other)) return;
            var name = ItemNames.Display(p[0]);
            // For a refusal, client is the asked player and other is the asker, and no nearness
            // check is made.
            if (request.Op == "re5gameplay.refuse")
            { session.Reply(other, Username(client) + " kept the " + name); return; }
            if (!Near(client, other) || !session.Players.TryGetValue(other, out var otherLoadout))
            { session.Reply(client, "Too far away to ask for anything"); return; }
            var owned = otherLoadout.Items.Where(i => !i.IsNative).ToList();
            // The index counts only the case's own items; the asked player gets its place in the
            // full list.
            if (request.Index < 0 || request.Index >= owned.Count || owned[request.Index].Kind != p[0] || owned[request.Index].Locked)
            { session.Reply(client, "That item has moved; select it again"); return; }
            // Index is converted into the position within the full Items list, which is what the
            // later give checks against.
            session.Deliver(other, new Packet { Op = "re5gameplay.asked", Client = client,
                Index = otherLoadout.Items.IndexOf(owned[request.Index]), Text = p[0] });
            session.Reply(client, "Asked " + Username(other) + " for " + name);
        }

        /// <summary>
        /// A pending ask lapses at its deadline, or when there is no keyboard or the local player
        /// is missing or dead. Y sends GiveCall with "kind|asker", matching the format
        /// TradeRequests parses.
        /// </summary>
        static void AnswerAsk()
        {
            if (!asked.HasValue) return;
            var (from, index, kind, lapses) = asked.Value;
            var keyboard = Keyboard.current;
            var me = Controller.Player;
            if (Time.unscaledTime > lapses || keyboard == null || me == null || me.isPlayerDead)
            { asked = null; return; }
            // Keys are ignored while the player types in chat or uses the terminal, so the ask
            // stays pending.
            if (!me.isTypingChat && !me.inTerminalMenu)
            {
                if (keyboard.yKey.wasPressedThisFrame)
                { asked = null; Session.Request(GiveCall, index, new Vector3(), kind + "|" + from); }
                else if (keyboard.nKey.wasPressedThisFrame)
                { asked = null; Session.Request("re5gameplay.refuse", 0, new Vector3(), kind + "|" + from); }
            }
        }

        // While the case is open, the nearest partner's case is asked for at most once a second.
        static void AskPartner()
        {
            // Pending asks are answered on every Tick, even with the case closed.
            AnswerAsk();
            var local = Controller.Instance;
            // Non-host clients wait until hostKnows equals Guns.All.Length. Clearing partner and
            // partnerText means the next reply after reopening is drawn again.
            if (local == null || !local.CaseOpen || !Session.Connected || tradeBroken
                || !Session.Host && hostKnows != Guns.All.Length)
            { partner = null; partnerText = ""; return; }
            // nextPeek limits peeks to one per second of unscaled time.
            if (Time.unscaledTime >= nextPeek)
            { nextPeek = Time.unscaledTime + 1f; Session.Request(PeekCall, 0, new Vector3(), ""); }
        }

        static void PartnerSeen(Packet p)
        {
            if (p.Op == "re5gameplay.asked" && !tradeBroken)
            {
                // A newer ask overwrites any pending one and gets its own 15 second deadline.
                asked = (p.Client, p.Index, p.Text, Time.unscaledTime + 15f);
                Controller.Instance?.Toast(Username(p.Client) + " asks for your " + ItemNames.Display(p.Text) + ": Y to give, N to refuse");
            }
            if (p.Op != PartnerCall) return;
            var key = p.Client + "\n" + p.Text;
            // An identical reply, with the same client and text, skips the redraw.
            if (key == partnerText) return;
            partnerText = key;
            var newline = (p.Text ?? "").IndexOf('\n');
            // partner holds the client, the name and the parsed slots; it is null when there is no
            // partner or no newline.
            partner = p.Client != ulong.MaxValue && newline >= 0
                ? (p.Client, p.Text.Substring(0, newline), Slots.Read(p.Text.Substring(newline + 1))) : null;
            DrawPartner();
        }

        // The partner's case is drawn over the menu root when there is one, else beside the panel.
        static void PartnerPanel(NativeMenus __instance, Transform panel)
        {
            // Nothing is drawn while the shared storage is open.
            if (tradeBroken || (bool)storageOpen.GetValue(null)) return;
            // When localSlots is set and the menu root is a RectTransform, the partner area covers
            // that root at 640 by 480; otherwise it is a 110 by 245 area inside the panel.
            partnerRoot = localSlots && menuRoot.GetValue(__instance) is RectTransform root
                ? UiArt.Rect("RE5 partner", root, 0f, 0f, 640f, 480f)
                : UiArt.Rect("RE5 partner", panel, 8f, 118f, 110f, 245f);
            partnerMenu = __instance;
            // partnerShown is cleared before DrawPartner draws into the new root.
            partnerShown = null;
            DrawPartner();
        }
    }
}
