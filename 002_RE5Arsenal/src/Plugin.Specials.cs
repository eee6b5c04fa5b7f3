/*
 * Gives a few extra weapons their special behaviour and keeps a lobby usable when players hold
 * different weapon counts. NightSight adds a night-vision post-process volume for one scope. The
 * rod turns a fire into a knife swing that stuns enemies, the bomb becomes a projectile that waits
 * for enemies, and a particle jet is added to the flamethrower. Hello packets record each client's
 * weapon count in known, and Limit and Unlimit act as a Harmony prefix and postfix pair around
 * each send: Limit hides weapons the client lacks and saves the originals in __state, then Unlimit
 * restores them. An exception sets a feature's index (nightScope, rod, bomb, flame) to -1, which
 * turns that feature off from then on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RE4Company;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace RE5Arsenal;

public sealed partial class Plugin
{
	private static void NightSight()
	{
		// A negative nightScope means there is no night scope, or the effect was turned off after
		// an error, so nothing runs.
		if (nightScope < 0) return;
		try
		{
			// Night vision is on only while the local controller holds the nightScope weapon and
			// the static scoped flag, read by reflection, is true.
			bool on = Controller.Instance != null && Controller.Instance.State.Weapon == nightScope
				&& (bool)scoped.GetValue(null);
			// The volume is built only the first time it is needed, so nothing is created while
			// the scope is never used.
			if (!on && night == null) return;
			if (night == null)
			{
				night = new GameObject("RE5 night vision");
				// DontDestroyOnLoad keeps the volume across scene loads, so it is built once.
				UnityEngine.Object.DontDestroyOnLoad(night);
				Volume volume = night.AddComponent<Volume>();
				volume.isGlobal = true;
				// The high priority lets this global volume's overrides win over other global
				// volumes.
				volume.priority = 1000f;
				VolumeProfile profile = ScriptableObject.CreateInstance<VolumeProfile>();
				ColorAdjustments colors = profile.Add<ColorAdjustments>(true);
				colors.postExposure.Override(NightGain);
				colors.colorFilter.Override(new Color(0.72f, 1f, 0.75f));
				LiftGammaGain gain = profile.Add<LiftGammaGain>(true);
				// Gamma's xyz stay neutral at 1, so only the w brightness offset is moved, by
				// NightLift.
				gain.gamma.Override(new Vector4(1f, 1f, 1f, NightLift));
				volume.sharedProfile = profile;
			}
			// SetActive is called only when the wanted state differs from the current one.
			if (night.activeSelf != on) night.SetActive(on);
		}
		catch (Exception e)
		{
			// Turns the effect off for good: the first check returns from now on.
			nightScope = -1;
			if (night != null) night.SetActive(false);
			log.LogWarning("Night vision not shown: " + e.Message);
		}
	}
	private static void SayHello(string op, ref string text)
	{
		// Only "hello" text is rewritten through HelloText, and other ops pass unchanged.
		if (op == "hello") text = HelloText(text);
	}
	private static void Heard(Session __instance, ulong client, Packet request)
	{
		try
		{
			// A fire from a client whose loadout weapon is the rod becomes a "knife" op, so the
			// rod attacks as a melee swing.
			if (request.Op == "fire" && rod >= 0 && __instance.Players.TryGetValue(client, out Loadout has) && has.Weapon == rod)
				request.Op = "knife";
			// This runs on every reload, before the hello check returns for other ops.
			if (request.Op == "reload") SwitchRounds(__instance, client);
			if (request.Op != "hello") return;
			(string text, int level) = ReadHello(request.Text);
			request.Text = text;
			// changed is true on a client's first hello or when its level differs from the last
			// one, so the warnings below fire once per change.
			bool changed = !known.TryGetValue(client, out int was) || was != level;
			known[client] = level;
			// A client reporting any level above zero gets the host's total in Index, which
			// HostChecked reads into hostKnows.
			if (level > 0) __instance.Deliver(client, new Packet { Op = LobbyHello, Index = Guns.All.Length });
			// No warning is needed when nothing changed or when the client knows at least every
			// gun.
			if (!changed || level >= Guns.All.Length) return;
			// The name is read by reflection from the player object, and "A player" is used when
			// it is null.
			string who = Traverse.Create(findPlayer.Invoke(null, new object[] { client })).Field<string>("playerUsername").Value ?? "A player";
			string sorry = level == 0 ? "does not have RE5Gameplay" : "has an older RE5Gameplay";
			// For example, level 7 with 10 guns logs "(7 of 10 RE5 weapons)".
			log.LogWarning(who + " " + sorry + " (" + level + " of " + Guns.All.Length
				+ " RE5 weapons): the others are hidden from that player and shown as the RE4 guns they copy.");
			Controller.Instance?.Toast(who + " " + sorry + ": some RE5 guns are hidden from them");
			// SeeBombs on the client shows this LobbyNote text as a toast.
			__instance.Deliver(client, new Packet
			{
				Op = LobbyNote,
				Text = level == 0 ? "This lobby uses the RE5Gameplay mod. Install it to use the RE5 guns."
					: "The host has a newer RE5Gameplay. Update yours to use every RE5 gun."
			});
		}
		catch (Exception e)
		{
			// Errors are only logged, and the packet goes on as already edited.
			log.LogWarning("Lobby check failed: " + e.Message);
		}
	}
	private static void Limit(ulong client, Packet packet,
		out (Loadout state, int index, int amount, List<(LootFrame frame, string kind)> hid)? __state)
	{
		// A null __state tells Unlimit that nothing was changed.
		__state = null;
		// A client that has sent no hello counts as knowing no extra guns.
		int known = Plugin.known.TryGetValue(client, out int count) ? count : 0;
		if (known >= Guns.All.Length || templates.Length == 0 || packet == null) return;
		// edge is the first weapon index the client lacks. For example, baseCount 12 and known 3
		// give edge 15, so weapon 15 and above are sent as Template of that index.
		int edge = baseCount + known;
		// These are the packet's own loot frames, renamed to "Mine darts" for the send, so Unlimit
		// must write each saved kind back.
		List<(LootFrame frame, string kind)> hid = packet.World?.Loot
			?.Where(l => Guns.IsExtraAmmo(l.Kind)).Select(l => (l, l.Kind)).ToList();
		hid?.ForEach(r => r.frame.Kind = "Mine darts");
		// The originals are saved before any edit.
		__state = (packet.State, packet.Index, packet.Amount, hid);
		if (packet.State != null)
		{
			// Edits go to the object returned by clone, and the saved original is put back by
			// Unlimit.
			Loadout copy = (Loadout)clone.Invoke(packet.State, Array.Empty<object>());
			// An item is kept if it is native, or if it is not extra ammo and its index in
			// Guns.All is below known. A kind missing from Guns.All gives -1, which is below
			// known, so it is kept.
			copy.Items = packet.State.Items.Where(i => i.IsNative || (!Guns.IsExtraAmmo(i.Kind)
				&& Array.FindIndex(Guns.All, g => g.Name == i.Kind) < known)).ToList();
			if (copy.Weapon >= edge) copy.Weapon = Template(copy.Weapon);
			packet.State = copy;
		}
		// The field that holds a weapon index depends on the op: Amount for "pose", Index for
		// shots, weapon ammo and reload animations.
		if (packet.Op == "pose")
		{
			if (packet.Amount >= edge) packet.Amount = Template(packet.Amount);
		}
		else if (packet.Op == "shot" || packet.Op == "weaponammo"
			|| (packet.Op == "anim" && packet.Text == "reload"))
		{
			if (packet.Index >= edge) packet.Index = Template(packet.Index);
		}
		else if (packet.Op == "leonsuit" && known == 0 && packet.Index >= 0 && packet.Index < PlayableCharacters.All.Length)
		{
			string like = Cast.All.FirstOrDefault(m => m.Name == PlayableCharacters.All[packet.Index].Name).Like;
			PlayableCharacter vanilla = like == null ? null : Array.Find(PlayableCharacters.All, c => c.Name == like);
			if (vanilla != null) packet.Index = vanilla.Kind;
		}
	}
	private static void Unlimit(Packet packet,
		(Loadout state, int index, int amount, List<(LootFrame frame, string kind)> hid)? __state)
	{
		// Nothing is restored when Limit left the packet as it was.
		if (!__state.HasValue) return;
		packet.State = __state.Value.state;
		packet.Index = __state.Value.index;
		packet.Amount = __state.Value.amount;
		// The saved kinds are written back onto the same loot frames that Limit renamed.
		__state.Value.hid?.ForEach(r => r.frame.Kind = r.kind);
	}
	private static void LeftLobby()
	{
		// Clears all per-lobby state, so the next lobby starts with no known levels and no
		// warnings given.
		known.Clear();
		hostKnows = 0;
		hostWarned = false;
		localSlots = false;
	}
	private static void HostChecked(Packet p)
	{
		// A "settings" packet on a client also runs the check, so a host that never sends
		// LobbyHello leaves hostKnows at 0 and is reported. Any other op, or being the host,
		// returns.
		if (p.Op == LobbyHello) hostKnows = p.Index;
		else if (p.Op != "settings" || Session.Host) return;
		// Warns once per lobby, and not when the host's count equals this client's. A host with
		// more guns also gets the "different version" text.
		if (hostWarned || hostKnows == Guns.All.Length) return;
		hostWarned = true;
		string sorry = hostKnows == 0
			? "The host does not have RE5Gameplay: RE5 guns, Chris and Sheva do not work in this lobby"
			: "The host has a different RE5Gameplay version: some RE5 guns do not work in this lobby";
		log.LogWarning(sorry + ".");
		Controller.Instance?.Toast(sorry);
	}
	private static void AddRod(GameObject __result)
	{
		// Runs only for a created model that has a first child and when tops has an entry for the
		// rod. Child 0 is taken to be the knife being held.
		if (rod < 0 || __result == null || !tops.ContainsKey(rod) || __result.transform.childCount == 0) return;
		try
		{
			GameObject part = (GameObject)model.Invoke(null, new object[] { WeaponSpec.All[rod].Model });
			part.transform.SetParent(__result.transform, false);
			// Turns RodAxis onto KnifeBlade, then places the rod so that its rotated RodHandle
			// point lands on KnifeHandle.
			part.transform.localRotation = Quaternion.FromToRotation(RodAxis, KnifeBlade);
			part.transform.localPosition = KnifeHandle - part.transform.localRotation * RodHandle;
			GameObject holding = __result.transform.GetChild(0).gameObject;
			// A knife built within 1 s of a rod swing shows the rod right away, so a model made
			// mid-swing matches the swing.
			bool swinging = Time.time - rodSwungAt < 1f;
			part.SetActive(swinging);
			holding.SetActive(!swinging);
			// Pairs whose knife object has been destroyed are removed before the new pair is
			// added.
			knives.RemoveAll(k => k.Knife == null);
			knives.Add((holding, part));
		}
		catch (Exception e)
		{
			log.LogWarning("Stun Rod not shown in the swing: " + e.Message);
		}
	}
	private static void ShowRod(ulong client, string action)
	{
		if (action != "knife" || rod < 0) return;
		try
		{
			ActorPose them = Presentation.Get(client);
			bool holdingRod = them.Armed && them.Weapon == rod;
			// When the swing is not with the rod, -10 makes AddRod's 1 s check fail, so new knives
			// show the knife.
			rodSwungAt = holdingRod ? Time.time : -10f;
			Component player = findPlayer.Invoke(null, new object[] { client }) as Component;
			if (player == null) return;
			// The sound plays as local only when the swinger is the local player's client id.
			if (holdingRod) PlayCue(rod, Guns.SwingSound, player.transform.position, client == Controller.Player?.actualClientId);
			// Only knife pairs within 3 m of the swinger (squared distance below 9) are switched.
			foreach ((GameObject holding, GameObject part) in knives)
				if (holding != null && part != null && (part.transform.parent.position - player.transform.position).sqrMagnitude < 9f)
				{
					part.SetActive(holdingRod);
					holding.SetActive(!holdingRod);
				}
		}
		catch (Exception e)
		{
			log.LogWarning("Stun Rod not shown in the swing: " + e.Message);
		}
	}
	private static void ShockEnemy(object[] __args, bool __result)
	{
		// Runs only when the patched hit returned true, its fourth argument is false and no arc
		// swing is in progress.
		if (rod < 0 || !__result || (bool)__args[3] || arcSwing) return;
		try
		{
			ulong client = (ulong)__args[0];
			if (!Session.Instance.Players.TryGetValue(client, out Loadout has) || has.Weapon != rod
				|| !Presentation.Get(client).Armed) return;
			Vector3 from = (Vector3)combatOrigin.Invoke(null, new[] { __args[1] });
			// A 0.8 m sphere is cast along the aim for the rod's reach, over all layers and
			// including triggers. The target is the nearest hit whose parent has the enemy
			// component and is not dead.
			Component target = Physics.SphereCastAll(from, 0.8f, (Vector3)__args[2], Guns.Rod.Reach, -1, QueryTriggerInteraction.Collide)
				.OrderBy(h => h.distance).Select(h => h.collider.GetComponentInParent(enemy))
				.FirstOrDefault(e => e != null && !(bool)enemyDead.GetValue(e));
			if (target == null) return;
			// jolt is in seconds and Stun takes milliseconds. For example, 1.5 gives 1500.
			int time = (int)(Guns.Rod.jolt * 1000f);
			Stun(target, time, true);
		}
		catch (Exception e)
		{
			rod = -1;
			// MethodInfo.Invoke wraps errors in a TargetInvocationException, so the inner message
			// is logged when there is one.
			log.LogWarning("Stun Rod stun failed: " + (e.InnerException ?? e).Message);
		}
	}
	private static void Stun(Component hit, int time, bool sparks)
	{
		// Staggers the enemy through Director, then broadcasts the stun with the enemy's network
		// id and its length in milliseconds.
		stagger.Invoke(Director.Instance, new object[] { hit });
		Session.Instance.Broadcast(new Packet { Op = "nativestun", Client = (ulong)networkId.GetValue(hit), Amount = time });
		// The Shock packet makes each receiver's SeeBombs show sparks and play the shock cue.
		if (sparks) Session.Instance.Broadcast(new Packet { Op = Shock, Point = hit.transform.position, Amount = time });
	}
	private static void Sparks(Vector3 feet, float seconds)
	{
		// The material is built once and cached in spark. HasProperty guards each colour so a
		// shader without that property still works.
		if (spark == null)
		{
			spark = new Material(WeaponEffects.Material());
			if (spark.HasProperty("_UnlitColor")) spark.SetColor("_UnlitColor", new Color(0.55f, 0.8f, 1f, 0.9f));
			if (spark.HasProperty("_EmissiveColor")) spark.SetColor("_EmissiveColor", new Color(0.3f, 0.6f, 1f));
		}
		GameObject burst = new("RE5 stun sparks") { transform = { position = feet + Vector3.up } };
		ParticleSystem particles = burst.AddComponent<ParticleSystem>();
		// A new ParticleSystem plays on creation, and Unity refuses a change of duration while it
		// plays, so it is stopped first.
		particles.Stop();
		ParticleSystem.MainModule main = particles.main;
		main.duration = seconds;
		main.loop = false;
		main.startLifetime = 0.12f;
		main.startSpeed = new ParticleSystem.MinMaxCurve(2f, 6f);
		main.startSize = 0.05f;
		main.maxParticles = 100;
		var emission = particles.emission;
		emission.rateOverTime = 60f;
		var shape = particles.shape;
		shape.shapeType = ParticleSystemShapeType.Sphere;
		shape.radius = .6f;
		shape.randomDirectionAmount = 1f;
		ParticleSystemRenderer look = burst.GetComponent<ParticleSystemRenderer>();
		look.renderMode = ParticleSystemRenderMode.Stretch;
		look.lengthScale = 6f;
		look.sharedMaterial = spark;
		look.shadowCastingMode = ShadowCastingMode.Off;
		particles.Play();
		// The burst is removed half a second after emission ends, which gives the 0.12 s particles
		// time to die out.
		UnityEngine.Object.Destroy(burst, seconds + .5f);
	}
	private static bool PlayCue(int weapon, int number, Vector3 at, bool local)
	{
		// Looks for "{Sound}_{number:000}.wav": 7 becomes "_007.wav". It returns false when there
		// is no weapon or no file, so callers can fall back.
		if (weapon < 0 || !System.IO.File.Exists($"{WeaponSpec.All[weapon].Sound}_{number:000}.wav")) return false;
		return Assets.Play(WeaponSpec.All[weapon].Sound, number, at, 1f, local);
	}
	private static AudioClip Thud()
	{
		// Only a found clip is cached, so while no item has a drop sound the list is searched
		// again on every call.
		if (thud != null) return thud;
		System.Collections.IEnumerable items = Traverse.Create(round.GetValue(null)).Field("allItemsList").Field("itemsList")
			.GetValue<System.Collections.IEnumerable>();
		if (items == null) return null;
		foreach (object item in items)
		{
			AudioClip sound = Traverse.Create(item).Field<AudioClip>("dropSFX").Value;
			if (sound == null) continue;
			// The first drop sound found is the fallback, but the "Big bolt" sound is taken as
			// soon as it is seen.
			if (thud == null) thud = sound;
			if (Traverse.Create(item).Field<string>("itemName").Value == "Big bolt") return thud = sound;
		}
		return thud;
	}
	private static bool LayBomb(ulong client, Vector3 origin, Vector3 direction, WeaponSpec weapon, int power, ref bool __result)
	{
		// As a Harmony prefix, returning true lets the normal shot run for every weapon but the
		// bomb. Returning false with __result false skips it.
		if (bomb < 0 || weapon != WeaponSpec.All[bomb]) return true;
		try
		{
			Vector3 lay = BombSpot(origin, direction);
			var shot = new BombRound();
			// Activator is called with nonPublic true, so the projectile can be built even when
			// its constructor is not public.
			shot.round = Activator.CreateInstance(projectile, true);
			SetRound("Client", client, ref shot);
			// The bomb rests 5 cm above the floor point.
			SetRound("Position", lay + Vector3.up * 0.05f, ref shot);
			SetRound("Velocity", Vector3.zero, ref shot);
			SetRound("Power", power, ref shot);
			SetRound("Shot", WeaponShots.Current, ref shot);
			SetRound("Mode", "mine", ref shot);
			// Set to never go off on a timer. WatchBombs sets Detonate to the current time when an
			// enemy is in range before the bomb's life (Expires) ends.
			SetRound("Detonate", float.MaxValue, ref shot);
			SetRound("Expires", Time.time + Guns.Bomb.life, ref shot);
			((System.Collections.IList)shots.GetValue(null)).Add(shot.round);
			laid.Add(shot.round);
			Session.Instance.Broadcast(new Packet { Op = BombLaid, Point = lay });
			__result = false;
			return false;
		}
		catch (Exception e)
		{
			bomb = -1;
			log.LogWarning("Proximity Bomb not laid: " + e.Message);
			// After a failure the bomb feature is off and the normal shot runs instead.
			return true;
		}
	}
	/// <summary>
	/// A Proximity Bomb being laid: the ArsenalCombat.Projectile that LayBomb fills field by field.
	/// </summary>
	private struct BombRound
	{
		public object round;
	}
	private static void SetRound(string field, object value, ref BombRound shot)
	{
		// The field is looked up by name on each call, and value must fit the field's type.
		AccessTools.Field(projectile, field).SetValue(shot.round, value);
	}
	private static Vector3 BombSpot(Vector3 origin, Vector3 direction)
	{
		// Aims reach metres ahead, stops 0.2 m before any wall in the way, then drops to a floor
		// up to 10 m below. For example, reach 3 with a wall at 2 m gives 1.8 m. With no floor the
		// point stays in the air.
		Vector3 spot = origin + direction * Guns.Bomb.reach;
		if (Physics.Raycast(origin, direction, out RaycastHit stopped, Guns.Bomb.reach, Controller.WorldMask, QueryTriggerInteraction.Ignore))
			spot = stopped.point - direction * .2f;
		if (Physics.Raycast(spot + Vector3.up * 0.1f, Vector3.down, out RaycastHit floor, 10f, Controller.WorldMask, QueryTriggerInteraction.Ignore))
			spot = floor.point;
		return spot;
	}
	private static void WatchBombs()
	{
		// Bombs are checked at most every 0.25 s, and only while bombs or discs exist.
		if ((laid.Count == 0 && discs.Count == 0) || Time.time < bombsChecked) return;
		bombsChecked = Time.time + .25f;
		try
		{
			System.Collections.IList live = (System.Collections.IList)shots.GetValue(null);
			object roundInstance = round.GetValue(null);
			// When disconnected, without a round, or while inOrbit is true, every laid bomb is
			// taken from the live list and every disc is destroyed.
			if (!Session.Connected || roundInstance == null || (bool)inOrbit.GetValue(roundInstance))
			{
				foreach (object each in laid) live.Remove(each);
				laid.Clear();
				foreach (GameObject disc in discs) UnityEngine.Object.Destroy(disc);
				discs.Clear();
				return;
			}
			// Bombs that have left the live list are no longer tracked.
			laid.RemoveAll(b => !live.Contains(b));
			foreach (object each in laid)
			{
				// After Expires a bomb is no longer armed by enemies.
				if (Time.time >= (float)AccessTools.Field(projectile, "Expires").GetValue(each)) continue;
				foreach (Collider hit in Physics.OverlapSphere((Vector3)AccessTools.Field(projectile, "Position").GetValue(each), Guns.Bomb.scope, -1, QueryTriggerInteraction.Collide))
				{
					Component near = hit.GetComponentInParent(enemy);
					if (near == null || (bool)enemyDead.GetValue(near)) continue;
					// The first living enemy within scope arms the bomb by setting Detonate to
					// now.
					AccessTools.Field(projectile, "Detonate").SetValue(each, Time.time);
					break;
				}
			}
		}
		catch (Exception e)
		{
			// On error the bomb tracking stops, and the log gives the reason.
			laid.Clear();
			log.LogWarning("Proximity Bombs no longer watched: " + e.Message);
		}
	}
	private static void SeeBombs(Packet p)
	{
		// Any packet carrying a state updates localSlots, whatever its op.
		if (p.State != null) localSlots = IsSlots(p.State);
		if (p.Op == LobbyHello || p.Op == "settings")
		{
			HostChecked(p);
		}
		else if (p.Op == LobbyNote)
		{
			Controller.Instance?.Toast(p.Text);
		}
		else if (p.Op == Shock)
		{
			try
			{
				Sparks(p.Point, p.Amount / 1000f);
				PlayCue(rod, Guns.ShockSound, p.Point, false);
			}
			catch (Exception e)
			{
				log.LogWarning("Stun sparks not shown: " + e.Message);
			}
		}
		else if (bomb >= 0 && (p.Op == BombLaid || (p.Op == "blastfx" && discs.Count > 0)))
		{
			try
			{
				if (p.Op == BombLaid)
				{
					GameObject disc = (GameObject)model.Invoke(null, new object[] { WeaponSpec.All[bomb].Model });
					disc.transform.position = p.Point;
					discs.Add(disc);
					// Uses the weapon's own set cue when its file exists, and otherwise the item
					// drop sound from Thud.
					if (!PlayCue(bomb, Guns.SetSound, p.Point, false))
					{
						AudioClip sound = Thud();
						if (sound != null) AudioSource.PlayClipAtPoint(sound, p.Point);
					}
				}
				else
				{
					// Destroys discs within 0.5 m of the blast, and any already destroyed. ToList
					// lets discs be edited during the loop.
					foreach (GameObject disc in discs.Where(d => d == null || (d.transform.position - p.Point).sqrMagnitude < .25f).ToList())
					{
						UnityEngine.Object.Destroy(disc);
						discs.Remove(disc);
					}
				}
			}
			catch (Exception e)
			{
				log.LogWarning("Proximity Bomb not shown: " + e.Message);
			}
		}
	}
	private static void AddJet(int index, GameObject __result)
	{
		// Only the flamethrower's model gets a jet.
		if (index != flame || __result == null) return;
		try
		{
			GameObject jet = new("RE5 flame");
			jet.transform.SetParent(__result.transform, false);
			jet.transform.localPosition = AimLaser.MuzzleLocal(__result);
			ParticleSystem fire = jet.AddComponent<ParticleSystem>();
			ParticleSystem.MainModule main = fire.main;
			main.startLifetime = .5f;
			main.startSpeed = 14f;
			main.startSize = new ParticleSystem.MinMaxCurve(.35f, .6f);
			main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
			// Local simulation keeps the flame moving with the gun.
			main.simulationSpace = ParticleSystemSimulationSpace.Local;
			main.maxParticles = 200;
			var emission = fire.emission;
			// Emission is off, so fire appears only from FeedJets' Emit calls.
			emission.enabled = false;
			var shape = fire.shape;
			shape.shapeType = ParticleSystemShapeType.Cone;
			shape.angle = 4f;
			shape.radius = .02f;
			var grow = fire.sizeOverLifetime;
			grow.enabled = true;
			// Particles start at 15% size, reach full size at 70% of their life and shrink to
			// nothing at the end.
			grow.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
				new Keyframe(0f, .15f), new Keyframe(.7f, 1f), new Keyframe(1f, 0f)));
			var twist = fire.rotationOverLifetime;
			twist.enabled = true;
			twist.z = new ParticleSystem.MinMaxCurve(-3f, 3f);
			ParticleSystemRenderer look = jet.GetComponent<ParticleSystemRenderer>();
			look.renderMode = ParticleSystemRenderMode.Billboard;
			look.sharedMaterial = FlameMaterial();
			look.shadowCastingMode = ShadowCastingMode.Off;
			// Jets on destroyed guns are dropped before the new one is added.
			jets.RemoveAll(j => j.Gun == null);
			jets.Add((__result, fire));
		}
		catch (Exception e)
		{
			flame = -1;
			log.LogWarning("Flamethrower fire not shown: " + e.Message);
		}
	}
	/// <summary>
	/// Each Flamethrower shot puffs fire from the jets of the Flamethrowers within 3 m of the
	/// shooter, the first-person one included.
	/// </summary>
	private static void FeedJets(ulong client, string action)
	{
		if (action != "fire" || flame < 0 || jets.Count == 0) return;
		try
		{
			ActorPose them = Presentation.Get(client);
			if (!them.Armed || them.Weapon != flame) return;
			Component player = findPlayer.Invoke(null, new object[] { client }) as Component;
			if (player == null) return;
			foreach ((GameObject gun, ParticleSystem fire) in jets)
				if (gun != null && fire != null && (gun.transform.position - player.transform.position).sqrMagnitude < 9f)
					fire.Emit(8);
		}
		catch (Exception e)
		{
			// On error the list is cleared, and jets stop until AddJet builds new ones.
			jets.Clear();
			log.LogWarning("Flamethrower fire not shown: " + e.Message);
		}
	}
	private static Material FlameMaterial()
	{
		// The material is built once and cached in flameLook.
		if (flameLook != null) return flameLook;
		Texture2D texture = new(64, 64, TextureFormat.RGBA32, false);
		texture.wrapMode = TextureWrapMode.Clamp;
		// The fixed seed 5 gives the same flame shape on every run. Seven folds get a phase in [0,
		// 2π) and an amount from 0.06 to 0.14.
		System.Random rng = new(5);
		(double phase, double amount)[] folds = Enumerable.Range(0, 7)
			.Select(_ => (rng.NextDouble() * 6.283, .06 + rng.NextDouble() * .08)).ToArray();
		for (int y = 0; y < 64; y++)
		{
			for (int x = 0; x < 64; x++)
			{
				// Each pixel centre is mapped to the range -1 to 1 on both axes.
				double dx = (x + .5) / 64 * 2 - 1, dy = (y + .5) / 64 * 2 - 1;
				double distance = Math.Sqrt(dx * dx + dy * dy), angle = Math.Atan2(dy, dx);
				// The edge radius is 0.82, made wavy by sine folds of frequency i+2. Heat falls
				// linearly to 0 at the edge and is then squared. At half the edge radius, heat is
				// 0.25, so the colour is (1, 0.5, 0.13125, 0.25).
				double edge = .82 + folds.Select((f, i) => f.amount * Math.Sin((i + 2) * angle + f.phase)).Sum() * .6;
				double heat = Math.Max(0, 1 - distance / edge);
				heat *= heat;
				texture.SetPixel(x, y, new Color(1f, (float)(.35 + .6 * heat), (float)(.1 + .5 * heat * heat), (float)heat));
			}
		}
		texture.Apply();
		Material look = new Material(Shader.Find("HDRP/Unlit"));
		look.SetTexture("_UnlitColorMap", texture);
		look.SetColor("_UnlitColor", new Color(1f, .6f, .3f, .45f));
		// In HDRP, surface type 1 is transparent and blend mode 1 is additive. ValidateMaterial
		// then applies the matching keywords.
		look.SetFloat("_SurfaceType", 1f);
		look.SetFloat("_BlendMode", 1f);
		look.SetFloat("_DoubleSidedEnable", 1f);
		HDMaterial.ValidateMaterial(look);
		flameLook = look;
		return look;
	}
}
