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
	private static void AddBarrels(int index, GameObject __result)
	{
		// Only the gatling gets barrels, and only once a model with at least one child exists;
		// after any failure, barrelsBroken stops every later attempt.
		if (barrelsBroken || index != gatling || __result == null || __result.transform.childCount == 0)
		{
			return;
		}
		string path = WeaponSpec.All[gatling].Model + "_barrel";
		// Without a converted barrel model, the gun keeps its own barrels and nothing spins.
		if (!File.Exists(path + ".r4m"))
		{
			return;
		}
		try
		{
			Transform gun = __result.transform.GetChild(0);
			GameObject barrels = (GameObject)model.Invoke(null, new object[] { path });
			// Prefers a skinned mesh and falls back to a plain one. With neither, the pivot sits
			// at the gun origin.
			Mesh mesh = barrels.GetComponentInChildren<SkinnedMeshRenderer>()?.sharedMesh ?? barrels.GetComponentInChildren<MeshFilter>()?.sharedMesh;
			Vector3 center = (mesh != null) ? mesh.bounds.center : Vector3.zero;
			Transform pivot = new GameObject("RE5 barrels").transform;
			pivot.SetParent(gun, false);
			// The pivot goes at the barrel centre in y and z, and the barrels are offset back by
			// the same amount. Turning the pivot about its local x axis then spins them on their
			// own axis without moving them.
			pivot.localPosition = new Vector3(0f, center.y, center.z);
			barrels.transform.SetParent(pivot, false);
			barrels.transform.localPosition = new Vector3(0f, -center.y, -center.z);
			// Drops entries whose gun was destroyed before adding the new one.
			spinners.RemoveAll((s) => s.Item1 == null);
			spinners.Add((__result, pivot, 0f));
		}
		catch (Exception ex)
		{
			barrelsBroken = true;
			// Invoke wraps the converter's exception, so the inner message is the useful one.
			log.LogWarning((object)("Gatling Gun barrels not added: " + (ex.InnerException ?? ex).Message));
		}
	}

	private static void SpinBarrels()
	{
		if (spinners.Count == 0 || StartOfRound.Instance == null)
		{
			return;
		}
		try
		{
			// Walks backwards so RemoveAt does not skip the next entry.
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
						// 9 is 3 squared, so any living, controlled player within 3 m who aims the
						// gatling spins every gatling near them.
						if (player != null && player.isPlayerControlled && !player.isPlayerDead && (player.transform.position - gun.transform.position).sqrMagnitude <= 9f)
						{
							ActorPose pose = Presentation.Get(player.actualClientId);
							firing |= pose.Armed && pose.Weapon == gatling && pose.Aiming;
						}
					}
					// Speed reaches BarrelTurns in max(CrouchBack, Guns.Gatling.Item2) seconds and
					// runs down at half that rate. With a divisor of 0.5, spin-up takes 0.5 s and
					// spin-down 1 s.
					float rate = BarrelTurns / Mathf.Max(CrouchBack, Guns.Gatling.Item2);
					speed = Mathf.MoveTowards(speed, firing ? BarrelTurns : 0f, rate * (firing ? 1f : 0.5f) * Time.deltaTime);
					pivot.Rotate(Vector3.right, speed * Time.deltaTime, Space.Self);
					// The tuple is a copy, so the new speed has to be written back.
					spinners[i] = (gun, pivot, speed);
				}
			}
		}
		catch (Exception ex)
		{
			// One failure stops all spinning rather than logging every frame.
			spinners.Clear();
			log.LogWarning((object)("Gatling Gun barrels stopped: " + ex.Message));
		}
	}

	/// <summary>
	/// 2 means magazine clasp, 1 foregrip wrap, 0 plain left hand. Clasp wins if a gun is in both
	/// sets.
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
		// Set first, because the static hooks log through it.
		log = Logger;
		if (!RE4Company.Plugin.Active)
		{
			Logger.LogError((object)"RE4Gameplay did not start; RE5 guns not set up.");
			return;
		}
		string text = Chainloader.PluginInfos[Re4Id].Metadata.Version.ToString();
		if (text != BuiltFor)
		{
			Logger.LogWarning((object)("Built for RE4Gameplay 0.35.1, found " + text + ". RE5 guns may misbehave."));
		}
		cache = Path.Combine(Paths.CachePath, "RE5Gameplay");
		try
		{
			// Unpacks the bundled archive before Repath, so the paths it fixes include the
			// unpacked files.
			if (Bundle.Unpack(Path.Combine(Path.GetDirectoryName(((BaseUnityPlugin)this).Info.Location), "RE5Gameplay.assets"), cache))
			{
				Logger.LogInfo((object)"RE5 models and sounds unpacked from RE5Gameplay.assets.");
			}
		}
		catch (Exception ex)
		{
			Logger.LogWarning((object)("RE5Gameplay.assets could not be unpacked; looking for an installed Resident Evil 5 instead: " + ex.Message));
		}
		try
		{
			int num = Re5.Converter.Repath(cache);
			if (num > 0)
			{
				Logger.LogWarning((object)$"{num} RE5 model files named textures in another folder (a moved or copied cache); pointed at this one's.");
			}
		}
		catch (Exception ex2)
		{
			Logger.LogWarning((object)("RE5 texture paths not checked: " + ex2.Message));
		}
		archives = Re5Folder.Archives(InstallFolder(), Paths.GameRootPath);
		List<int> list = Enumerable.Range(0, Cast.All.Length).Where((int m) => File.Exists(Path.Combine(cache, "models", Cast.All[m].Item4 + ".r4m")) || (archives != null && File.Exists(Path.Combine(archives, Cast.All[m].Item3 + ".arc")))).ToList();
		// If the first RE5 gun already has a WeaponSpec before Register, something else added it.
		// Registering again would duplicate it, so setup stops.
		if (Array.Exists(WeaponSpec.All, (WeaponSpec w) => w.Name == Guns.All[0].Item1))
		{
			Logger.LogError((object)"RE5 guns are already in RE4Gameplay's list: delete RE5Gameplay.Preload.dll (and RE5Gameplay.assets beside it) from BepInEx/patchers, left by an older RE5Gameplay.");
			return;
		}
		try
		{
			Register(((BaseUnityPlugin)this).Info.Metadata.Version.ToString(), list);
		}
		catch (Exception arg)
		{
			Logger.LogError((object)$"RE5 guns and characters could not be registered with RE4Gameplay: {arg}");
			return;
		}
		WeaponSpec[] all = WeaponSpec.All;
		// Every per-gun table below uses baseCount + i. That holds only if the RE5 guns sit back
		// to back in Guns.All order, which the next check enforces.
		baseCount = Array.FindIndex(all, (WeaponSpec w) => w.Addon != null && Tables.Ours(w.Addon.Id));
		if (baseCount < 0 || Enumerable.Range(0, Guns.All.Length).Any((int i) => baseCount + i >= all.Length || all[baseCount + i].Name != Guns.All[i].Item1))
		{
			Logger.LogError((object)"RE4Gameplay's weapon list does not hold the RE5 guns in one block; RE5 guns not set up.");
			return;
		}
		templates = Guns.All.Select((g) => Array.FindIndex(all, (WeaponSpec w) => w.Name == g.Item2)).ToArray();
		// Pose source per gun: the first matching entry in Guns.Poses, else the template.
		poses = Guns.All.Select((g, i) => Guns.Poses
			.Where((p) => p.Item1 == g.Item1)
			.Select((p) => Array.FindIndex(all, (WeaponSpec w) => w.Name == p.Item2))
			.DefaultIfEmpty(templates[i])
			.First()).ToArray();
		flame = baseCount + Array.FindIndex(Guns.All, (g) => g.Item1 == "Flamethrower");
		bomb = baseCount + Array.FindIndex(Guns.All, (g) => g.Item1 == Guns.Bomb.Item1);
		rod = baseCount + Array.FindIndex(Guns.All, (g) => g.Item1 == Guns.Rod.Item1);
		foreach (var hold in Guns.Holds)
		{
			int holdIndex = Array.FindIndex(Guns.All, (g) => g.Item1 == hold.Item1);
			if (holdIndex >= 0)
			{
				// The components are swapped: Item4 goes in x and Item2 in z. Height is lowered by
				// RingLift.
				holds[baseCount + holdIndex] = new System.Numerics.Vector3((float)hold.Item4, (float)hold.Item3 - RingLift, (float)hold.Item2);
			}
		}
		foreach (string grip in Guns.Foregrips)
		{
			wraps.Add(baseCount + Array.FindIndex(Guns.All, (g) => g.Item1 == grip));
		}
		foreach (string clasp in Guns.Clasps)
		{
			clasps.Add(baseCount + Array.FindIndex(Guns.All, (g) => g.Item1 == clasp));
		}
		foreach (string held in Guns.Steady)
		{
			steady.Add(baseCount + Array.FindIndex(Guns.All, (g) => g.Item1 == held));
		}
		foreach (var scope in Guns.Scopes)
		{
			int gunIndex = Array.FindIndex(Guns.All, (g) => g.Item1 == scope.Item1);
			int scopeIndex = Array.FindIndex(all, (WeaponSpec w) => w.Name == scope.Item2);
			if (gunIndex >= 0 && scopeIndex >= 0)
			{
				scopes[baseCount + gunIndex] = scopeIndex;
				string bank = "scopes/" + WeaponSpec.All[baseCount + gunIndex].AnimationBank;
				string bank2 = "scopes/" + WeaponSpec.All[scopeIndex].AnimationBank;
				scopeArt[bank + "_154_0"] = bank2 + "_154_0";
				// Both artwork keys of the gun's bank point at the scope weapon's art.
				scopeArt[bank + "_160_0_cutout"] = bank2 + ((scopeIndex == 15) ? "_159_0" : "_160_0_cutout");
			}
		}
		nightScope = baseCount + Array.FindIndex(Guns.All, (g) => g.Item1 == "RPG-7 NVS");
		// Each Step catches and logs its own failure, so later steps still run. Items must precede
		// Models, which indexes the entries Items creates.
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
			var (mended, unchanged) = Re5.Gait.Install(Path.Combine(RE4Company.Plugin.AssetPath, "motions"));
			if (mended.Count > 0)
			{
				Logger.LogInfo((object)("Rocket launcher " + string.Join(", ", mended) + " mended (the default walk, launcher held)."));
			}
			if (unchanged.Count > 0)
			{
				Logger.LogInfo((object)("Rocket launcher " + string.Join(", ", unchanged) + ": RE4Gameplay's own clip is no longer broken and is used as it is."));
			}
			if (mended.Count + unchanged.Count < Re5.Gait.Moves.Length)
			{
				Logger.LogWarning((object)"Rocket launcher walk: some of RE4Gameplay's motions were not found where expected; those are left as they are.");
			}
		});
		Logger.LogInfo((object)$"{Guns.All.Length} RE5 guns ready in RE4Gameplay {text} (weapons {baseCount}-{all.Length - 1}).");
	}

	private string InstallFolder()
	{
		// Empty means search beside the game in the same Steam library.
		return ((BaseUnityPlugin)this).Config.Bind<string>("RE5", "InstallFolder", "", "Your Resident Evil 5 folder (the one containing nativePC_MT). Leave empty to look next to Lethal Company in the same Steam library.").Value;
	}

	private static Type Internal(string name)
	{
		// Throws when the type is absent instead of returning null.
		return typeof(WeaponSpec).Assembly.GetType("RE4Company." + name, throwOnError: true);
	}

	private void Step(string name, Action action)
	{
		try
		{
			action();
		}
		catch (Exception arg)
		{
			Logger.LogError((object)$"RE5 {name} failed: {arg}");
		}
	}

	private static string Like(int gun)
	{
		return WeaponSpec.All[templates[gun]].Name;
	}

	private static void Items()
	{
		// Touches the catalog before its private items table is read; the result is unused.
		ItemCatalog.Get("Handgun");
		Dictionary<string, ItemModel> dictionary = Traverse.Create(typeof(ItemCatalog)).Field<Dictionary<string, ItemModel>>("items").Value;
		for (int i = 0; i < Guns.All.Length; i++)
		{
			if (!dictionary.TryGetValue(Like(i), out var itemModel2))
			{
				// A gun whose template has no item model borrows the Handgun's.
				itemModel2 = dictionary["Handgun"];
			}
			dictionary[Guns.All[i].Item1] = new ItemModel
			{
				kind = Guns.All[i].Item1,
				inventory = itemModel2.inventory,
				world = itemModel2.world,
				source = itemModel2.source,
				worldHeight = itemModel2.worldHeight
			};
		}
		// Throws if "Mine darts" is absent. Artwork skips in that case instead.
		ItemModel itemModel3 = dictionary["Mine darts"];
		foreach (var tuple in Guns.Rounds)
		{
			dictionary[tuple.Item1] = new ItemModel
			{
				kind = tuple.Item1,
				inventory = itemModel3.inventory,
				world = itemModel3.world,
				source = itemModel3.source,
				worldHeight = itemModel3.worldHeight
			};
		}
		dictionary["RPG rockets"] = new ItemModel
		{
			kind = "RPG rockets",
			inventory = itemModel3.inventory,
			world = itemModel3.world,
			source = itemModel3.source,
			worldHeight = itemModel3.worldHeight
		};
	}

	private static void Artwork()
	{
		CaseArtwork.Get("Handgun");
		Dictionary<string, CaseArtworkEntry> dictionary = Traverse.Create(typeof(CaseArtwork)).Field<Dictionary<string, CaseArtworkEntry>>("entries").Value;
		for (int i = 0; i < Guns.All.Length; i++)
		{
			if (dictionary.TryGetValue(Like(i), out var value))
			{
				dictionary[Guns.All[i].Item1] = new CaseArtworkEntry
				{
					kind = Guns.All[i].Item1,
					file = value.file,
					width = value.width,
					height = value.height,
					pixelsPerCell = value.pixelsPerCell,
					padding = value.padding
				};
			}
		}
		if (!dictionary.TryGetValue("Mine darts", out var value2))
		{
			return;
		}
		foreach (var tuple in Guns.Rounds)
		{
			dictionary[tuple.Item1] = new CaseArtworkEntry
			{
				kind = tuple.Item1,
				file = value2.file,
				width = value2.width,
				height = value2.height,
				pixelsPerCell = value2.pixelsPerCell,
				padding = value2.padding
			};
		}
		// Rockets take a 2x1 case slot, unlike the round boxes.
		dictionary["RPG rockets"] = new CaseArtworkEntry
		{
			kind = "RPG rockets",
			file = value2.file,
			width = 2,
			height = 1,
			pixelsPerCell = value2.pixelsPerCell,
			padding = value2.padding
		};
	}

	private void Models()
	{
		Dictionary<string, Re5.Converter.Files> gunFiles = Re5.Converter.Run(archives, cache, delegate(string name)
		{
			// Converted icons are sized to the gun's case cells.
			WeaponSpec spec = Array.Find(WeaponSpec.All, (WeaponSpec w) => w.Name == name);
			return (spec.Width, spec.Height);
		}, Logger.LogWarning);
		Dictionary<string, ItemModel> dictionary = Traverse.Create(typeof(ItemCatalog)).Field<Dictionary<string, ItemModel>>("items").Value;
		Dictionary<string, CaseArtworkEntry> dictionary2 = Traverse.Create(typeof(CaseArtwork)).Field<Dictionary<string, CaseArtworkEntry>>("entries").Value;
		for (int num = 0; num < Guns.All.Length; num++)
		{
			string name2 = Guns.All[num].Item1;
			if (!gunFiles.TryGetValue(name2, out var value))
			{
				// Guns the converter did not produce keep their template model, icon and sound.
				continue;
			}
			WeaponSpec weaponSpec = WeaponSpec.All[baseCount + num];
			weaponSpec.Model = value.Model;
			weaponSpec.Icon = "re5arsenal/" + Guns.All[num].Item5;
			weaponSpec.Sound = value.Sound;
			weaponSpec.ShotSound = 1;
			if (File.Exists(Re5.Converter.ReloadFile(value)))
			{
				reloadSounds.Add(baseCount + num);
			}
			// The bow gets no top height.
			if (name2 != Guns.Bow.Item1)
			{
				tops[baseCount + num] = Re5.Converter.Top(value.Model + ".r4m");
			}
			foreach (var tuple in Guns.AimDrops)
			{
				if (tuple.Item1 == name2)
				{
					aimDrops[baseCount + num] = new Vector2((float)tuple.Item2, (float)tuple.Item3);
				}
			}
			// Needs the entry Items created for this gun.
			dictionary[name2].world = value.Model;
			dictionary[name2].inventory = value.Case;
			dictionary2[name2] = new CaseArtworkEntry
			{
				kind = name2,
				file = value.Icon,
				width = weaponSpec.Width,
				height = weaponSpec.Height,
				pixelsPerCell = 96,
				padding = 2
			};
		}
		foreach (KeyValuePair<string, Re5.Converter.Files> item in Re5.Converter.Boxes(cache))
		{
			if (dictionary.TryGetValue(item.Key, out var value2))
			{
				value2.world = item.Value.Model;
				value2.inventory = item.Value.Case;
				dictionary2[item.Key] = new CaseArtworkEntry
				{
					kind = item.Key,
					file = item.Value.Icon,
					width = 2,
					height = 1,
					pixelsPerCell = 96,
					padding = 2
				};
			}
		}
		string text = Path.Combine(cache, "models", "rpgrocket");
		string text2 = Path.Combine(cache, "icons", "rpgrocket_2x1.png");
		if (File.Exists(text + ".r4m") && File.Exists(text + "_case.r4m") && File.Exists(text2) && dictionary.TryGetValue("RPG rockets", out var value3))
		{
			value3.world = text;
			value3.inventory = text + "_case";
			dictionary2["RPG rockets"] = new CaseArtworkEntry
			{
				kind = "RPG rockets",
				file = text2,
				width = 2,
				height = 1,
				pixelsPerCell = 96,
				padding = 2
			};
		}
		else
		{
			Logger.LogWarning((object)"RPG rocket model or icon missing from the cache; RPG rockets look like mine darts.");
		}
		foreach (var tuple2 in Guns.Sights)
		{
			int num4 = baseCount + Array.FindIndex(Guns.All, (g) => g.Item1 == tuple2.Item1);
			// Sights apply only to guns that got a converted model and therefore a top.
			if (tops.ContainsKey(num4))
			{
				tops[num4] = (float)tuple2.Item5 - SightClearance;
				openings[num4] = new Vector2((float)tuple2.Item6, (float)tuple2.Item7);
				// z is the midpoint of Item2 and Item3; 10 and 14 give 12.
				dots[num4] = new Vector3((float)tuple2.Item4, (float)tuple2.Item5, (float)(tuple2.Item2 + tuple2.Item3) / 2f);
			}
		}
		string text3 = ((gunFiles.Count == Guns.All.Length) ? "RE5 gun models, gunshots and inventory pictures in use." : ((archives == null) ? $"Resident Evil 5 not found; {Guns.All.Length - gunFiles.Count} guns use RE4 stand-ins. Set InstallFolder in this mod's config if it is installed." : $"{Guns.All.Length - gunFiles.Count} guns use RE4 stand-ins; see the warnings above."));
		Logger.LogInfo((object)text3);
	}

	private void Characters()
	{
		Dictionary<string, Re5.Converter.Suit> cast = Re5.Converter.RunCast(archives, cache, Path.Combine(RE4Company.Plugin.AssetPath, "models"), Logger.LogWarning);
		int[][] value = Traverse.Create(typeof(CharacterGrunts)).Field<int[][]>("waves").Value;
		Traverse<WeaponHandBinding[]> bindings = HandBindings();
		foreach (var member in Cast.All)
		{
			string who = member.Item1;
			PlayableCharacter playableCharacter = Array.Find(PlayableCharacters.All, (PlayableCharacter x) => x.Name == who);
			if (playableCharacter == null)
			{
				continue;
			}
			if (!cast.TryGetValue(who, out var value2))
			{
				Logger.LogWarning((object)(who + " looks like " + member.Item2 + " until the RE5 body can be converted."));
				continue;
			}
			// Records the bank before it is replaced by the voice below. KeepMotions puts it back
			// on the rigs.
			motions[playableCharacter.Kind] = playableCharacter.Bank;
			foreach (var tuple in Cast.Heights)
			{
				if (tuple.Item1 == Cast.Person(who))
				{
					// Height over 180: a 190 entry scales by about 1.056.
					statures[playableCharacter.Kind] = (float)(tuple.Item2 / 180.0);
				}
			}
			// Missing wrap or clasp grips fall back, clasp to wrap and wrap to the left grip.
			string text = (File.Exists(value2.GripWrap + ".r4m") ? value2.GripWrap : value2.GripLeft);
			string clasp = (File.Exists(value2.GripClasp + ".r4m") ? value2.GripClasp : text);
			weaponHands[playableCharacter.Kind] = (value2.GripRight, value2.GripLeft, text, clasp);
			leftHands[value2.Body] = new string[3] { value2.GripLeft, text, clasp };
			// Key becomes the body name here, the name leftHands and the hand swaps know the body by.
			playableCharacter.GetType().GetField("Key").SetValue(playableCharacter, value2.Body);
			playableCharacter.GetType().GetField("Parts").SetValue(playableCharacter, value2.Parts);
			playableCharacter.GetType().GetField("Bank").SetValue(playableCharacter, value2.Voice);
			value[playableCharacter.Kind] = new int[2] { 1, 2 };
			LoadCalls(who, value2);
			WeaponHandBinding[] value3 = bindings.Value;
			IEnumerable<WeaponHandBinding> first = value3;
			IEnumerable<int> obj = Enumerable.Range(0, WeaponSpec.All.Length);
			// Adds one binding per weapon for this character's bank. It copies the hand placement
			// of binding 2, so at least three bindings must exist.
			Func<int, WeaponHandBinding> selector = delegate(int i)
			{
				Vector3 aimPosition = new Vector3(-7f, 0f, 15f);
				Quaternion aimRotation = Quaternion.Euler(-3f, -90f, -4f);
				if (steady.Contains(i))
				{
					// Steady guns sit 10 closer when aimed, z 15 becoming 5.
					aimPosition.z -= 10f;
				}
				return new WeaponHandBinding
				{
					ScriptName = WeaponSpec.All[i].WeaponScript,
					BankName = playableCharacter.Bank,
					RightHandResource = value2.GripRight,
					LeftHandResource = value2.GripLeft,
					LocalPosition = value3[2].LocalPosition,
					LocalRotation = value3[2].LocalRotation,
					MobileLocalPosition = value3[2].LocalPosition,
					MobileLocalRotation = value3[2].LocalRotation,
					AimPosition = aimPosition,
					AimRotation = aimRotation
				};
			};
			bindings.Value = first.Concat(obj.Select(selector)).ToArray();
			Logger.LogInfo((object)string.Format("{0} ready (character {1}, RE5 body on {2}'s skeleton).", who, playableCharacter.Kind, member.Item2));
		}
	}

	private static void OwnHeight(GameObject root)
	{
		if (root != null && toResize.TryGetValue(root.GetInstanceID(), out var value))
		{
			// Removed first, so a root is scaled once even if the hook runs again.
			toResize.Remove(root.GetInstanceID());
			root.transform.localScale *= value;
			root.transform.localPosition *= value;
		}
	}

	private static void KeepMotions(PlayableCharacter character, GameObject __result)
	{
		if (statures.TryGetValue(character.Kind, out var value))
		{
			toResize[__result.GetInstanceID()] = value;
		}
		if (!motions.TryGetValue(character.Kind, out var value2))
		{
			return;
		}
		Re4Rig[] componentsInChildren = __result.GetComponentsInChildren<Re4Rig>();
		foreach (Re4Rig val in componentsInChildren)
		{
			val.MotionBank = value2;
		}
	}

	private static void FirstPersonHands(PlayableCharacter who)
	{
		if (weaponHands.TryGetValue(who.Kind, out var value))
		{
			// Copy of the parts as they were before the hands are swapped below.
			everydayParts = (string[])who.Parts.Clone();
			// With no controller, weapon -1 gives the plain left grip.
			firstPersonGrip = LeftGrip(Controller.Instance?.State.Weapon ?? (-1));
			who.Parts[1] = value.Item1;
			who.Parts[2] = ((firstPersonGrip != 2) ? ((firstPersonGrip == 1) ? value.Item3 : value.Item2) : value.Item4);
		}
	}

	private static void RegripFirstPerson()
	{
		Controller instance = Controller.Instance;
		if (!(instance is null) && firstPersonCharacter != null && weaponHands.Count != 0)
		{
			PlayableCharacter playableCharacter = PlayableCharacters.For(Controller.Player);
			if (playableCharacter != null && weaponHands.ContainsKey(playableCharacter.Kind) && LeftGrip(instance.State.Weapon) != firstPersonGrip)
			{
				firstPersonCharacter.SetValue(null, "");
			}
		}
	}
}
