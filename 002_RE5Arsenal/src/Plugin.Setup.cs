/*
 * Sets up this plugin's RE5 guns and characters inside RE4Gameplay's tables at load time, and
 * provides the static helpers used during play. Awake checks that RE4Gameplay started, unpacks
 * assets into a cache folder, finds the RE5 archives and registers the guns and cast. It then
 * finds baseCount, the first index of the guns in WeaponSpec.All, and fills lookups keyed by
 * absolute weapon index before running each install step through Step. During play, AddBarrels and
 * SpinBarrels share the spinners list, KeepMotions queues a scale that OwnHeight applies once, and
 * FirstPersonHands and RegripFirstPerson share firstPersonGrip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using HarmonyLib;
using RE4Company;
using UnityEngine;

namespace RE5Arsenal;

public sealed partial class Plugin : BaseUnityPlugin
{
	/// <summary>
	/// Takes a weapon index and the created object (Harmony's __result naming) and hangs a separate
	/// barrel model under the gun's first child. This happens only for the gatling weapon, only
	/// while no earlier attempt has failed, and only when conversion produced a "_barrel.r4m" file.
	/// </summary>
	private static void AddBarrels(int index, GameObject __result)
	{
		// The childCount check guards GetChild(0) below; barrelsBroken latches after one failure,
		// so later guns skip the work.
		if (barrelsBroken || index != gatling || __result == null || __result.transform.childCount == 0)
		{
			return;
		}
		// Model is a path without extension: the existence check appends ".r4m", while the loader
		// below gets the bare path.
		string path = WeaponSpec.All[gatling].Model + "_barrel";
		if (!File.Exists(path + ".r4m"))
		{
			return;
		}
		try
		{
			Transform gun = __result.transform.GetChild(0);
			// The catch reports ex.InnerException when the reflected call wraps the real error.
			GameObject barrels = (GameObject)model.Invoke(null, new object[] { path });
			Mesh mesh = barrels.GetComponentInChildren<SkinnedMeshRenderer>()?.sharedMesh ?? barrels.GetComponentInChildren<MeshFilter>()?.sharedMesh;
			// Centres the pivot on the mesh bounds in y and z so that rotating the pivot about its
			// local X axis turns the barrels about their own middle. For a centre of (0.1, 0.3,
			// 0.8), the pivot sits at (0, 0.3, 0.8) and the barrels at (0, -0.3, -0.8), so the
			// model does not move on screen.
			Vector3 center = (mesh != null) ? mesh.bounds.center : Vector3.zero;
			Transform pivot = new GameObject("RE5 barrels").transform;
			pivot.SetParent(gun, false);
			pivot.localPosition = new Vector3(0f, center.y, center.z);
			barrels.transform.SetParent(pivot, false);
			barrels.transform.localPosition = new Vector3(0f, -center.y, -center.z);
			// Drops entries whose gun object has been destroyed before adding the new one, which
			// starts at speed 0.
			spinners.RemoveAll((s) => s.Gun == null);
			spinners.Add((__result, pivot, 0f));
		}
		catch (Exception ex)
		{
			barrelsBroken = true;
			log.LogWarning("Gatling Gun barrels not added: " + (ex.InnerException ?? ex).Message);
		}
	}

	/// <summary>
	/// Advances every tracked barrel by speed × Time.deltaTime, so it has to run once per frame.
	/// The loop walks backwards so that RemoveAt does not skip the next entry. An inactive gun
	/// keeps its stored speed until it is active again.
	/// </summary>
	private static void SpinBarrels()
	{
		if (spinners.Count == 0 || StartOfRound.Instance == null)
		{
			return;
		}
		try
		{
			for (int i = spinners.Count - 1; i >= 0; i--)
			{
				var (gun, pivot, speed) = spinners[i];
				if (gun == null || pivot == null)
				{
					spinners.RemoveAt(i);
				}
				else if (gun.activeInHierarchy)
				{
					bool firing = false;
					foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
					{
						// A squared distance of 9 means within 3 units. Any living, controlled
						// player that close who is aiming the gatling counts, not only the one
						// holding this gun.
						if (player != null && player.isPlayerControlled && !player.isPlayerDead && (player.transform.position - gun.transform.position).sqrMagnitude <= 9f)
						{
							ActorPose pose = Presentation.Get(player.actualClientId);
							firing |= pose.Armed && pose.Weapon == gatling && pose.Aiming;
						}
					}
					// Speed reaches BarrelTurns in max(0.1, Guns.Gatling.SpinUp) seconds and
					// runs down at half that rate. With a divisor of 0.5, spin-up takes 0.5 s and
					// spin-down 1 s.
					float rate = BarrelTurns / Mathf.Max(0.1f, Guns.Gatling.SpinUp);
					speed = Mathf.MoveTowards(speed, firing ? BarrelTurns : 0f, rate * (firing ? 1f : 0.5f) * Time.deltaTime);
					// Rotate takes degrees, so speed is in degrees per second and BarrelTurns is
					// the top rate.
					pivot.Rotate(Vector3.right, speed * Time.deltaTime, Space.Self);
					// The tuple is a value copy, so the new speed must be written back or it would
					// reset every frame.
					spinners[i] = (gun, pivot, speed);
				}
			}
		}
		catch (Exception ex)
		{
			// Any error stops the spinning of every gun, not just the failing one; AddBarrels can
			// add them again later.
			spinners.Clear();
			log.LogWarning("Gatling Gun barrels stopped: " + ex.Message);
		}
	}

	/// <summary>
	/// Returns 2 for a magazine clasp, 1 for a foregrip wrap and 0 for a plain left hand. Clasp
	/// wins if a weapon is in both sets, and -1 (no weapon) gives 0.
	/// </summary>
	private static int LeftGrip(int weapon)
	{
		if (clasps.Contains(weapon))
		{
			return 2;
		}
		return wraps.Contains(weapon) ? 1 : 0;
	}

	private void Awake()
	{
		log = Logger;
		// Without an active RE4Gameplay nothing below can register, so setup stops here.
		if (!RE4Company.Plugin.Active)
		{
			Logger.LogError("RE4Gameplay did not start; RE5 guns not set up.");
			return;
		}
		string re4Version = Chainloader.PluginInfos[Re4Id].Metadata.Version.ToString();
		// A version mismatch only warns; setup continues.
		if (re4Version != BuiltFor)
		{
			Logger.LogWarning("Built for RE4Gameplay 0.35.1, found " + re4Version + ". RE5 guns may misbehave.");
		}
		cache = Path.Combine(Paths.CachePath, "RE5Gameplay");
		try
		{
			// If unpacking fails, the conversions later read from the RE5 archives found below
			// instead.
			if (Bundle.Unpack(Path.Combine(Path.GetDirectoryName(Info.Location), "RE5Gameplay.assets"), cache))
			{
				Logger.LogInfo("RE5 models and sounds unpacked from RE5Gameplay.assets.");
			}
		}
		catch (Exception ex)
		{
			Logger.LogWarning("RE5Gameplay.assets could not be unpacked; looking for an installed Resident Evil 5 instead: " + ex.Message);
		}
		try
		{
			int repathed = Re5.Converter.Repath(cache);
			if (repathed > 0)
			{
				Logger.LogWarning($"{repathed} RE5 model files named textures in another folder (a moved or copied cache); pointed at this one's.");
			}
		}
		catch (Exception ex)
		{
			Logger.LogWarning("RE5 texture paths not checked: " + ex.Message);
		}
		// Archives can be null when no install is found; every later use checks for that or passes
		// it on to the converter.
		archives = Re5Folder.Archives(InstallFolder(), Paths.GameRootPath);
		// Keeps the indices of cast members that have either a converted model in the cache or an
		// .arc file in the archives.
		List<int> members = Enumerable.Range(0, Cast.All.Length).Where((int m) => File.Exists(Path.Combine(cache, "models", Cast.All[m].Key + ".r4m")) || (archives != null && File.Exists(Path.Combine(archives, Cast.All[m].Model + ".arc")))).ToList();
		// If the first RE5 gun name is already present, registering again would add the guns
		// twice, so setup stops.
		if (Array.Exists(WeaponSpec.All, (WeaponSpec w) => w.Name == Guns.All[0].Name))
		{
			Logger.LogError("RE5 guns are already in RE4Gameplay's list: delete RE5Gameplay.Preload.dll (and RE5Gameplay.assets beside it) from BepInEx/patchers, left by an older RE5Gameplay.");
			return;
		}
		try
		{
			Register(Info.Metadata.Version.ToString(), members);
		}
		catch (Exception ex)
		{
			Logger.LogError($"RE5 guns and characters could not be registered with RE4Gameplay: {ex}");
			return;
		}
		WeaponSpec[] all = WeaponSpec.All;
		// The first weapon whose addon id is this plugin's marks the start of the block. The check
		// below requires Guns.All[i] to sit at baseCount + i for every i, which all the absolute
		// indices below rely on.
		baseCount = Array.FindIndex(all, (WeaponSpec w) => w.Addon != null && Tables.Ours(w.Addon.Id));
		if (baseCount < 0 || Enumerable.Range(0, Guns.All.Length).Any((int i) => baseCount + i >= all.Length || all[baseCount + i].Name != Guns.All[i].Name))
		{
			Logger.LogError("RE4Gameplay's weapon list does not hold the RE5 guns in one block; RE5 guns not set up.");
			return;
		}
		// Array index of each gun's Like weapon within WeaponSpec.All; FindIndex gives -1 when the
		// name is absent.
		templates = Guns.All.Select((g) => Array.FindIndex(all, (WeaponSpec w) => w.Name == g.Like)).ToArray();
		// Uses the first Guns.Poses entry for the gun if there is one, and otherwise falls back to
		// the gun's template index.
		poses = Guns.All.Select((g, i) => Guns.Poses
			.Where((p) => p.Weapon == g.Name)
			.Select((p) => Array.FindIndex(all, (WeaponSpec w) => w.Name == p.Pose))
			.DefaultIfEmpty(templates[i])
			.First()).ToArray();
		flame = baseCount + Array.FindIndex(Guns.All, (g) => g.Name == "Flamethrower");
		bomb = baseCount + Array.FindIndex(Guns.All, (g) => g.Name == Guns.Bomb.Name);
		rod = baseCount + Array.FindIndex(Guns.All, (g) => g.Name == Guns.Rod.Name);
		foreach (var hold in Guns.Holds)
		{
			int holdIndex = Array.FindIndex(Guns.All, (g) => g.Name == hold.Gun);
			if (holdIndex >= 0)
			{
				// The components are swapped: Z goes in x and X in z. Height is lowered by
				// 0.04.
				holds[baseCount + holdIndex] = new System.Numerics.Vector3((float)hold.Z, (float)hold.Y - 0.04f, (float)hold.X);
			}
		}
		// Wraps, clasps and steady hold absolute weapon indices; LeftGrip and the hand bindings
		// read them.
		foreach (string grip in Guns.Foregrips)
		{
			wraps.Add(baseCount + Array.FindIndex(Guns.All, (g) => g.Name == grip));
		}
		foreach (string clasp in Guns.Clasps)
		{
			clasps.Add(baseCount + Array.FindIndex(Guns.All, (g) => g.Name == clasp));
		}
		foreach (string held in Guns.Steady)
		{
			steady.Add(baseCount + Array.FindIndex(Guns.All, (g) => g.Name == held));
		}
		// Only pairs whose gun and scope are both found are used. scopeArt maps the gun's scope
		// art names, under "scopes/" plus its animation bank, onto the scope weapon's names.
		foreach (var scope in Guns.Scopes)
		{
			int gunIndex = Array.FindIndex(Guns.All, (g) => g.Name == scope.Gun);
			int scopeIndex = Array.FindIndex(all, (WeaponSpec w) => w.Name == scope.Scope);
			if (gunIndex >= 0 && scopeIndex >= 0)
			{
				scopes[baseCount + gunIndex] = scopeIndex;
				string gunBank = "scopes/" + WeaponSpec.All[baseCount + gunIndex].AnimationBank;
				string scopeBank = "scopes/" + WeaponSpec.All[scopeIndex].AnimationBank;
				scopeArt[gunBank + "_154_0"] = scopeBank + "_154_0";
				scopeArt[gunBank + "_160_0_cutout"] = scopeBank + ((scopeIndex == 15) ? "_159_0" : "_160_0_cutout");
			}
		}
		nightScope = baseCount + Array.FindIndex(Guns.All, (g) => g.Name == "RPG-7 NVS");
		// Step order matters: Models indexes items[gun] directly, so Items must already have
		// created those entries. Step logs a failure and moves on to the next step.
		Step("item models", Items);
		Step("case artwork", Artwork);
		Step("rule patches", Patches);
		Step("RE5 inventory", SlotPatches);
		Step("grenade ammo", RoundPatches);
		Step("gun models", Models);
		Step("characters", Characters);
		Step("partner calls", CallPatches);
		Step("L.T.D. strike", StrikePatches);
		Step("gun loop sounds", LoopPatches);
		Step("burst animation", BurstPatches);
		Step("Stun Rod bat", BatPatches);
		Step("magazine grip", ClaspPatches);
		Step("Flamethrower burning and charging", FlamePatches);
		Step("partner inventory", TradePatches);
		Step("Longbow string", BowPatches);
		Step("Flamethrower tanks", TankPatches);
		Step("hand off the gun in a jump", JumpPatches);
		Step("empty RPG", RpgPatches);
		Step("Wesley's Moons gun unlocks", Plugin.MoonUnlocks.Install);
		Step("unlimited ammunition", Plugin.UnlimitedAmmo.Install);
		Step("Proximity Bomb refills", Plugin.BombRefill.Install);
		Step("re5 terminal command", Plugin.MoonUnlocks.InstallTerminal);
		Step("rocket launcher walk", delegate
		{
			// Install returns the motions it rewrote and those it left alone; a total below
			// Gait.Moves.Length means some were not found.
			var (mended, unchanged) = Re5.Gait.Install(Path.Combine(RE4Company.Plugin.AssetPath, "motions"));
			if (mended.Count > 0)
			{
				Logger.LogInfo("Rocket launcher " + string.Join(", ", mended) + " mended (the default walk, launcher held).");
			}
			if (unchanged.Count > 0)
			{
				Logger.LogInfo("Rocket launcher " + string.Join(", ", unchanged) + ": RE4Gameplay's own clip is no longer broken and is used as it is.");
			}
			if (mended.Count + unchanged.Count < Re5.Gait.Moves.Length)
			{
				Logger.LogWarning("Rocket launcher walk: some of RE4Gameplay's motions were not found where expected; those are left as they are.");
			}
		});
		Logger.LogInfo($"{Guns.All.Length} RE5 guns ready in RE4Gameplay {re4Version} (weapons {baseCount}-{all.Length - 1}).");
	}

	private string InstallFolder()
	{
		// Bind creates the config entry with an empty default the first time; Re5Folder.Archives
		// receives that empty value as is.
		return Config.Bind<string>("RE5", "InstallFolder", "", "Your Resident Evil 5 folder (the one containing nativePC_MT). Leave empty to look next to Lethal Company in the same Steam library.").Value;
	}

	private static Type Internal(string name)
	{
		// throwOnError turns a missing type into an exception instead of a null, so a caller
		// inside Step logs it.
		return typeof(WeaponSpec).Assembly.GetType("RE4Company." + name, throwOnError: true);
	}

	private void Step(string name, Action action)
	{
		try
		{
			action();
		}
		catch (Exception ex)
		{
			Logger.LogError($"RE5 {name} failed: {ex}");
		}
	}

	private static string Like(int gun)
	{
		// Gun is an index into Guns.All, not an absolute weapon index.
		return WeaponSpec.All[templates[gun]].Name;
	}

	private static void Items()
	{
		// The Get call runs before the private dictionary is read, so any loading it performs has
		// already happened; its result is unused.
		ItemCatalog.Get("Handgun");
		Dictionary<string, ItemModel> items = Traverse.Create(typeof(ItemCatalog)).Field<Dictionary<string, ItemModel>>("items").Value;
		for (int i = 0; i < Guns.All.Length; i++)
		{
			// A gun whose template has no item entry copies the Handgun entry instead.
			if (!items.TryGetValue(Like(i), out var like))
			{
				like = items["Handgun"];
			}
			items[Guns.All[i].Name] = new ItemModel
			{
				kind = Guns.All[i].Name,
				inventory = like.inventory,
				world = like.world,
				source = like.source,
				worldHeight = like.worldHeight
			};
		}
		// Grenade rounds and RPG rockets start as copies of the mine dart item; Models later swaps
		// in converted rocket files when they exist.
		ItemModel darts = items["Mine darts"];
		foreach (var ammo in Guns.Rounds)
		{
			items[ammo.Name] = new ItemModel
			{
				kind = ammo.Name,
				inventory = darts.inventory,
				world = darts.world,
				source = darts.source,
				worldHeight = darts.worldHeight
			};
		}
		items["RPG rockets"] = new ItemModel
		{
			kind = "RPG rockets",
			inventory = darts.inventory,
			world = darts.world,
			source = darts.source,
			worldHeight = darts.worldHeight
		};
	}

	private static void Artwork()
	{
		CaseArtwork.Get("Handgun");
		Dictionary<string, CaseArtworkEntry> entries = Traverse.Create(typeof(CaseArtwork)).Field<Dictionary<string, CaseArtworkEntry>>("entries").Value;
		for (int i = 0; i < Guns.All.Length; i++)
		{
			// Unlike Items, a gun whose template has no artwork gets no entry here.
			if (entries.TryGetValue(Like(i), out var like))
			{
				entries[Guns.All[i].Name] = new CaseArtworkEntry
				{
					kind = Guns.All[i].Name,
					file = like.file,
					width = like.width,
					height = like.height,
					pixelsPerCell = like.pixelsPerCell,
					padding = like.padding
				};
			}
		}
		// Without a mine dart entry there is nothing to copy, so the rounds and rockets get no
		// artwork.
		if (!entries.TryGetValue("Mine darts", out var darts))
		{
			return;
		}
		foreach (var ammo in Guns.Rounds)
		{
			entries[ammo.Name] = new CaseArtworkEntry
			{
				kind = ammo.Name,
				file = darts.file,
				width = darts.width,
				height = darts.height,
				pixelsPerCell = darts.pixelsPerCell,
				padding = darts.padding
			};
		}
		entries["RPG rockets"] = new CaseArtworkEntry
		{
			kind = "RPG rockets",
			file = darts.file,
			width = 2,
			height = 1,
			pixelsPerCell = darts.pixelsPerCell,
			padding = darts.padding
		};
	}

	private void Models()
	{
		// The converter asks for each gun's width and height by name through the callback, which
		// reads them from WeaponSpec.All.
		Dictionary<string, Re5.Converter.Files> gunFiles = Re5.Converter.Run(archives, cache, delegate(string name)
		{
			WeaponSpec spec = Array.Find(WeaponSpec.All, (WeaponSpec w) => w.Name == name);
			return (spec.Width, spec.Height);
		}, Logger.LogWarning);
		Dictionary<string, ItemModel> items = Traverse.Create(typeof(ItemCatalog)).Field<Dictionary<string, ItemModel>>("items").Value;
		Dictionary<string, CaseArtworkEntry> artwork = Traverse.Create(typeof(CaseArtwork)).Field<Dictionary<string, CaseArtworkEntry>>("entries").Value;
		for (int i = 0; i < Guns.All.Length; i++)
		{
			string gun = Guns.All[i].Name;
			// Guns that the converter did not produce keep the template model and artwork copied
			// earlier.
			if (!gunFiles.TryGetValue(gun, out var files))
			{
				continue;
			}
			WeaponSpec weaponSpec = WeaponSpec.All[baseCount + i];
			weaponSpec.Model = files.Model;
			weaponSpec.Icon = "re5arsenal/" + Guns.All[i].Id;
			weaponSpec.Sound = files.Sound;
			weaponSpec.ShotSound = 1;
			if (File.Exists(Re5.Converter.ReloadFile(files)))
			{
				reloadSounds.Add(baseCount + i);
			}
			if (gun != Guns.Bow.Gun)
			{
				// The Longbow is left out of tops; the sight pass below only touches weapons that
				// already have a top.
				tops[baseCount + i] = Re5.Converter.Top(files.Model + ".r4m");
			}
			foreach (var drop in Guns.AimDrops)
			{
				if (drop.Gun == gun)
				{
					aimDrops[baseCount + i] = new Vector2((float)drop.Down, (float)drop.Back);
				}
			}
			// This replaces the template paths on the entry that Items created for this gun.
			items[gun].world = files.Model;
			items[gun].inventory = files.Case;
			artwork[gun] = new CaseArtworkEntry
			{
				kind = gun,
				file = files.Icon,
				width = weaponSpec.Width,
				height = weaponSpec.Height,
				pixelsPerCell = Re5.Icon.PixelsPerCell,
				padding = Re5.Icon.Padding
			};
		}
		foreach (KeyValuePair<string, Re5.Converter.Files> box in Re5.Converter.Boxes(cache))
		{
			if (items.TryGetValue(box.Key, out var boxItem))
			{
				boxItem.world = box.Value.Model;
				boxItem.inventory = box.Value.Case;
				artwork[box.Key] = new CaseArtworkEntry
				{
					kind = box.Key,
					file = box.Value.Icon,
					width = 2,
					height = 1,
					pixelsPerCell = Re5.Icon.PixelsPerCell,
					padding = Re5.Icon.Padding
				};
			}
		}
		string rocket = Path.Combine(cache, "models", "rpgrocket");
		string rocketIcon = Path.Combine(cache, "icons", "rpgrocket_2x1.png");
		// All three files and the item entry must exist; otherwise the rockets keep the dart copy
		// made by Items.
		if (File.Exists(rocket + ".r4m") && File.Exists(rocket + "_case.r4m") && File.Exists(rocketIcon) && items.TryGetValue("RPG rockets", out var rockets))
		{
			rockets.world = rocket;
			rockets.inventory = rocket + "_case";
			artwork["RPG rockets"] = new CaseArtworkEntry
			{
				kind = "RPG rockets",
				file = rocketIcon,
				width = 2,
				height = 1,
				pixelsPerCell = Re5.Icon.PixelsPerCell,
				padding = Re5.Icon.Padding
			};
		}
		else
		{
			Logger.LogWarning("RPG rocket model or icon missing from the cache; RPG rockets look like mine darts.");
		}
		foreach (var sight in Guns.Sights)
		{
			int weapon = baseCount + Array.FindIndex(Guns.All, (g) => g.Name == sight.Gun);
			if (tops.ContainsKey(weapon))
			{
				// A sight overrides the top computed from the model, setting it SightClearance
				// below the sight height.
				tops[weapon] = (float)sight.Height - SightClearance;
				openings[weapon] = new Vector2((float)sight.HalfWide, (float)sight.HalfHigh);
				// z is the midpoint of Back and Front; 10 and 14 give 12.
				dots[weapon] = new Vector3((float)sight.Across, (float)sight.Height, (float)(sight.Back + sight.Front) / 2f);
			}
		}
		// Three cases: every gun converted; no install found; or some guns failed with the
		// archives present.
		string summary = ((gunFiles.Count == Guns.All.Length) ? "RE5 gun models, gunshots and inventory pictures in use." : ((archives == null) ? $"Resident Evil 5 not found; {Guns.All.Length - gunFiles.Count} guns use RE4 stand-ins. Set InstallFolder in this mod's config if it is installed." : $"{Guns.All.Length - gunFiles.Count} guns use RE4 stand-ins; see the warnings above."));
		Logger.LogInfo(summary);
	}

	private void Characters()
	{
		// Turns each convertible cast member into its RE5 body and records the grips, stature and
		// motions the runtime helpers need.
		Dictionary<string, Re5.Converter.Suit> cast = Re5.Converter.RunCast(archives, cache, Path.Combine(RE4Company.Plugin.AssetPath, "models"), Logger.LogWarning);
		int[][] waves = Traverse.Create(typeof(CharacterGrunts)).Field<int[][]>("waves").Value;
		Traverse<WeaponHandBinding[]> bindings = HandBindings();
		foreach (var member in Cast.All)
		{
			string who = member.Name;
			PlayableCharacter playableCharacter = Array.Find(PlayableCharacters.All, (PlayableCharacter x) => x.Name == who);
			if (playableCharacter == null)
			{
				continue;
			}
			if (!cast.TryGetValue(who, out var suit))
			{
				Logger.LogWarning(who + " looks like " + member.Like + " until the RE5 body can be converted.");
				continue;
			}
			// Stores the character's current Bank before it is replaced by suit.Voice below;
			// KeepMotions uses this stored bank for the rigs.
			motions[playableCharacter.Kind] = playableCharacter.Bank;
			foreach (var height in Cast.Heights)
			{
				if (height.Name == Cast.Person(who))
				{
					// Stature is relative to Cast.Leon; a height equal to Cast.Leon gives a scale
					// of 1.
					statures[playableCharacter.Kind] = (float)(height.Height / Cast.Leon);
				}
			}
			// The wrap grip falls back to the plain left hand and the clasp falls back to the
			// wrap, so each of the three slots always has a model.
			string wrap = File.Exists(suit.GripWrap + ".r4m") ? suit.GripWrap : suit.GripLeft;
			string clasp = File.Exists(suit.GripClasp + ".r4m") ? suit.GripClasp : wrap;
			weaponHands[playableCharacter.Kind] = (suit.GripRight, suit.GripLeft, wrap, clasp);
			leftHands[suit.Body] = new string[3] { suit.GripLeft, wrap, clasp };
			// Key becomes the body name here, the name leftHands and the hand swaps know the body by.
			playableCharacter.GetType().GetField("Key").SetValue(playableCharacter, suit.Body);
			// Fields are set through reflection on the character object rather than by assignment.
			playableCharacter.GetType().GetField("Parts").SetValue(playableCharacter, suit.Parts);
			playableCharacter.GetType().GetField("Bank").SetValue(playableCharacter, suit.Voice);
			waves[playableCharacter.Kind] = new int[2] { 1, 2 };
			LoadCalls(who, suit);
			WeaponHandBinding[] existing = bindings.Value;
			// One binding per weapon, using the position and rotation of the existing binding at
			// index 2. Steady weapons aim 10 units closer, at z 5 instead of 15.
			Func<int, WeaponHandBinding> selector = delegate(int i)
			{
				Vector3 aimPosition = new Vector3(-7f, 0f, 15f);
				Quaternion aimRotation = Quaternion.Euler(-3f, -90f, -4f);
				if (steady.Contains(i))
				{
					aimPosition.z -= 10f;
				}
				return new WeaponHandBinding
				{
					ScriptName = WeaponSpec.All[i].WeaponScript,
					BankName = playableCharacter.Bank,
					RightHandResource = suit.GripRight,
					LeftHandResource = suit.GripLeft,
					LocalPosition = existing[2].LocalPosition,
					LocalRotation = existing[2].LocalRotation,
					MobileLocalPosition = existing[2].LocalPosition,
					MobileLocalRotation = existing[2].LocalRotation,
					AimPosition = aimPosition,
					AimRotation = aimRotation
				};
			};
			// Appends WeaponSpec.All.Length bindings for each ready character. existing[2] stays
			// the same entry because new bindings only ever go on the end.
			bindings.Value = existing.Concat(Enumerable.Range(0, WeaponSpec.All.Length).Select(selector)).ToArray();
			Logger.LogInfo(string.Format("{0} ready (character {1}, RE5 body on {2}'s skeleton).", who, playableCharacter.Kind, member.Like));
		}
	}

	private static void OwnHeight(GameObject root)
	{
		// Applies the queued scale once and then removes it, so repeated calls do not compound. A
		// scale of 0.9 turns a position of (0, 2, 0) into (0, 1.8, 0).
		if (root != null && toResize.TryGetValue(root.GetInstanceID(), out var scale))
		{
			toResize.Remove(root.GetInstanceID());
			root.transform.localScale *= scale;
			root.transform.localPosition *= scale;
		}
	}

	/// <summary>
	/// Queues the character's stature for OwnHeight under the new object's instance id, then points
	/// every Re4Rig at the motion bank saved in Characters.
	/// </summary>
	private static void KeepMotions(PlayableCharacter character, GameObject __result)
	{
		if (statures.TryGetValue(character.Kind, out var stature))
		{
			toResize[__result.GetInstanceID()] = stature;
		}
		if (!motions.TryGetValue(character.Kind, out var bank))
		{
			return;
		}
		foreach (Re4Rig rig in __result.GetComponentsInChildren<Re4Rig>())
		{
			rig.MotionBank = bank;
		}
	}

	/// <summary>
	/// Saves a copy of Parts in everydayParts, then changes the array in place. Slot 1 becomes the
	/// right-hand grip model, and slot 2 becomes the left, wrap or clasp model chosen by LeftGrip
	/// for the current weapon; with no controller that is -1, which gives the plain left hand.
	/// </summary>
	private static void FirstPersonHands(PlayableCharacter who)
	{
		if (weaponHands.TryGetValue(who.Kind, out var hands))
		{
			everydayParts = (string[])who.Parts.Clone();
			firstPersonGrip = LeftGrip(Controller.Instance?.State.Weapon ?? -1);
			who.Parts[1] = hands.Right;
			who.Parts[2] = firstPersonGrip != 2 ? (firstPersonGrip == 1 ? hands.Wrap : hands.Left) : hands.Clasp;
		}
	}

	/// <summary>
	/// Clears firstPersonCharacter only when the player's character has RE5 hands and the held
	/// weapon now needs a different left grip from the one FirstPersonHands used.
	/// </summary>
	private static void RegripFirstPerson()
	{
		Controller controller = Controller.Instance;
		if (!(controller is null) && firstPersonCharacter != null && weaponHands.Count != 0)
		{
			PlayableCharacter playableCharacter = PlayableCharacters.For(Controller.Player);
			if (playableCharacter != null && weaponHands.ContainsKey(playableCharacter.Kind) && LeftGrip(controller.State.Weapon) != firstPersonGrip)
			{
				firstPersonCharacter.SetValue(null, "");
			}
		}
	}
}
