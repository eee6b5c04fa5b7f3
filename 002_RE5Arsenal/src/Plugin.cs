/*
 * Registers RE5 guns and characters with RE4Company's GameApi, keeps them in RE4Company's lists
 * each time those lists are rebuilt, and adjusts how several of those guns are held and aimed.
 * Register installs the rebuild and shot patches, registers the module, weapons and characters,
 * and then sets registered. Rebuilt writes the saved WeaponSpec rows and cached PlayableCharacter
 * objects back into the rebuilt arrays. BatPatches fills lookup tables keyed by absolute weapon
 * index (baseCount plus the gun's position in Guns.All) and installs the rig, aim, laser and asset
 * patches that read them.
 */
using BepInEx;
using BepInEx.Logging;
using ResidentEvil.API;
using RE4Company;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.UI;

namespace RE5Arsenal;

// RE5 weapons and characters for RE4Gameplay.
//
// RE4Company rebuilds its registries from scratch every time it scans; the
// rebuild hook puts this add-on's rows back each time, and says so in the
// log when another add-on has pushed our guns' numbers somewhere else.
[BepInPlugin("evnonor.re5gameplay", "RE5Gameplay", "0.5.0")]
[BepInDependency("re4company.overhaul", "0.35.0")]
public sealed partial class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Handle returned by GameApi.RegisterModule; every RegisterWeapon and RegisterCharacter call
    /// in Register passes it.
    /// </summary>
    static ModuleInfo module;
    /// <summary>
    /// Set only at the end of Register; until then Rebuilt skips its check for moved gun indexes.
    /// </summary>
    static bool registered;
    /// <summary>
    /// True when the short manifest equals the full one; it stays false if that comparison throws.
    /// HelloText and ReadHello use it to swap between the short and full manifest.
    /// </summary>
    static bool othersManifest;
    static bool batBroken;

    // Bats and sword swing less sideways, so the same range reads as a
    // downswing rather than a horizontal swipe.
    const float GuardTurn = 14f, SwingTurn = 0.3f, TurnMost = 22f,
                GuardSway = 1f;

    // The guard window closes a fixed way into the swing but holds that
    // much of the charge back, so the pose reaches its peak without
    // waiting for the recovery.
    const float RecoverAt = 0.84f, RecoverWay = 0.65f,
                RecoverRise = 22f, RecoverAhead = 0.08f;

    const float BodyFade = 0.15f, RodGuardTime = 0.18f, RodEyeDrop = 0.19f;

    // RE4Company's view model is internal, so the field is fetched once
    // and tolerated missing.
    static System.Reflection.FieldInfo fpAnchor;

    static bool arcSwing;

    static bool hipBroken;

    // RE4 aims a pistol-height weapon by turning the whole body to face the
    // camera, waist and chest included; a thing held at the waist has to be
    // aimed with the torso still facing the way it walked.
    const float AimTurn = 40f, AimEase = 0.15f;
    /// <summary>
    /// Whether HipBefore hid the aiming flag for the current Re4Rig.Player call, so other patches
    /// can still see that the player is really aiming.
    /// </summary>
    static bool hipAimed;

    const float CarryReach = 0.97f, CarryPullMost = 0.25f;

    // Inside the bone's own far end: pivoting on it parks the fist off
    // the haft's end like a real waist-held anchor point.
    const float HollowAlong = 0.085f, HollowPalm = 0.025f;

    static bool discBroken;

    // Crouched instead of standing: the whole body drops and leans over
    // the knees.
    const float CrouchDown = 0.36f, CrouchBack = 0.1f, CrouchLean = 26f,
                CrouchTime = 0.3f;

    // A ring on the fuse's game: the throw is ballistic, so anywhere but the
    // knob is wasted.
    static LineRenderer blastRing;

    static LineRenderer bombMark;
    static Material ringColour;
    const int RingPoints = 64;
    const float RingWidth = 0.05f;

    const float RingLift = 0.04f;
    static bool ringBroken;
    static MethodInfo exploreAim;

    static bool bowBroken;
    static Material stringColour;

    const float HandHold = 0.07f, BowDrawMax = 0.75f;

    const float BowReach = 0.25f;

    static FieldInfo laserBeam;
    const float ShotStamp = -1000f;
    static bool kickBroken;

    // Set in the kick's Prefix and read in its Postfix.
    internal static (GameObject Object, Vector3 Local, Quaternion Rotation, int Layer) lastKick;

    // These only exist to talk to other players.
    const string Call = "re5gameplay.call";

    // Several spawns can go off in the same instant; a burst of identical
    // calls shows up as one message no matter how often it is sent. A second
    // apart is out of that.
    const float CallPause = 1f;
    static float nextLocalCall;
    const string BurnCall = "re5gameplay.burn";
    const string ChargeCall = "re5gameplay.charge";
    static bool burnBroken;
    static bool chargeBroken;

    // Held briefly so RE4Gameplay's own "weapon up" beat has played out first.
    const float LetGoTime = 0.15f;
    static bool letGoBroken;

    // Well under the RE4 fire sound: this plays every 50 ms while the trigger
    // is held, and 800 times a minute at full volume deafens everyone around.
    const float GatlingVolume = 0.3f;

    // The flamethrower's stream.
    const float FlameVolume = 0.5f;
    const float FadeIn = 0.3f, FadeOut = 0.12f;

    const float LowPass = 3500f;

    const float BarrelTurns = 1800f;

    static bool barrelsBroken;

    const string Re4Id = "re4company.overhaul", BuiltFor = "0.35.1";

    /// <summary>
    /// WeaponSpec.All index of the first RE5 gun. Template, HitsLikeCopied and BatPatches all
    /// offset from it, and Rebuilt treats zero as not known yet.
    /// </summary>
    static int baseCount;

    static string archives, cache;

    static int firstPersonGrip;

    static Type handSwap;
    static FieldInfo swapLeft, swapOriginals, swapWeapon;
    static MethodInfo attachHand;

    static FieldInfo firstPersonCharacter;

    static string[] everydayParts;

    static bool reloading;
    static FieldInfo firstPersonRoot, firstPersonWeapon, firstPersonIndex;

    static ManualLogSource log;
    static MethodInfo findPlayer;
    static Type projectile, enemy;
    static FieldInfo shots;

    static FieldInfo enemyDead, inOrbit;

    static PropertyInfo round;

    static MethodInfo model;

    static float bombsChecked;

    const string BombLaid = "re5gameplay.bomb";

    static AudioClip thud;
    static Material spark;

    static MethodInfo combatOrigin;

    static MethodInfo stagger;

    static MethodInfo clone;

    static PropertyInfo networkId;

    const string Shock = "re5gameplay.shock";

    const string LobbyHello = "re5gameplay.hello", LobbyNote = "re5gameplay.note";

    static int hostKnows;
    static bool hostWarned;

    const string DotName = "RE5 red dot";
    static Material dotRed;

    static GameObject night;
    static PropertyInfo scoped;

    static int shotRounds;
    const float NightGain = 1.5f, NightLift = 0.8f;

    static Material flameLook;

    static int reloadsLogged;

    const float SightClearance = 0.015f;

    static WeaponSpec launcher;
    static int launcherIndex;

    static WeaponSpec rpg;

    static Mesh emptyRpg;
    static bool rpgBroken;
    static IList flying;
    static FieldInfo shotClient, shotMode, shotPower, shotPosition, shotVelocity,
                     shotExpires, shotFuse;
    static MethodInfo burst;

    static FieldInfo hudBullets;
    static Image grenadeIcon;
    static bool grenadeHudBroken;

    static (ulong client, string message)? roundNote;
    static int roundsLogged;
    static bool roundsBroken;

    static bool localSlots;

    static MethodInfo characterFor;

    static FieldInfo menuGrid, menuPieces, menuRoot;

    static float charactersChecked;

    static FieldInfo menuMeshes, menuSelected, menuCaption, meshRoot;
    static bool slotArtBroken;

    const string StrikeCall = "re5gameplay.strike";

    static Material beamRed;

    static LineRenderer aimLaser;

    static GameObject redSight;

    static Text enemyName;

    const float LockGrace = 0.15f;
    static EnemyAI lockTarget;
    static float lockHeld;

    static float lockSeenAt;

    static GameObject viewfinder;
    static RectTransform lockBox;
    static Text lockText, readout;
    static bool scopeHidden;
    static FieldInfo scopeRootField;

    static FieldInfo nextShot, hudArt;
    static RectTransform charge;
    static Image chargeFill;
    const int EmptyMark = 63;
    const int CircleUnit = 2;

    static FieldInfo hudPicture;
    static bool tanksBroken;
    static Material hoseColour;

    const string PeekCall = "re5gameplay.peek", PartnerCall = "re5gameplay.partner",
                 GiveCall = "re5gameplay.give";

    const float Reach = 5f, Tile = 34f;
    static float nextPeek;

    static (ulong Client, string Name, List<(string Kind, int Count, int X, int Y,
                              bool Rotated, bool Locked, bool ThermalScope)> Items)? partner;
    static string partnerShown;

    static RectTransform partnerRoot, partnerLabel;

    static (ulong Asker, int Index, string Kind, float Lapses)? asked;

    static NativeMenus partnerMenu;
    static MethodInfo menuButton;
    static FieldInfo storageOpen;
    static bool tradeBroken;

    /// <summary>
    /// True only once the same target has been held for at least Guns.Strike.LockTime.
    /// </summary>
    static bool LtdLocked =>
        lockTarget != null && lockHeld >= Guns.Strike.LockTime;

    /// <summary>
    /// The Rebuild postfix goes in before any weapon or character is registered, so every rebuild
    /// from this point on runs Rebuilt.
    /// </summary>
    static void Register(string version, IReadOnlyList<int> members)
    {
        Patcher.Patch(AccessTools.Method(Internal("AddonCatalogs"), "Rebuild"),
                      postfix: new HarmonyMethod(typeof(Plugin), "Rebuilt"));
        Patcher.Patch(AccessTools.Method(typeof(WeaponShots), "Use"),
                      prefix: new HarmonyMethod(typeof(Plugin), "HitsLikeCopied"));
        module = GameApi.RegisterModule("re5gameplay", "RE5 Gameplay", version);

        // All definitions are built first and registered afterwards; rows is keyed by definition
        // id so Rebuilt can find each spec again.
        var definitions = new List<WeaponDefinition>();
        for (int i = 0; i < Guns.All.Length; i++)
        {
            WeaponSpec row = Tables.Row(i);
            WeaponDefinition definition = Tables.Definition(i, row);
            rows[definition.Id] = row;
            definitions.Add(definition);
        }
        foreach (WeaponDefinition definition in definitions)
            GameApi.RegisterWeapon(module, definition);

        // Each member is an index into Cast.All.
        foreach (int member in members)
        {
            string id = Tables.CharacterId(member);
            // The template is the PlayableCharacters.All position of the stock character named by
            // the cast entry's Like; with no match FindIndex gives -1, which is cast unchanged.
            var template = (CharacterTemplate)Array.FindIndex(PlayableCharacters.All,
                c => c.Name == Cast.All[member].Like);
            // The body is a lambda, so Body(id) runs each time a body is needed rather than once
            // here.
            GameApi.RegisterCharacter(module, new CharacterDefinition(
                id, Cast.All[member].Name, template, () => Body(id), null, null, "", "", ""));
        }
        registered = true;

        try
        {
            // If the comparison throws, othersManifest stays false and the warning below is logged
            // as well.
            othersManifest = Tables.Manifest(true) == Tables.FullManifest();
        }
        catch (Exception e)
        {
            log.LogWarning("Add-on hash not checked: " + e.Message);
        }
        if (!othersManifest)
            log.LogWarning("RE4Gameplay's add-on hash is not the one this add-on knows: players without RE5Gameplay may not be able to share a lobby that uses RE5 guns.");
    }

    /// <summary>
    /// Everything is inside one catch, so a failure is logged and the lists stay as RE4Company
    /// built them from that point on.
    /// </summary>
    static void Rebuilt()
    {
        try
        {
            WeaponSpec[] weapons = WeaponSpec.All;
            for (int i = 0; i < weapons.Length; i++)
            {
                // For each slot whose add-on id is one of ours, the stored row replaces
                // RE4Company's fresh spec. It first takes the fresh Addon reference, so the row
                // carries the current registration.
                if (weapons[i].Addon is not null && rows.TryGetValue(weapons[i].Addon.Id, out WeaponSpec row))
                {
                    row.Addon = weapons[i].Addon;
                    weapons[i] = row;
                }
            }
            if (rpg is not null)
                Re4Launchers();
            if (registered)
            {
                // First slot holding any of our guns, or -1 if none. Example: with baseCount 40
                // and three guns added ahead of ours, first is 43 and the error is logged.
                int first = Array.FindIndex(weapons, w => w.Addon is not null && Tables.Ours(w.Addon.Id));
                if (baseCount > 0 && first != baseCount)
                    log.LogError($"Another add-on registered guns after RE5Gameplay started; RE5 guns moved from {baseCount} to {first} and will misbehave until the game is restarted.");
            }

            PlayableCharacter[] characters = PlayableCharacters.All;
            for (int kind = 0; kind < characters.Length; kind++)
            {
                CharacterDefinition addon = characters[kind].Addon;
                if (addon is null || !Tables.Ours(addon.Id))
                    continue;
                // A new object is made when the id is not cached or its Kind no longer matches the
                // slot. It keeps Key, Bank, Parts and SuitId from the cached object, or else takes
                // them from the slot's reference character with SuitId -1. Parts is cloned so the
                // reference's array is never shared.
                if (!people.TryGetValue(addon.Id, out PlayableCharacter person) || person.Kind != kind)
                {
                    if (person is not null)
                        log.LogError($"Another add-on registered characters after RE5Gameplay started; {person.Name} moved from {person.Kind} to {kind}.");
                    PlayableCharacter reference = characters[characters[kind].ReferenceKind];
                    person = new PlayableCharacter(kind,
                                                   person?.Key ?? reference.Key,
                                                   characters[kind].Name,
                                                   person?.Bank ?? reference.Bank,
                                                   (string[])(person?.Parts ?? reference.Parts).Clone())
                    {
                        SuitId = person is not null ? person.SuitId : -1
                    };
                    people[addon.Id] = person;
                    // The reference's Persona is the index into the grunt waves that this kind
                    // copies.
                    GrowGrunts(kind, reference.Persona);
                    // Remembered so Body can fall back to this character.
                    standIns[addon.Id] = characters[kind].ReferenceKind;
                }
                person.Addon = addon;
                // Our object goes into the slot with no reference kind. A later rebuild reads
                // ReferenceKind from RE4Company's fresh entry, not from this one.
                person.ReferenceKind = -1;
                characters[kind] = person;
            }
        }
        catch (Exception e)
        {
            log.LogError("RE5 guns and characters not put back into RE4Gameplay's lists: " + e);
        }
    }

    /// <summary>
    /// Acts only on shots from RE5 guns that carry a reference weapon. The damage scale is
    /// multiplied by the old reference's Power over the template's Power, and the shot is pointed
    /// at the template. Example: reference Power 30 and template Power 60 give a scale times 0.5.
    /// Math.Max keeps the divisor at 1 or more.
    /// </summary>
    static void HitsLikeCopied(WeaponShot shot)
    {
        if (shot is null || shot.ReferenceWeapon < 0
            || shot.Weapon < baseCount || shot.Weapon >= baseCount + templates.Length)
            return;
        int template = Template(shot.Weapon);
        if (template == shot.ReferenceWeapon)
            return;
        shot.ReferenceDamageScale *= (float)WeaponSpec.All[shot.ReferenceWeapon].Power
                                   / Math.Max(1, WeaponSpec.All[template].Power);
        shot.ReferenceWeapon = template;
    }

    // The stock weapon an RE5 gun copies; any other weapon is its own template.
    static int Template(int weapon) =>
        weapon >= baseCount && weapon < baseCount + templates.Length ? templates[weapon - baseCount] : weapon;

    /// <summary>
    /// The static waves array is read by reflection. A kind already inside it is overwritten in
    /// place. Otherwise the array grows to kind + 1, and every new slot, gaps included, shares the
    /// template's inner array. Example: length 10 and kind 12 fill slots 10, 11 and 12. A template
    /// index past the array throws, and Rebuilt catches that.
    /// </summary>
    static void GrowGrunts(int kind, int template)
    {
        FieldInfo field = AccessTools.Field(typeof(CharacterGrunts), "waves");
        var waves = (int[][])field.GetValue(null);
        if (kind < waves.Length)
        {
            waves[kind] = waves[template];
            return;
        }
        var grown = new int[kind + 1][];
        Array.Copy(waves, grown, waves.Length);
        for (int i = waves.Length; i <= kind; i++)
            grown[i] = waves[template];
        field.SetValue(null, grown);
    }

    static object Body(string id)
    {
        PlayableCharacter person = people[id];
        if (!brokenBodies.Contains(id))
        {
            try
            {
                return Assets.Character(new PlayableCharacter(person.Kind, person.Key, person.Name,
                                                              person.Bank, person.Parts));
            }
            catch (Exception e)
            {
                brokenBodies.Add(id);
                log.LogError(person.Name + "'s RE5 body could not be built, so "
                             + PlayableCharacters.All[standIns[id]].Name
                             + " stands in until the game is restarted: " + e.Message);
            }
        }
        return Assets.Character(PlayableCharacters.All[standIns[id]]);
    }

    /// <summary>
    /// When othersManifest is true, the short manifest is sent instead; the marker always follows
    /// the last newline.
    /// </summary>
    static string HelloText(string manifest) =>
        (othersManifest ? Tables.Manifest(false) : manifest) + "\n" + Guns.Marker;

    /// <summary>
    /// Null is read as empty. The text after the last newline goes to Guns.Known. When the marker
    /// is 0 or less, the whole text is the manifest. A positive marker with no newline leaves the
    /// manifest empty. A short manifest is expanded back to the full one.
    /// </summary>
    static (string Manifest, int Marker) ReadHello(string text)
    {
        text ??= "";
        int cut = text.LastIndexOf('\n');
        int marker = Guns.Known(cut >= 0 ? text.Substring(cut + 1) : text);
        string manifest = marker <= 0 ? text
                        : cut >= 0 ? text.Substring(0, cut)
                        : "";
        if (othersManifest && manifest == Tables.Manifest(false))
            manifest = Tables.FullManifest();
        return (manifest, marker);
    }

    // A Hermite curve through the still pose, the swing's keys, the
    // recovery and the still pose again.
    static RodPose SwingAt(float t, RodPose still)
    {
        // The keys are the still pose, each swing key, a recovery key and the still pose again.
        // Example: four swing keys give n 7 and times 0, t1..t4, 0.84, 1.
        int n = RodSwing.Length + 3;
        var at = new float[n];
        var keys = new RodPose[n];

        at[0] = 0f;
        keys[0] = still;
        for (int i = 0; i < RodSwing.Length; i++)
        {
            at[i + 1] = RodSwing[i].T;
            keys[i + 1] = RodSwing[i].P;
        }
        RodPose last = RodSwing[RodSwing.Length - 1].P;
        at[n - 2] = RecoverAt;
        // The recovery key sits 65% of the way from the last swing key back to still. RecoverAhead
        // and RecoverRise are added to its third and fifth components.
        keys[n - 2] = RodPose.Lerp(last, still, RecoverWay)
                    + new RodPose(0f, 0f, RecoverAhead, 0f, RecoverRise);
        at[n - 1] = 1f;
        keys[n - 1] = still;

        // Finds the segment holding t, on the assumption that the key times rise. k never passes n
        // - 2, so k + 1 is always a valid key.
        int k = 0;
        while (k < n - 2 && t > at[k + 1])
            k++;
        float span = at[k + 1] - at[k];
        // Max guards against a zero-length span. Clamping holds the pose at the segment's ends
        // when t lies outside it.
        float u = Mathf.Clamp01((t - at[k]) / Mathf.Max(0.0001f, span));
        float u2 = u * u, u3 = u2 * u;
        // Cubic Hermite blend of the two end keys and their slopes, with the slopes scaled by the
        // span so they are per unit of t.
        return keys[k] * (2f * u3 - 3f * u2 + 1f)
             + Slope(k) * ((u3 - 2f * u2 + u) * span)
             + keys[k + 1] * (-2f * u3 + 3f * u2)
             + Slope(k + 1) * ((u3 - u2) * span);

        // The first and last keys get zero slope, so the swing eases out of and back into the
        // still pose. Inner keys use the difference of their neighbours over their time gap.
        RodPose Slope(int i) =>
            i == 0 || i == n - 1
                ? new RodPose(0f, 0f, 0f, 0f, 0f)
                : (keys[i + 1] - keys[i - 1]) * (1f / (at[i + 1] - at[i - 1]));
    }

    /// <summary>
    /// Index turns a gun name into its absolute WeaponSpec.All index.
    /// </summary>
    void BatPatches()
    {
        int Index(string name) => baseCount + Array.FindIndex(Guns.All, g => g.Name == name);

        // Bar and back directions in the weapon's own space, read by UprightFist.
        foreach (var fist in Guns.Fists)
            fists[Index(fist.Gun)] = new Vector3(fist.X, fist.Y, fist.Z);
        foreach (var back in Guns.FistBacks)
            fistBacks[Index(back.Gun)] = new Vector3(back.X, back.Y, back.Z);
        foreach (string name in Guns.Hip)
            hip.Add(Index(name));

        Harmony patcher = Patcher;
        // Aiming is hidden by a prefix and restored by a finalizer, so the flag comes back even if
        // Re4Rig.Player throws.
        if (hip.Count > 0)
        {
            patcher.Patch(AccessTools.Method(typeof(Re4Rig), "Player"),
                          prefix: new HarmonyMethod(typeof(Plugin), "HipBefore"),
                          finalizer: new HarmonyMethod(typeof(Plugin), "HipAfter"));
            patcher.Patch(AccessTools.Method(typeof(SourceGripAim), "Actor"),
                          prefix: new HarmonyMethod(typeof(Plugin), "NoHipAim"));
        }

        carried = Index(Guns.CarryBar.Gun);
        foreach (var carry in Guns.Carries)
            carries[Index(carry.Gun)] = carry.Aimable;
        patcher.Patch(AccessTools.Method(typeof(Re4Rig), "Player"),
                      postfix: new HarmonyMethod(typeof(Plugin), "HoldHip"));

        // Each grip shift is added to the existing holds entry for the same gun. Guns without a
        // holds entry get no new one.
        foreach (var shift in Guns.GripShifts)
            gripShifts[Index(shift.Gun)] = new System.Numerics.Vector3(
                (float)shift.X, (float)shift.Y, (float)shift.Z);
        if (gripShifts.Count > 0)
            patcher.Patch(AccessTools.Method(typeof(Assets), "Weapon"),
                          postfix: new HarmonyMethod(typeof(Plugin), "ShiftGrip"));
        foreach (var shift in gripShifts)
            if (holds.TryGetValue(shift.Key, out System.Numerics.Vector3 hold))
                holds[shift.Key] = hold + shift.Value;

        patcher.Patch(AccessTools.Method(typeof(HeldWeaponPlacement), "Support"),
                      postfix: new HarmonyMethod(typeof(Plugin), "UprightFist"));

        // A negative bomb index means the disc patches are not installed.
        if (bomb >= 0)
        {
            patcher.Patch(AccessTools.Method(typeof(Re4Rig), "Player"),
                          postfix: new HarmonyMethod(typeof(Plugin), "HoldDisc"));
            patcher.Patch(AccessTools.Method(typeof(SourceGripAim), "Actor"),
                          prefix: new HarmonyMethod(typeof(Plugin), "NoDiscAim"));
            patcher.Patch(AccessTools.Method(typeof(AimLaser), "Tick"),
                          prefix: new HarmonyMethod(typeof(Plugin), "NoBombLaser"),
                          postfix: new HarmonyMethod(typeof(Plugin), "BlastRing"));
        }

        if (rod >= 0 && tops.ContainsKey(rod))
        {
            // Looked up by name at runtime. A missing type or field leaves fpAnchor null and logs
            // a warning, and the rod patches go in anyway.
            Type viewModel = typeof(WeaponSpec).Assembly.GetType("RE4Company.FirstPersonViewModel");
            fpAnchor = viewModel == null ? null : AccessTools.Field(viewModel, "anchor");
            if (fpAnchor == null)
                log.LogWarning("FirstPersonViewModel.anchor not found: the first-person Stun Rod drops when aim is released.");
            patcher.Patch(AccessTools.Method(typeof(Re4Rig), "Player"),
                          postfix: new HarmonyMethod(typeof(Plugin), "HoldBat"));
            patcher.Patch(AccessTools.Method(typeof(SourceGripAim), "Actor"),
                          prefix: new HarmonyMethod(typeof(Plugin), "NoRodAim"));
            patcher.Patch(AccessTools.Method(typeof(AimLaser), "Tick"),
                          prefix: new HarmonyMethod(typeof(Plugin), "NoRodLaser"));
            patcher.Patch(AccessTools.Method(typeof(Assets), "Weapon"),
                          postfix: new HarmonyMethod(typeof(Plugin), "RodInFist"));
        }
    }

    /// <summary>
    /// Acts only when the pose is armed, not acting or climbing, and the gun has a fist bar, and
    /// either aiming or the gun's Motion is nonzero. The bone turned is 10 when the grip bone is
    /// 16, otherwise 16.
    /// </summary>
    static void UprightFist(Re4Rig rig, GameObject weapon, ActorPose pose)
    {
        if (weapon == null || pose is null || !pose.Armed || pose.Acting || pose.Climbing
            || !fists.TryGetValue(pose.Weapon, out Vector3 bar)
            || !pose.Aiming && WeaponSpec.All[pose.Weapon].Motion == 0)
            return;
        Transform hand = rig.Bone(HeldWeaponRules.For(pose.Weapon).GripBone == 16 ? 10 : 16);
        if (hand == null)
            return;
        Vector3 along = weapon.transform.TransformDirection(bar);
        if (fistBacks.TryGetValue(pose.Weapon, out Vector3 back))
        {
            // With a back direction, the rotation is set outright: the LookRotation built from bar
            // and back, undone by LeftFistBar's own look rotation, so the fist's bar axis follows
            // the weapon.
            hand.rotation = Quaternion.LookRotation(along, weapon.transform.TransformDirection(back))
                          * Quaternion.Inverse(Quaternion.LookRotation(LeftFistBar, Vector3.up));
            return;
        }
        // Without one, the smallest turn is used to bring the hand's current bar axis onto the
        // weapon's bar, keeping the rest of the current twist.
        hand.rotation = Quaternion.FromToRotation(hand.rotation * LeftFistBar, along) * hand.rotation;
    }

    /// <summary>
    /// Harmony's __state carries the decision to the finalizer. Clearing Aiming makes Re4Rig.Player
    /// pose a hip gun as if it were not aimed.
    /// </summary>
    static void HipBefore(ActorPose pose, out bool __state)
    {
        __state = pose is not null && pose.Aiming && hip.Contains(pose.Weapon);
        hipAimed = __state;
        if (__state)
            pose.Aiming = false;
    }

    /// <summary>
    /// Returning the caught exception lets Harmony rethrow it unchanged.
    /// </summary>
    static Exception HipAfter(ActorPose pose, bool __state, Exception __exception)
    {
        if (__state)
            pose.Aiming = true;
        return __exception;
    }

    /// <summary>
    /// A false result from this prefix makes Harmony skip SourceGripAim.Actor for hip guns.
    /// </summary>
    static bool NoHipAim(ActorPose pose) =>
        pose is null || !hip.Contains(pose.Weapon);

    static bool NoRodAim(ActorPose pose) =>
        pose is null || pose.Weapon != rod;

    /// <summary>
    /// Setting the weapon to null means the laser's Tick runs as if nothing were held while the rod
    /// is out.
    /// </summary>
    static void NoRodLaser(Controller controller, ref GameObject weapon)
    {
        if (controller is not null && controller.State.Weapon == rod)
            weapon = null;
    }

    /// <summary>
    /// Turns the first child so RodAxis lies along KnifeBlade. It then moves the child so the
    /// rotated RodHandle point lands on KnifeHandle, and resets its scale to one.
    /// </summary>
    static void RodInFist(int index, GameObject __result)
    {
        if (index != rod || __result == null || __result.transform.childCount == 0)
            return;
        Transform model = __result.transform.GetChild(0);
        model.localRotation = Quaternion.FromToRotation(RodAxis, KnifeBlade);
        model.localPosition = KnifeHandle - model.localRotation * RodHandle;
        model.localScale = Vector3.one;
    }
}
