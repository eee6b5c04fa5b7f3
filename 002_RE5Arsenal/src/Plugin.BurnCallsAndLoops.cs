/*
 * Adds burning, partner voice calls, charger-station recharging and looping gun sounds to the
 * plugin through Harmony patches. FlamePatches and LoopPatches must run first: they resolve the
 * burner, charged and Gatling weapon indices and hook these static methods into DamageScale,
 * Session, ArsenalCombat, ItemCharger, Controller and Assets. Burning goes from a Flamethrower hit
 * (Ignite) into the host-side burning table, which Burn ticks and reports as BurnCall packets;
 * each peer's SeeFire turns those into particle fires kept in the fires table. Calls and charging
 * both go through the host as requests (Call, ChargeCall), which it checks before passing results
 * on to every client.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using GameNetcodeStuff;
using RE4Company;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RE5Arsenal
{
    public sealed partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Runs after DamageScale.Hit and records a burn only when the hit came from the flame
        /// weapon's current shot. A new entry gets its first tick one Interval from now and a
        /// reported time of -10 so Burn announces it at once. A repeat hit only pushes the end time
        /// out and keeps the tick schedule: with Duration 3, a hit at t=10 ends at 13, and another
        /// at t=12 moves that to 15.
        /// </summary>
        static void Ignite(ulong client, EnemyAI enemy)
        {
            // burnBroken is set for good by Burn's catch, so one failure turns igniting off for
            // the rest of the session; a negative burner index also disables it.
            if (burnBroken || burner < 0 || enemy == null || enemy.isEnemyDead) return;
            if (WeaponShots.Current?.Weapon != burner) return;
            float now = Time.time;
            var continuing = burning.TryGetValue(enemy, out var existing)
                ? existing : (client, 0f, now + Guns.Burn.Interval, -10f);
            // The tuple is (client credited with the damage, end time, next tick time, last
            // reported end time). The latest hitter is credited.
            burning[enemy] = (client, now + Guns.Burn.Duration, continuing.Item3, continuing.Item4);
        }

        // The host's clock burns: every interval whatever is burning takes the same
        // blow any flame weapon's hit deals, and a fire that goes out is gone for
        // good. A slain target's flame goes with the body.
        static void Burn()                 // burn the enemies the Flamethrower hit
        {
            // Runs as a postfix on ArsenalCombat.Tick. The cheap checks come first so an empty
            // table costs nothing.
            if (burning.Count == 0 || burnBroken) return;
            try
            {
                // Only a connected host applies burn damage; anywhere else the table is dropped.
                if (!Session.Connected || !Session.Host) { burning.Clear(); return; }
                float now = Time.time;
                // Iterates over a copy of the keys because entries are removed and rewritten
                // inside the loop.
                foreach (var target in burning.Keys.ToList())
                {
                    var (client, until, next, reported) = burning[target];
                    // The null test also catches a destroyed Unity object, because Unity overloads
                    // ==.
                    if (target == null || target.isEnemyDead || now >= until)
                    {
                        burning.Remove(target);
                        continue;
                    }
                    // A refreshed blaze is told again.
                    if (until - reported > 1f)
                    {
                        // Amount is the milliseconds left: an end time of 15 at now=12 sends 3000.
                        // Because reported starts at -10, the first pass always sends, and later
                        // passes send only after the end time has moved more than a second past
                        // the last one reported.
                        Session.Instance.Broadcast(new Packet
                        { Op = BurnCall, Client = target.NetworkObjectId, Amount = (int)((until - now) * 1000f) });
                        reported = until;
                    }
                    if (now >= next)
                    {
                        // Adding to the previous tick, rather than to now, keeps a steady cadence;
                        // after a long frame it catches up at one tick per frame.
                        next += Guns.Burn.Interval;
                        DamageScale.Hit(client, target, Guns.Burn.Damage, Vector3.up);
                    }
                    burning[target] = (client, until, next, reported);
                }
            }
            catch (Exception e)
            {
                // Any exception disables burning permanently and drops every burn in progress, so
                // one bad target cannot throw again on every tick.
                burnBroken = true;
                burning.Clear();
                log.LogWarning("Burning stopped: " + e.Message);
            }
        }

        /// <summary>
        /// The emitter box is sized from a 1-unit cube one unit above the enemy's origin, grown to
        /// cover every enabled renderer. Particle renderers are skipped, so a fire already on the
        /// body does not inflate the box.
        /// </summary>
        static ParticleSystem OnFire(EnemyAI enemy)   // the enemy's body, set alight
        {
            Bounds bounds = new Bounds(enemy.transform.position + Vector3.up, Vector3.one);
            foreach (var part in enemy.GetComponentsInChildren<Renderer>())
                if (part.enabled && !(part is ParticleSystemRenderer)) bounds.Encapsulate(part.bounds);

            var flare = new GameObject("RE5 burning");
            // Parenting to the enemy makes the fire follow the body and go away with it; world
            // simulation space lets the released particles trail behind.
            flare.transform.SetParent(enemy.transform, false);
            flare.transform.position = bounds.center;

            var main = flare.AddComponent<ParticleSystem>().main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.4f, 0.8f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.4f, 1.2f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.25f, 0.55f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            // Negative gravity makes the flames rise.
            main.gravityModifier = -0.3f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 150;
            var emission = flare.GetComponent<ParticleSystem>().emission;
            emission.rateOverTime = 45f;
            var shape = flare.GetComponent<ParticleSystem>().shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            // The box is narrower than the body (70% across, 80% high), so the flames come from
            // inside the silhouette.
            shape.scale = Vector3.Scale(bounds.size, new Vector3(0.7f, 0.8f, 0.7f));
            var size = flare.GetComponent<ParticleSystem>().sizeOverLifetime;
            size.enabled = true;
            // Each particle grows from 60% to full size by 40% of its life, then shrinks to
            // nothing.
            size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0.6f), new Keyframe(0.4f, 1f), new Keyframe(1f, 0f)));
            var renderer = flare.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.sharedMaterial = FlameMaterial();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            flare.GetComponent<ParticleSystem>().Play();
            return flare.GetComponent<ParticleSystem>();
        }

        /// <summary>
        /// Runs as a postfix on Session.Apply on every peer, for every packet that is applied.
        /// </summary>
        static void SeeFire(Packet p)               // every Arsenal sees the shots and the blaze
        {
            // PlayLoops keeps the Flamethrower's stream sounding while its shots keep coming.
            if (p.Op == "shot" && flame >= 0 && p.Index == flame) lastShot[p.Client] = Time.time;
            // Returns early unless there is a burn packet to show or fires left to expire.
            if (p.Op != BurnCall && fires.Count == 0) return;
            try
            {
                float now = Time.time;
                // A blaze goes out when its time is up or its body is gone.
                foreach (var id in fires.Keys.ToList())
                {
                    var (system, until) = fires[id];
                    // A system that was destroyed along with its enemy compares as null and is
                    // only dropped from the table; a live one whose time is up is destroyed first.
                    if (system != null && now < until) continue;
                    if (system != null) UnityEngine.Object.Destroy(system.gameObject);
                    fires.Remove(id);
                }
                if (p.Op != BurnCall) return;
                // Client carries the burning enemy's network id and Amount the milliseconds left.
                var enemy = UnityEngine.Object.FindObjectsOfType<EnemyAI>()
                    .FirstOrDefault(e => e != null && e.NetworkObjectId == p.Client);
                if (enemy == null || enemy.isEnemyDead) return;
                // A fire still lit is reused, with only its end time pushed out; otherwise a new
                // one is built. An Amount of 3000 keeps it for 3 seconds from now.
                var lit = fires.TryGetValue(p.Client, out var was) ? was.System : OnFire(enemy);
                fires[p.Client] = (lit, now + p.Amount / 1000f);
            }
            catch (Exception e) { log.LogWarning("Burning not shown: " + e.Message); }
        }

        /// <summary>
        /// The host checks a partner-call request and passes it on. The caller must be alive, able
        /// to call and within the call range, and must not be inside its own cooldown, which uses
        /// unscaled time so pauses do not stretch it.
        /// </summary>
        static void RelayCall(Session __instance, ulong client, Packet request)
        {
            if (request.Op != Call) return;
            try
            {
                var caller = (PlayerControllerB)findPlayer.Invoke(null, new object[] { client });
                if (caller == null || caller.isPlayerDead || CallerOf(caller) == null
                    || request.Index < 0 || request.Index >= Cast.Calls.Length
                    || nextCall.TryGetValue(client, out float ready) && Time.unscaledTime < ready) return;
                // The cooldown starts only once a request has passed every check, so rejected
                // requests do not lengthen it.
                nextCall[client] = Time.unscaledTime + CallPause;

                var call = new Packet { Op = Call, Client = client, Index = request.Index };
                // The host's own client is delivered to separately and skipped in the loop, so it
                // never gets the call twice; it is left out when there is no local player.
                ulong? hostClient = Controller.Player?.actualClientId;
                if (hostClient.HasValue) __instance.Deliver(hostClient.Value, call);
                // Only known clients with a positive count receive the call.
                foreach (var present in known)
                    if (present.Value > 0 && present.Key != hostClient)
                        __instance.Deliver(present.Key, call);
            }
            catch (Exception e) { log.LogWarning("Partner call not relayed: " + e.Message); }
        }

        /// <summary>
        /// Plays the relayed call on each peer from the caller's character sound bank, at entry
        /// CallSound plus the call index, placed at the caller. The last argument is true only when
        /// the caller is the local player.
        /// </summary>
        static void SayCall(Packet p)              // someone else's Arsenal made the call
        {
            if (p.Op != Call) return;
            try
            {
                var caller = (PlayerControllerB)findPlayer.Invoke(null, new object[] { p.Client });
                PlayableCharacter character = caller == null ? null : PlayableCharacters.For(caller);
                // The checks are repeated here because this peer checks the packet again before
                // playing it.
                if (character == null || CallerOf(caller) == null || p.Index < 0 || p.Index >= Cast.Calls.Length) return;
                Assets.Play(character.Bank, Cast.CallSound + p.Index, caller.transform.position,
                    0.4f, caller == Controller.Player);
            }
            catch (Exception e) { log.LogWarning("Partner call not played: " + e.Message); }
        }

        /// <summary>
        /// The Voice binding must be held while an arrow key is pressed this frame. Up, down, left
        /// and right map to calls 0 to 3.
        /// </summary>
        static void AskForCall()           // this Arsenal asks the host to pass its call on
        {
            try
            {
                var control = Controller.Instance;
                var keys = Keyboard.current;
                if (control == null || keys == null || control.MenuOpen || !control.Ready
                    || !ModBindings.Held("Voice") || Controller.Player == null
                    || CallerOf(Controller.Player) == null) return;
                // If more than one arrow goes down in the same frame, FindIndex takes the first in
                // up, down, left, right order.
                int call = Array.FindIndex(new[] { keys.upArrowKey, keys.downArrowKey, keys.leftArrowKey, keys.rightArrowKey },
                    k => k.wasPressedThisFrame);
                if (call < 0 || Time.unscaledTime < nextLocalCall) return;
                // This local cooldown sits on top of the host's per-client one and saves sending
                // requests the host would drop.
                nextLocalCall = Time.unscaledTime + CallPause;
                Session.Request(Call, call);
            }
            catch (Exception e) { log.LogWarning("Partner call not sent: " + e.Message); }
        }
        /// <summary>
        /// Runs before ArsenalCombat.Fire. For a charged weapon, it lowers a loaded count that is
        /// above the weapon's capacity down to capacity before the shot.
        /// </summary>
        static void NoOldCharge(ulong client, WeaponSpec weapon)
        {
            try
            {
                int index = Array.IndexOf(WeaponSpec.All, weapon);
                if (!charged.Contains(index) || !Session.Instance.Players.TryGetValue(client, out var load)) return;
                if (load.Loaded[index] > load.Capacity(index)) load.Loaded[index] = load.Capacity(index);
            }
            catch (Exception e) { log.LogWarning("Old charge not capped: " + e.Message); }
        }

        void FlamePatches()
        {
            // Weapon indices here are baseCount plus the gun's position in Guns.All.
            burner = baseCount + Array.FindIndex(Guns.All, g => g.Name == Guns.Burn.Gun);
            foreach (string name in Guns.Charged)
                charged.Add(baseCount + Array.FindIndex(Guns.All, g => g.Name == name));
            var patch = Patcher;
            patch.Patch(AccessTools.Method(typeof(DamageScale), "Hit"), null,
                new HarmonyMethod(typeof(Plugin), "Ignite"));
            patch.Patch(AccessTools.Method(typeof(ArsenalCombat), "Fire"),
                prefix: new HarmonyMethod(typeof(Plugin), "NoOldCharge"));
            patch.Patch(AccessTools.Method(typeof(Session), "Apply"),
                postfix: new HarmonyMethod(typeof(Plugin), "SeeFire"));
            // Charge is a void prefix, so Session.Process still runs after it for every request.
            patch.Patch(AccessTools.Method(typeof(Session), "Process"),
                prefix: new HarmonyMethod(typeof(Plugin), "Charge"));
            patch.Patch(AccessTools.Method(typeof(ItemCharger), "Update"),
                postfix: new HarmonyMethod(typeof(Plugin), "ChargerReady"));
            patch.Patch(AccessTools.Method(typeof(ItemCharger), "ChargeItem"),
                prefix: new HarmonyMethod(typeof(Plugin), "ChargeHeldWeapon"));
            patch.Patch(AccessTools.Method(typeof(ArsenalCombat), "Tick"),
                postfix: new HarmonyMethod(typeof(Plugin), "Burn"));
        }

        /// <summary>
        /// weapon is -1 unless the controller is ready and armed. It returns true only for a
        /// charged weapon the local state owns.
        /// </summary>
        static bool HoldingCharged(out int weapon)   // the charged weapon in the hand
        {
            var control = Controller.Instance;
            weapon = control != null && control.Ready && control.Armed ? control.State.Weapon : -1;
            return weapon >= 0 && charged.Contains(weapon) && control.State.Owns(weapon);
        }

        /// <summary>
        /// Runs after ItemCharger.Update and makes the charger's trigger interactable while a
        /// charged weapon is held.
        /// </summary>
        static void ChargerReady(ItemCharger __instance)
        {
            if (chargeBroken || __instance.triggerScript == null || !HoldingCharged(out _)) return;
            __instance.triggerScript.interactable = true;
        }

        /// <summary>
        /// A Harmony prefix: returning true lets the charger's own ChargeItem run, and returning
        /// false replaces it. Once chargeBroken is set, every later call goes back to the original.
        /// </summary>
        static bool ChargeHeldWeapon(ItemCharger __instance)
        {
            if (chargeBroken || !HoldingCharged(out int weapon)) return true;
            try
            {
                var player = GameNetworkManager.Instance.localPlayerController;
                __instance.PlayChargeItemEffectServerRpc((int)player.playerClientId);
                __instance.StartCoroutine(ChargeAfterZap(__instance, weapon));
            }
            catch (Exception e)
            {
                chargeBroken = true;
                log.LogWarning("Charger not used for the weapon: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Plays the zap sound, waits 0.75 s, fires the station's zap animation and only then asks
        /// the host to charge, so the refill arrives after the effect.
        /// </summary>
        static IEnumerator ChargeAfterZap(ItemCharger charger, int weapon)
        {
            charger.zapAudio.Play();
            yield return new WaitForSeconds(0.75f);
            charger.chargeStationAnimator.SetTrigger("zap");
            Session.Request(ChargeCall, weapon);
        }

        /// <summary>
        /// The host handles a ChargeCall. It refills an owned, charged weapon to capacity,
        /// broadcasts the new count as weaponammo so every peer agrees, and replies with a message
        /// to the requester.
        /// </summary>
        static void Charge(Session __instance, ulong client, Packet request)
        {
            if (request.Op != ChargeCall) return;
            try
            {
                int weapon = request.Index;
                if (!charged.Contains(weapon) || !__instance.Players.TryGetValue(client, out var load) || !load.Owns(weapon)) return;
                load.Loaded[weapon] = load.Capacity(weapon);
                __instance.Broadcast(new Packet { Op = "weaponammo", Client = client, Index = weapon, Loaded = load.Loaded[weapon] });
                __instance.Reply(client, WeaponSpec.All[weapon].Name + " charged", 0, 0f);
            }
            catch (Exception e) { log.LogWarning("Weapon not charged: " + e.Message); }
        }
        /// <summary>
        /// Harmony runs higher priorities first, so with 800 the prefix runs ahead of most other
        /// prefixes on Support and with 0 the postfix runs after most others.
        /// </summary>
        private void JumpPatches()
        {
            var support = AccessTools.Method(typeof(HeldWeaponPlacement), nameof(HeldWeaponPlacement.Support));
            Patcher.Patch(support,
                prefix: new HarmonyMethod(typeof(JumpHand), nameof(JumpHand.LetGoBefore)) { priority = 800 },
                postfix: new HarmonyMethod(typeof(JumpHand), nameof(JumpHand.LetGoAfter)) { priority = 0 });
        }
        /// <summary>
        /// Returns 1 for a null rig or a rig with no recorded grip.
        /// </summary>
        static float OnGun(Re4Rig rig) => rig != null && onGun.TryGetValue(rig, out float grip) ? grip : 1f;

        // --- the barrel-fed ones -----------------------------------------------------

        // The Gatling spins up before it fires.
        static bool SpinFirst(string op)
        {
            // A prefix on Controller.SendCombat. Other ops and other weapons pass. For example,
            // with a SpinUp of 0.5 and aiming begun at t=10, fires pass from t=10.5 on, and a
            // negative spunSince (not aiming) blocks them.
            if (op != "fire" || gatling < 0 || Controller.Instance == null
                || Controller.Instance.State.Weapon != gatling) return true;
            // Spin-up time counts from when aiming with the Gatling began, as set in PlayLoops. A
            // fire is dropped until Guns.Gatling.SpinUp seconds have passed.
            return spunSince >= 0f && Time.time - spunSince >= Guns.Gatling.SpinUp;
        }

        /// <summary>
        /// PlayLoops and SpinBarrels are both postfixes on ArsenalCombat.Tick.
        /// </summary>
        private void LoopPatches()
        {
            gatling = baseCount + Array.FindIndex(Guns.All, g => g.Name == Guns.Gatling.Gun);
            var patch = Patcher;
            patch.Patch(AccessTools.Method(typeof(Controller), "SendCombat"),
                prefix: new HarmonyMethod(typeof(Plugin), "SpinFirst"));
            patch.Patch(AccessTools.Method(typeof(Assets), "Play"),
                prefix: new HarmonyMethod(typeof(Plugin), "NoFlameShot"));
            patch.Patch(AccessTools.Method(typeof(ArsenalCombat), "Tick"),
                postfix: new HarmonyMethod(typeof(Plugin), "PlayLoops"));
            patch.Patch(AccessTools.Method(typeof(Assets), "Weapon"),
                postfix: new HarmonyMethod(typeof(Plugin), "AddBarrels"));
            patch.Patch(AccessTools.Method(typeof(ArsenalCombat), "Tick"),
                postfix: new HarmonyMethod(typeof(Plugin), "SpinBarrels"));
        }

        /// <summary>
        /// Builds the loop table once and caches it. A loop is kept only if its hum clip was found;
        /// start and stop clips may be missing. While none is found it returns false, and PlayLoops
        /// tries again every tick.
        /// </summary>
        static bool LoadLoops()
        {
            if (loops.Count > 0) return true;
            foreach (var (name, _, _, _, _) in Guns.Loops)
            {
                int weapon = baseCount + Array.FindIndex(Guns.All, g => g.Name == name);
                string bank = WeaponSpec.All[weapon].Sound;
                // The converter writes the start, hum and end as entries LoopSound + part (LoopFile).
                AudioClip Clip(int part) => Sound(bank, new[] { Re5.Converter.LoopSound + part });
                var loop = new Loop
                {
                    Weapon = weapon,
                    Start = Clip(0), Hum = Clip(1), Stop = Clip(2)
                };
                if (loop.Hum != null) loops.Add(loop);
            }
            return loops.Count > 0;
        }

        /// <summary>
        /// Tries each row in turn and returns the first one-shot entry found in the bank; a null
        /// row list gives null.
        /// </summary>
        static AudioClip Sound(string bank, int[] rows)
            => rows?.Select(index => Assets.Clips(bank)?.Entries.FirstOrDefault(c => c.IsOneShot(index))?.Entrie)
                .FirstOrDefault(clip => clip != null);

        /// <summary>
        /// A prefix on Assets.Play. It returns false, and so silences the sound, only for the flame
        /// weapon's own shot sound in its own bank and only when a flame loop is loaded, so the
        /// loop replaces the per-shot sound.
        /// </summary>
        static bool NoFlameShot(string bank, int index)
        {
            if (flame < 0 || loops.Count == 0) return true;
            var flameSpec = WeaponSpec.All[flame];
            return bank != flameSpec.Sound || index != flameSpec.ShotSound
                || !loops.Any(l => l.Weapon == flame);
        }

        static void PlayLoops()
        {
            try
            {
                var control = Controller.Instance;
                // spunSince keeps the time aiming with the Gatling began, and goes back to -1 as
                // soon as any condition fails.
                spunSince = control == null || !control.Ready || !control.Armed || !control.Aiming || control.State.Weapon != gatling
                    ? -1f : spunSince < 0f ? Time.time : spunSince;
                if (gatling < 0 || !Session.Connected || StartOfRound.Instance == null || !LoadLoops()) return;
                // A hum started behind a start clip plays silently until its due time and then
                // fades in. The list is walked backwards so entries can be removed along the way.
                for (int i = pendingHums.Count - 1; i >= 0; i--)
                {
                    var pending = pendingHums[i];
                    if (pending.Item1 == null) { pendingHums.RemoveAt(i); continue; }
                    if (Time.time < pending.Item2) continue;
                    Fade(pending.Item1, pending.Item3, FadeIn);
                    pendingHums.RemoveAt(i);
                }
                RunFades();
                ulong local = Controller.Player?.actualClientId ?? ulong.MaxValue;

                // This reacts only to changes: loop.On holds the clients whose loop is playing,
                // and a player whose holding state matches it is skipped.
                foreach (var loop in loops) foreach (var body in StartOfRound.Instance.allPlayerScripts)
                {
                    if (body == null) continue;
                    ulong client = body.actualClientId;
                    var pose = Presentation.Get(client);
                    // Other loops play while aiming. The flame loop plays while shots keep
                    // arriving: with an Interval of 0.1, a gap under 0.3 s keeps it going.
                    bool holding = body.isPlayerControlled && !body.isPlayerDead && pose.Armed
                        && pose.Weapon == loop.Weapon
                        && (loop.Weapon != flame
                            ? pose.Aiming
                            : lastShot.TryGetValue(client, out float last)
                                && Time.time - last < WeaponSpec.All[flame].Interval * 2.5f + 0.05f);   // the press of the trigger
                    if (holding == loop.On.Contains(client)) continue;

                    // Sources for the local player come out non-spatial; everyone else is heard in
                    // 3D.
                    var (head, hold, trail) = Sources(loop, body, client == local);
                    float level = Level(loop);
                    if (holding)
                    {
                        loop.On.Add(client);
                        Fade(trail, 0f, FadeOut);
                        float startSeconds = 0f;
                        if (loop.Start != null)
                        {
                            // Dropping any running fade on the head source first keeps a fade-out
                            // already in progress from lowering or stopping the new start clip.
                            fades.RemoveAll(f => f.Item1 == head);
                            head.Stop();
                            head.volume = level;
                            head.PlayOneShot(loop.Start);
                            // The hum starts FadeIn seconds before the start clip ends, so the two
                            // overlap. A 1.2 s start with a FadeIn of 0.3 begins the hum 0.9 s in.
                            startSeconds = Mathf.Max(0f, loop.Start.length - FadeIn);
                        }
                        fades.RemoveAll(f => f.Item1 == hold);
                        hold.clip = loop.Hum;
                        hold.volume = loop.Start != null ? 0f : level;
                        hold.PlayDelayed(startSeconds);
                        if (loop.Start != null) pendingHums.Add((hold, Time.time + startSeconds, level));
                    }
                    else
                    {
                        // Any pending fade-in is cancelled so a released hum cannot come back; the
                        // stop clip plays on the separate trail source.
                        loop.On.Remove(client);
                        pendingHums.RemoveAll(h => h.Item1 == hold);
                        Fade(hold, 0f, FadeOut);
                        Fade(head, 0f, FadeOut);
                        if (loop.Stop != null)
                        {
                            fades.RemoveAll(f => f.Item1 == trail);
                            trail.Stop();
                            trail.volume = level;
                            trail.PlayOneShot(loop.Stop);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any error stops every hum, clears the fades and the loop table, and sets gatling
                // to -1, which turns off both this method and the spin-up gate.
                foreach (var loop in loops) foreach (var source in loop.Sources.Values.Where(s => s.Item2 != null)) source.Item2.Stop();
                fades.Clear();
                pendingHums.Clear();
                loops.Clear();
                gatling = -1;
                log.LogWarning("Gun loop sounds stopped: " + e.Message);
            }
        }

        /// <summary>
        /// Keeps one (head, hum, trail) trio per player and loop, and builds a new one if any of
        /// the three has been destroyed. Place runs on every call because a player's local status
        /// can change.
        /// </summary>
        static (AudioSource, AudioSource, AudioSource) Sources(Loop loop, PlayerControllerB player, bool local)
        {
            if (loop.Sources.TryGetValue(player.actualClientId, out var sources) && sources.Item2 != null
                && sources.Item1 != null && sources.Item3 != null)
            {
                Place(sources.Item1, local, player);
                Place(sources.Item2, local, player);
                Place(sources.Item3, local, player);
                return sources;
            }

            var holder = new GameObject("RE5 gun loop " + WeaponSpec.All[loop.Weapon].Name);
            holder.transform.SetParent(player.transform, false);
            // The sources sit 1.3 units above the player and follow them.
            holder.transform.localPosition = Vector3.up * 1.3f;
            sources = (holder.AddComponent<AudioSource>(), holder.AddComponent<AudioSource>(), holder.AddComponent<AudioSource>());
            sources.Item2.loop = true;
            if (loop.Weapon == gatling) holder.AddComponent<AudioLowPassFilter>().cutoffFrequency = LowPass;
            foreach (var source in new[] { sources.Item1, sources.Item2, sources.Item3 })
            {
                source.playOnAwake = false;
                source.volume = Level(loop);
                source.dopplerLevel = 0f;                    // a gun is heard, not travelled past
                source.spatialize = false;
                source.minDistance = 2f;
                source.maxDistance = 35f;
                source.rolloffMode = AudioRolloffMode.Linear;
                Place(source, local, player);
            }
            loop.Sources[player.actualClientId] = sources;
            return sources;
        }

        static void Place(AudioSource source, bool local, PlayerControllerB player)
        {
            // The local player's sounds are fully 2D and go through the same mixer group as their
            // item audio; other players' sounds are fully 3D.
            source.spatialBlend = local ? 0f : 1f;
            if (local && player.itemAudio != null) source.outputAudioMixerGroup = player.itemAudio.outputAudioMixerGroup;
        }

        static float Level(Loop loop) => loop.Weapon == gatling ? GatlingVolume : FlameVolume;

        /// <summary>
        /// The rate is set so the fade always lasts the given time: going from 0.8 to 0 over 0.4 s
        /// is 2 volume units per second. The Max keeps a zero duration from dividing by zero, and a
        /// new fade replaces any old one on the same source.
        /// </summary>
        static void Fade(AudioSource source, float to, float seconds)
        {
            fades.RemoveAll(f => f.Item1 == source);
            fades.Add((source, to, Mathf.Abs(to - source.volume) / Mathf.Max(0.01f, seconds)));
        }

        /// <summary>
        /// Steps each fade toward its target volume. It stops a source once it reaches zero and
        /// drops entries whose source has been destroyed; the list is walked backwards so entries
        /// can be removed.
        /// </summary>
        static void RunFades()
        {
            for (int i = fades.Count - 1; i >= 0; i--)
            {
                var fade = fades[i];
                if (fade.Item1 == null) { fades.RemoveAt(i); continue; }
                fade.Item1.volume = Mathf.MoveTowards(fade.Item1.volume, fade.Item2, fade.Item3 * Time.deltaTime);
                if (fade.Item1.volume != fade.Item2) continue;
                if (fade.Item2 <= 0f) fade.Item1.Stop();
                fades.RemoveAt(i);
            }
        }
    }
}
