/*
 * Adds a targeting weapon that calls a delayed area strike on the point it is aimed at, using
 * Harmony patches on combat, session, controller, HUD and shop code. While scoped, the shooter's
 * sight runs each tick through AimLtd: it raycasts the aimed point, builds lock-on progress on a
 * living enemy, and draws a laser, a red tint and a screen overlay. A fire request is refused
 * until LtdLocked holds. An accepted shot queues a strike and broadcasts it, so every client draws
 * a light column. Later the host lands the queued strikes as ring blasts and distance-scaled hits.
 * The static fields are shared by all of these; setting ltd to -1 turns the whole feature off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using RE4Company;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

namespace RE5Arsenal
{
    public sealed partial class Plugin : BaseUnityPlugin
    {
        void StrikePatches()
        {
            // ltd is the weapon's index in Guns.All, offset by baseCount; the patches below
            // compare the controller's current weapon and shop indexes against it.
            ltd = baseCount + Array.FindIndex(Guns.All, g => g.Name == Guns.Strike.Gun);
            // The scope patches must already have run, because AimLtd reads the scoped flag on
            // every tick and the sight depends on it.
            if (scoped == null) throw new InvalidOperationException("the scope patches did not load");
            scopeRootField = AccessTools.Field(Internal("ScopeView"), "root")
                ?? throw new MissingFieldException("ScopeView", "root");
            var p = Patcher;
            p.Patch(AccessTools.Method(typeof(ArsenalCombat), "Fire"),
                prefix: new HarmonyMethod(GetType(), "CallStrike"));
            p.Patch(AccessTools.Method(typeof(ArsenalCombat), "Tick"),
                postfix: new HarmonyMethod(GetType(), "StrikeTick"));
            p.Patch(AccessTools.Method(typeof(Session), "Apply"),
                postfix: new HarmonyMethod(GetType(), "SeeStrike"));
            nextShot = AccessTools.Field(typeof(Controller), "nextRequest")
                ?? throw new MissingFieldException("Controller", "nextRequest");
            hudArt = AccessTools.Field(typeof(StatusHud), "hud")
                ?? throw new MissingFieldException("StatusHud", "hud");
            // This field alone is looked up without a throw, so hudPicture may be null; HideAmmo
            // reads it with ?. for that reason.
            hudPicture = AccessTools.Field(typeof(StatusHud), "bullets");
            // Each name in Guns.Uncounted is turned into the same baseCount-offset index as ltd.
            foreach (string name in Guns.Uncounted)
                uncounted.Add(baseCount + Array.FindIndex(Guns.All, g => g.Name == name));
            p.Patch(AccessTools.Method(typeof(StatusHud), "TickCore"),
                postfix: new HarmonyMethod(GetType(), "RechargeBar"));
            p.Patch(AccessTools.Method(typeof(Controller), "SendCombat"),
                prefix: new HarmonyMethod(GetType(), "LockFirst"));
            p.Patch(AccessTools.Method(Internal("ShopDescriptions"), "Weapon"),
                postfix: new HarmonyMethod(GetType(), "StrikeText"));
        }

        /// Remembers who the grade sits on, for the lock box.
        static void Lock(EnemyAI enemy)
        {
            // lockHeld grows by scaled frame time only while the same enemy stays sighted; a
            // different enemy restarts it from zero.
            if (enemy != null && enemy == lockTarget) lockHeld += Time.deltaTime;
            else if (enemy != null) { lockTarget = enemy; lockHeld = 0f; }
            else if (lockTarget != null && Time.unscaledTime - lockSeenAt > LockGrace)
            { lockTarget = null; lockHeld = 0f; }
            // Only a sighting refreshes the grace clock.
            if (enemy != null) lockSeenAt = Time.unscaledTime;
        }

        /// The trigger only reports a shot once the lock has held.
        static bool LockFirst(string op)
        {
            // Prefix on Controller.SendCombat: it blocks only a "fire" request made with this
            // weapon before the lock holds, and every other request goes through unchanged.
            if (op == "fire" && ltd >= 0 && Controller.Instance != null &&
                Controller.Instance.State.Weapon == ltd && !LtdLocked)
            {
                // nextRequest on the controller is set to 0 before the send is skipped.
                nextShot.SetValue(Controller.Instance, 0f);
                // The hint repeats at most once per 1.5 seconds of unscaled time.
                if (Time.unscaledTime - lockToldAt > 1.5f)
                {
                    lockToldAt = Time.unscaledTime;
                    Controller.Instance.Toast($"Hold an enemy in the sight for {Guns.Strike.LockTime:0.#} s to lock on");
                }
                // Returning false skips the original SendCombat, so no shot reaches the combat
                // code.
                return false;
            }
            return true;
        }

        /// Shop text: the strike's blast radius, lock time and reach.
        static void StrikeText(int index, ref string __result)
        {
            // Only this weapon's entry is rewritten, and only when the base text is non-empty.
            if (index == ltd && ltd >= 0 && !string.IsNullOrEmpty(__result))
            {
                // Replaces the last " | " section of the base text with the strike's figures; with
                // no " | " they are simply appended. With Radius = 12 and LockTime = 1.5 this shows
                // "Blast radius: 12 m" and "Locks on in 1.5 s".
                var cut = __result.LastIndexOf(" | ", StringComparison.Ordinal);
                if (cut >= 0) __result = __result.Substring(0, cut);
                __result += $" | Blast radius: {Guns.Strike.Radius:0} m\n" +
                            $"Locks on in {Guns.Strike.LockTime:0.#} s | Reach: {Guns.Strike.Reach:0} m";
            }
        }

        /// Firing calls a delayed strike at the sighted point and tells every client.
        static bool CallStrike(ulong client, Vector3 origin, Vector3 direction,
            WeaponSpec weapon, int power, ref bool __result)
        {
            // Prefix on ArsenalCombat.Fire: any other weapon returns true and fires normally.
            if (ltd < 0 || weapon != WeaponSpec.All[ltd]) return true;
            try
            {
                // If nothing is hit within Reach, the strike falls at full reach along the sight
                // line, for example 60 m straight ahead when Reach is 60.
                var point = Aimed(origin, direction, out _) ?? (origin + direction * Guns.Strike.Reach);
                // The queued entry keeps the shooter, the power, the current WeaponShots value and
                // a due time in scaled game time, which LandStrikes checks against Time.time.
                strikes.Add((point, client, power, WeaponShots.Current, Time.time + Guns.Strike.Delay));
                // The delay goes out in whole milliseconds: a Delay of 2.5 s is sent as Amount
                // 2500, and SeeStrike turns it back into seconds.
                Session.Instance.Broadcast(new Packet
                {
                    Op = StrikeCall, Point = point, Amount = (int)(Guns.Strike.Delay * 1000f) });
                // Setting the result to true and returning false reports the shot as fired without
                // running the original Fire.
                __result = true;
                return false;
            }
            catch (Exception e)
            {
                // On any failure the weapon is switched off for the session, and the original Fire
                // runs instead.
                ltd = -1;
                log.LogWarning("L.T.D. strike not called: " + e.Message);
                return true;
            }
        }

        /// Where the site lies along the sight, for the beam that finds it.
        static Vector3? Aimed(Vector3 origin, Vector3 direction, out EnemyAI enemy)
        {
            enemy = null;
            // The hits include triggers and are sorted nearest first, so the first qualifying
            // collider along the ray wins.
            foreach (var h in Physics.RaycastAll(origin, direction, Guns.Strike.Reach, -1, QueryTriggerInteraction.Collide).OrderBy(h => h.distance))
            {
                // The shooter's own and other players' colliders never stop the ray.
                if (h.collider.GetComponentInParent<PlayerControllerB>() != null) continue;
                var body = h.collider.GetComponentInParent<EnemyAI>();
                // A living enemy stops the ray and becomes the sighted enemy; a dead enemy's
                // collider only stops it as world geometry.
                if (body != null && !body.isEnemyDead) { enemy = body; return h.point; }
                // Other triggers are passed through; a solid collider stops the ray only if its
                // layer bit is set in Controller.WorldMask.
                if (!h.collider.isTrigger && ((1 << h.collider.gameObject.layer) & Controller.WorldMask) != 0)
                    return h.point;
            }
            // Null means the ray reached Reach without stopping, so the callers fall back or hide
            // the laser.
            return null;
        }

        /// <summary>
        /// Postfix on ArsenalCombat.Tick: due strikes land first, then the shooter's sight is
        /// updated.
        /// </summary>
        static void StrikeTick()
        {
            LandStrikes();
            AimLtd();
        }

        static void LandStrikes()
        {
            if (strikes.Count == 0) return;
            // Strikes land only on a connected host; anywhere else the queue is emptied, so stale
            // calls cannot land after a reconnect.
            if (!Session.Connected || !Session.Host) { strikes.Clear(); return; }
            // The due entries are copied to a list first, so Remove can run on the queue during
            // the loop.
            foreach (var call in strikes.Where(s => Time.time >= s.When).ToList())
            {
                strikes.Remove(call);
                var radius = Guns.Strike.Radius;
                try
                {
                    // A blast at the point and two rings of blasts around it.
                    Session.Instance.Broadcast(new Packet { Op = "blastfx", Point = call.Point });
                    // Two rings: 6 blasts at 0.3 × radius, then 10 at 0.65 × radius. The
                    // angle offset (i + fraction) staggers them, so the first ring starts at 0.3 × 60°
                    // = 18°.
                    foreach (var (fraction, count) in new[] { (0.3f, 6), (0.65f, 10) })
                        for (int i = 0; i < count; i++)
                        {
                            // The second ring's 10 blasts are 36° apart, starting at 0.65 × 36° =
                            // 23.4°. With a radius of 12 the rings sit 3.6 m and 7.8 m from the
                            // point.
                            var at = call.Point + Quaternion.Euler(0f, (i + fraction) * 360f / count, 0f)
                                * Vector3.forward * radius * fraction;
                            Session.Instance.Broadcast(new Packet { Op = "blastfx", Point = at });
                        }
                }
                catch (Exception e)
                {
                    log.LogWarning("L.T.D. strike: explosion not shown: " + e.Message);
                }
                // The crate blast and the enemy hits run inside the WeaponShots scope built from
                // the shot stored at call time, placed at the strike point.
                using (WeaponShots.Use(call.Shot?.At(call.Point)))
                {
                    try
                    {
                        // The crate blast sits 0.05 m above the strike point.
                        Director.Instance?.BlastCrates(call.Point + Vector3.up * 0.05f, radius);
                    }
                    catch (Exception e)
                    {
                        log.LogWarning("L.T.D. strike: crates not broken: " + e.Message);
                    }
                    List<EnemyAI> caught;
                    try
                    {
                        // Colliders, triggers included, are mapped to their enemy; Distinct keeps
                        // an enemy with several colliders from being hit more than once.
                        caught = Physics.OverlapSphere(call.Point, radius, -1, QueryTriggerInteraction.Collide)
                            .Select(c => c.GetComponentInParent<EnemyAI>())
                            .Where(e => e != null && !e.isEnemyDead)
                            .Distinct().ToList();
                    }
                    catch (Exception e)
                    {
                        log.LogWarning("L.T.D. strike failed: " + e.Message);
                        // A failed overlap skips the damage for this strike only; the other due
                        // strikes still land.
                        continue;
                    }
                    foreach (var body in caught)
                    {
                        try
                        {
                            // Distance and the wall test use a point 1 m above the enemy's origin.
                            var chest = body.transform.position + Vector3.up;
                            var distance = Vector3.Distance(chest, call.Point);
                            // A wall between the beam and the enemy.
                            if (Physics.Linecast(call.Point + Vector3.up * 0.5f, chest,
                                Controller.WorldMask, QueryTriggerInteraction.Ignore)) continue;
                            // Damage falls linearly from full power at the centre to 20% at the
                            // edge. With power 100, radius 12 and distance 6 the factor is 0.6,
                            // giving 60; beyond the radius it stays at 20.
                            CombatImpact.Hit(call.Client, body,
                                (int)(call.Power * Mathf.Lerp(1f, 0.2f, Mathf.Clamp01(distance / radius))),
                                (chest - call.Point).normalized, chest, "blast");
                        }
                        catch (Exception e)
                        {
                            log.LogWarning("L.T.D. strike: " + body?.enemyType?.enemyName + " not hit: " + e.Message);
                        }
                    }
                }
            }
        }

        /// A red copy of the weapon effects' material, for the beams.
        static Material BeamMaterial()
        {
            // The material is made once and then shared by every beam and the aiming laser.
            if (beamRed != null) return beamRed;
            beamRed = new Material(WeaponEffects.Material());
            // Each colour is set only if the copied shader has that property.
            if (beamRed.HasProperty("_UnlitColor")) beamRed.SetColor("_UnlitColor", new Color(1f, 0.1f, 0.1f, 1f));
            if (beamRed.HasProperty("_EmissiveColor")) beamRed.SetColor("_EmissiveColor", new Color(4f, 0.3f, 0.3f));
            return beamRed;
        }

        static LineRenderer SkyLine(string name, float width)
        {
            // Each line has two points, and callers set both: the sky end and the ground point.
            var line = new GameObject(name).AddComponent<LineRenderer>();
            line.sharedMaterial = BeamMaterial();
            line.positionCount = 2;
            line.startWidth = line.endWidth = width;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            return line;
        }

        /// Every client draws the strike's column of light.
        static void SeeStrike(Packet p)
        {
            // Postfix on Session.Apply: it sees every applied packet and acts only on strike
            // calls, so every client draws the column.
            if (p.Op != StrikeCall) return;
            try
            {
                var beam = SkyLine("RE5 L.T.D. strike", 0.6f);
                // The column drops from 120 m above the point to the point itself.
                beam.SetPosition(0, p.Point + Vector3.up * 120f);
                beam.SetPosition(1, p.Point);
                // The beam lasts the broadcast delay plus 0.2 s; for 2500 ms that is 2.7 s, just
                // past the landing.
                UnityEngine.Object.Destroy(beam.gameObject, p.Amount / 1000f + 0.2f);
            }
            catch (Exception e)
            {
                log.LogWarning("L.T.D. beam not shown: " + e.Message);
            }
        }

        /// Shooter's sight: the laser to the sighted site, and the red grade.
        static void AimLtd()
        {
            if (ltd < 0) return;
            try
            {
                var c = Controller.Instance;
                var player = Controller.Player;
                // The sight and grade show only down the scope, not from the hip.
                bool active = c != null && player != null && !player.isPlayerDead &&
                    c.State.Weapon == ltd && (bool)scoped.GetValue(null);
                Vector3? point = null;
                EnemyAI seen = null;
                Transform cam = active ? player.gameplayCamera.transform : null;
                if (active) point = Aimed(cam.position, cam.forward, out seen);
                if (active) Lock(seen); else { lockTarget = null; lockHeld = 0f; }

                // The laser, tint and viewfinder are made lazily on first use and kept across
                // scene loads, then only toggled.
                if (aimLaser == null && active)
                {
                    aimLaser = SkyLine("RE5 L.T.D. aiming laser", RingWidth);
                    UnityEngine.Object.DontDestroyOnLoad(aimLaser.gameObject);
                }
                if (aimLaser != null)
                {
                    // The laser is hidden whenever the aim ray stops on nothing, even while
                    // scoped.
                    aimLaser.gameObject.SetActive(point.HasValue);
                    if (point.HasValue)
                    {
                        aimLaser.SetPosition(0, point.Value + Vector3.up * 120f);
                        aimLaser.SetPosition(1, point.Value);
                    }
                }

                if (redSight == null && active)
                {
                    redSight = new GameObject("RE5 L.T.D. tint");
                    UnityEngine.Object.DontDestroyOnLoad(redSight);
                    var volume = redSight.AddComponent<Volume>();
                    volume.isGlobal = true;
                    // A global volume at priority 999 sits above any other volume, so the pink
                    // colour filter covers the whole view while scoped.
                    volume.priority = 999f;
                    var profile = ScriptableObject.CreateInstance<VolumeProfile>();
                    profile.Add<ColorAdjustments>(true).colorFilter.Override(new Color(1f, 0.72f, 0.72f));
                    volume.sharedProfile = profile;
                }
                if (redSight != null && redSight.activeSelf != active) redSight.SetActive(active);

                // scopeHidden records the last state applied, so the scope's children are toggled
                // only when active changes.
                if (scopeRootField.GetValue(null) is GameObject scopeRoot && scopeRoot != null && scopeHidden != active)
                {
                    foreach (Transform part in scopeRoot.transform)
                        part.gameObject.SetActive(!active);
                    scopeHidden = active;
                }

                if (viewfinder == null && active) Viewfinder();
                if (viewfinder == null) return;
                viewfinder.SetActive(active);
                if (active)
                {
                    var camera = player.gameplayCamera;
                    var lockWorld = Vector3.zero;
                    var locked = lockTarget != null;
                    if (locked)
                    {
                        var head = lockTarget.transform.position + Vector3.up * 0.6f;
                        // Viewport coordinates run from 0 to 1 across the screen, and a positive z
                        // means the point is in front of the camera, so a target behind the player
                        // hides the box.
                        lockWorld = camera.WorldToViewportPoint(head);
                        locked = lockWorld.z > 0f;
                    }
                    lockBox.gameObject.SetActive(locked);
                    if (locked)
                    {
                        var canvasSize = ((RectTransform)viewfinder.transform).rect.size;
                        // The box is anchored at the canvas's lower-left corner, so viewport (0.5,
                        // 0.5) maps to the canvas centre.
                        lockBox.anchoredPosition = new Vector2(lockWorld.x * canvasSize.x, lockWorld.y * canvasSize.y);
                        var fill = Mathf.Clamp01(lockHeld / Guns.Strike.LockTime);
                        // The box shrinks from 1.8 at no progress to 1.4 at half and 1.0 at full.
                        // Once locked it pulses 8% either way at 12 radians per second.
                        var scale = LtdLocked ? 1f + 0.08f * Mathf.Sin(Time.unscaledTime * 12f)
                            : Mathf.Lerp(1.8f, 1f, fill); // shrinks toward the sight
                        lockBox.localScale = new Vector3(scale, scale, 1f);
                    }
                    enemyName.text = locked ? (lockTarget.enemyType?.enemyName ?? "TARGET").ToUpperInvariant() : "";
                    // "LOCKED" blinks, shown for 0.3 s of every 0.5 s. Before that the percentage
                    // is floored: 0.75 s held of a 1.5 s lock shows 50%.
                    lockText.text = locked ? LtdLocked ? (Mathf.Repeat(Time.unscaledTime, 0.5f) < 0.3f ? "LOCKED" : "")
                        : $"LOCKING {Mathf.FloorToInt(Mathf.Clamp01(lockHeld / Guns.Strike.LockTime) * 100f)}%"
                        : "";
                    // Range is padded to five characters. Zoom compares the field of view against
                    // 50°: a field of view of 50° reads 1.0x, and 25° reads about 2.1x.
                    readout.text =
                        (point.HasValue ? $"RANGE {Vector3.Distance(cam.position, point.Value),5:0} m" : "RANGE  ---") +
                        "\n" + $"ZOOM {Mathf.Tan(25f * Mathf.Deg2Rad) / Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad):0.0}x";
                }
            }
            catch (Exception e)
            {
                // On any failure the weapon is switched off, every overlay is hidden and the
                // hidden scope parts are shown again.
                ltd = -1;
                if (aimLaser != null) aimLaser.gameObject.SetActive(false);
                if (redSight != null) redSight.SetActive(false);
                if (viewfinder != null) viewfinder.SetActive(false);
                if (scopeHidden && scopeRootField.GetValue(null) is GameObject r)
                    foreach (Transform part in r.transform) part.gameObject.SetActive(true);
                log.LogWarning("L.T.D. sight stopped: " + e.Message);
            }
        }

        /// Sight overlay: blackout, corners, reticle, scale marks, lock
        /// brackets and labels.
        static void Viewfinder()
        {
            viewfinder = new GameObject("RE5 L.T.D. viewfinder");
            UnityEngine.Object.DontDestroyOnLoad(viewfinder);
            var canvas = viewfinder.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 500;
            var scaler = viewfinder.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // The reference resolution is 1920×1080, scaled by height, so the overlay keeps 1080
            // units of height at any aspect.
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 1f;
            var root = viewfinder.transform;
            var black = new Color(0f, 0f, 0f, 0.55f);
            // The four blackout bars leave a clear window 1300 wide and 760 tall around the
            // centre; for example, the top bar spans y from 380 to 1000.
            Bar(root, 0f, 690f, 6000f, 620f, black);        // top blackout
            Bar(root, 0f, -690f, 6000f, 620f, black);       // bottom blackout
            Bar(root, -3650f, 0f, 6000f, 760f, black);      // left blackout
            Bar(root, 3650f, 0f, 6000f, 760f, black);       // right blackout
            foreach (var (x, y) in new[] { (-1f, 1f), (1f, 1f), (-1f, -1f), (1f, -1f) })
            {
                // The corner marks sit just inside the window's edges at ±650 and ±380.
                Bar(root, x * 610f, y * 378f, 80f, 4f, sightRed);   // viewfinder corners
                Bar(root, x * 648f, y * 340f, 4f, 80f, sightRed);
            }
            // Reticle: four brackets around the centre.
            foreach (var (x, y) in new[] { (-1f, 1f), (1f, 1f), (-1f, -1f), (1f, -1f) })
            {
                Bar(root, x * 28f, y * 40f, 24f, 3f, sightRed);
                Bar(root, x * 40f, y * 28f, 3f, 24f, sightRed);
            }
            Bar(root, 0f, 0f, 5f, 5f, sightRed);                   // centre dot
            // Scale marks below and above the centre.
            for (int t = 1; t <= 4; t++)
            {
                // The ticks below alternate short and long at 40-unit steps from y = -80 to -200;
                // the ones above are short vertical marks.
                Bar(root, 0f, -40f - t * 40f, t % 2 == 0 ? 30f : 16f, 2f, sightRed);
                Bar(root, 0f, 40f + t * 40f, 2f, 12f, sightRed);
            }
            // lockBox has zero size, and AimLtd moves it; its brackets and labels sit around its
            // own origin.
            lockBox = new GameObject("lock", typeof(RectTransform)).GetComponent<RectTransform>();
            lockBox.SetParent(root, false);
            lockBox.anchorMin = lockBox.anchorMax = Vector2.zero;
            foreach (var (x, y) in new[] { (-1f, 1f), (1f, 1f), (-1f, -1f), (1f, -1f) })
            {
                Bar(lockBox, x * 52f, y * 70f, 36f, 4f, sightRed);
                Bar(lockBox, x * 70f, y * 52f, 4f, 36f, sightRed);
            }
            enemyName = Label(lockBox, 0f, -100f, 30, TextAnchor.MiddleCenter);
            lockText = Label(lockBox, 0f, 100f, 26, TextAnchor.MiddleCenter);
            readout = Label(root, -340f, -320f, 26, TextAnchor.UpperLeft);
            Label(root, -340f, 330f, 26, TextAnchor.UpperLeft).text = "L.T.D.  SATELLITE TARGETING";
        }

        static void Bar(Transform parent, float x, float y, float w, float h, Color color)
        {
            // A new RectTransform is anchored at the parent's centre, so x and y are offsets from
            // that centre.
            var image = new GameObject("bar", typeof(RectTransform)).AddComponent<Image>();
            image.transform.SetParent(parent, false);
            image.color = color;
            // None of the overlay's images or labels take raycasts, so the overlay never blocks
            // pointer input.
            image.raycastTarget = false;
            image.rectTransform.anchoredPosition = new Vector2(x, y);
            image.rectTransform.sizeDelta = new Vector2(w, h);
        }

        static Text Label(Transform parent, float x, float y, int size, TextAnchor alignment)
        {
            var text = new GameObject("text", typeof(RectTransform)).AddComponent<Text>();
            text.transform.SetParent(parent, false);
            // Labels use the engine's built-in font, so no font asset has to be loaded from a
            // bundle.
            text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            text.fontSize = size;
            text.alignment = alignment;
            text.color = sightRed;
            text.raycastTarget = false;
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.gameObject.AddComponent<Outline>().effectColor = Color.black;
            var rect = text.rectTransform;
            rect.anchoredPosition = new Vector2(x, y);
            // Each label gets a 600×80 box, and horizontal overflow keeps long names on one line.
            rect.sizeDelta = new Vector2(600f, 80f);
            return text;
        }

        static void HideAmmo(StatusHud hudOwner, OriginalUi hud)
        {
            // Every ammo digit and the empty mark are hidden on the given HUD.
            foreach (var digit in AmmoDigits.Append(EmptyMark))
                hud.Mark(digit).Rect.gameObject.SetActive(false);
            // The bullets picture is hidden only when its field was found and holds an OriginalUi.
            if (hudPicture?.GetValue(hudOwner) is OriginalUi picture)
                picture.Root.gameObject.SetActive(false);
        }
    }
}
