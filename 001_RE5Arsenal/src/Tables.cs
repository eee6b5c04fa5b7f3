namespace RE5Arsenal;
using BepInEx;
using BepInEx.Configuration;
using Mono.Cecil;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// <summary>The weapon-stat arithmetic for RE5Arsenal, and the growth of RE4Gameplay's
///	per-weapon tables by the new guns.</summary>
public static class Tables
{
	/// <summary>The tuning tables RetailTune keeps per weapon.</summary>
	private static readonly string[] Tunes =
	[
		"Maximum", "Capacity", "Power", "Interval", "Reload",
		"PowerPrice", "SpeedPrice", "ReloadPrice", "CapacityPrice", "Far"
	];

	/// <summary>Every array RE4Gameplay keeps per weapon, by type and field.</summary>
	private static readonly (string Type, string Field)[] Names =
		new (string, string)[]
		{
			("WeaponSpec",    "All"),
			("WeaponRigRules", "Banks"),
			("WeaponRigRules", "Parents"),
			("OriginalShop",  "Purchase"),
			("OriginalShop",  "Power"),
			("OriginalShop",  "Capacity"),
			("HeldWeaponRules", "lengths"),
			("ShopRules",     "prices"),
		}.Concat(Tunes.Select(f => ("RetailTune", f))).ToArray();

	/// <summary>Turns one copied weapon's tuning table into its new shape. Untuned, Maximum
	///	becomes 1, Capacity the clip size, Interval and Reload the gun's seconds at 30 frames
	///	per second, Power and Far 1.0 and every other table 0. Tuned, Capacity, Interval and
	///	Reload are scaled relative to the table's first entry.</summary>
	/// <param name="table">Which tuning table.</param>
	/// <param name="copied">The table of the weapon copied.</param>
	/// <param name="tuned">Whether the copied table is scaled rather than replaced.</param>
	/// <param name="capacity">The clip size, in rounds.</param>
	/// <param name="interval">The gun's seconds between shots.</param>
	/// <param name="reload">The gun's seconds to reload.</param>
	public static Array Tune(
		string  table,
		Array   copied,
		bool    tuned,
		int     capacity,
		float   interval,
		float   reload)
	{
		// Shallow clone. Entries not set below keep the copied values.
		var to = (Array) copied.Clone();
		var first = 0d;

		if (copied.Length > 0)
		{
			first = Convert.ToDouble(copied.GetValue(0));
		}

		for (var k = 0; k < copied.Length; k++)
		{
			if (table == "Maximum")
			{
				if (!tuned)
				{
					to.SetValue(1, k);
				}
			}
			else if (table == "Capacity")
			{
				var c = (int) copied.GetValue(k);
				// Tuned entries keep the copied curve's shape, scaled so the first entry becomes
				// the clip size. For example, first 10, entry 15 and clip 20 give 30. Entries of
				// zero or less, entries of 0x8000 or more, and all entries when the first is zero
				// or less are kept as they are. A scaled entry never drops below 1.
				to.SetValue(!tuned
						? capacity
						: c <= 0 || c >= 0x8000 || first <= 0
								? c
								: Math.Max(1, (int) Math.Round(c * capacity / first)),
					k);
			}
			else if (table == "Interval" || table == "Reload")
			{
				// Seconds become frames at 30 per second, so 0.25 s gives 7.5. Tuned, an entry of
				// 20 with a first entry of 10 becomes 15. The unboxing cast needs the table to
				// hold doubles.
				var frames = (table == "Interval" ? interval : reload) * 30.0;
				to.SetValue(!tuned || first <= 0
						? frames
						: (double) copied.GetValue(k) * frames / first,
					k);
			}
			else if (table == "Power" || table == "Far")
			{
				if (!tuned)
				{
					to.SetValue(1.0, k);
				}
			}
			else if (!tuned)
			{
				to.SetValue(0, k);
			}
		}

		return to;
	}

	/// <summary>How many rows RE4Gameplay's weapon table has, read from that assembly.</summary>
	public static int Rows(Assembly re4) =>
		((Array) re4.GetType("RE4Company.WeaponSpec", true)
			.GetField("All")!.GetValue(null))!.Length;

	/// <summary>A weapon's score: power times pellets times burst, times the square root of
	///	bursts per clip over the interval.</summary>
	public static double Score(int power, int pellets, int burst, int capacity, float interval)
	{
		burst = Math.Max(1, burst);
		var rate = Math.Max(1.0, (double) capacity / burst);
		// Pellets and burst count as at least 1, bursts per clip as at least 1, and the interval
		// as at least 0.05. For example, power 100, one pellet, burst 1, clip 10 and interval 0.5
		// give 100·√20 ≈ 447.
		return (double) power * Math.Max(1, pellets) * burst * Math.Sqrt(rate / Math.Max(0.05f, interval));
	}

	/// <summary>The square root of the base price times the score ratio raised to the
	///	steepness times the curve, rounded to the nearest 500.</summary>
	public static int Price(int basePrice, double score, double baseScore,
		double steepness, double curve) =>
			(int) (Math.Round(
					Math.Sqrt(basePrice * Math.Pow(score / baseScore, steepness) * curve) / 500.0,
					MidpointRounding.AwayFromZero)
				* 500);

	/// <summary>The price a least-squares fit in logs over the same-ammo samples gives at
	///	<paramref name="score"/>, for the given slope.</summary>
	public static double Curve(IEnumerable<(double, int)> sameAmmo, double steepness, double score)
	{
		var points = sameAmmo
			.Where(p => p.Item2 > 0 && p.Item1 > 0)
			.Select(p => (Math.Log(p.Item1), Math.Log(p.Item2)))
			.ToArray();

		// With no positive sample, Average throws InvalidOperationException.
		return Math.Exp(points.Average(p => p.Item2) +
			steepness * (Math.Log(score) - points.Average(p => p.Item1)));
	}

	/// <summary>How steeply price rises with score among the same-ammo samples, as the slope
	///	of log price against log score, kept between 0.5 and 3; 1 when there are too few
	///	samples or no spread in score.</summary>
	public static double Steepness(IEnumerable<(double, int)> sameAmmo)
	{
		var points = sameAmmo
			.Where(p => p.Item2 > 0 && p.Item1 > 0)
			.Select(p => (Math.Log(p.Item1), Math.Log(p.Item2)))
			.ToArray();

		if (points.Length < 2)
		{
			return 1;
		}

		var mx = points.Average(p => p.Item1);
		var my = points.Average(p => p.Item2);
		var ss = points.Sum(p => (p.Item1 - mx) * (p.Item1 - mx));

		// A near-zero score spread leaves the slope undefined, so it falls back to 1.
		return ss < 1e-6
			? 1
			: Math.Min(3, Math.Max(0.5, points.Sum(p => (p.Item1 - mx) * (p.Item2 - my)) / ss));
	}

	/// <summary>Grows each per-weapon array by <see cref="Guns.All"/>'s rows and returns, for
	///	each array's field, its old and its new value. Each new row copies its selected weapon,
	///	takes its rig rows from its pose weapon when it has one, and gets its own price and
	///	tuning.</summary>
	public static List<(FieldInfo, Array, Array)> Plan(Assembly re4, ISet<string>? detected)
	{
		var expected = Names.Select(t => "RE4Company." + t.Type + "." + t.Field).ToArray();

		if (detected is not null && !detected.SetEquals(expected))
		{
			throw new InvalidOperationException("RE4Gameplay's per-weapon tables changed (new: " +
				string.Join(", ", detected.Except(expected)) + "; gone: " +
				string.Join(", ", expected.Except(detected)) +
				"). This add-on needs an update for this RE4Gameplay version");
		}

		var spec = re4.GetType("RE4Company.WeaponSpec", true)!;
		var name = Reflect(spec, "Name");
		var capacityField = Reflect(spec, "Capacity");
		var powerField = Reflect(spec, "Power");
		var priceField = Reflect(spec, "Price");
		var pelletsField = Reflect(spec, "Pellets"); var burstField = Reflect(spec, "Burst");
		var intervalField = Reflect(spec, "Interval");
		var ammo = Reflect(spec, "Ammo");
		var infinite = Reflect(spec, "Infinite");
		var widthField = Reflect(spec, "Width");
		var heightField = Reflect(spec, "Height");

		var fields = Names.ToDictionary(t => t.Type + "." + t.Field,
			t => re4.GetType("RE4Company." + t.Type, true)!
				.GetField(t.Field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
				?? throw new MissingFieldException(t.Type, t.Field));

		var old = fields.ToDictionary(f => f.Key, f => (Array) f.Value.GetValue(null)!);
		var all = old["WeaponSpec.All"];
		var tunable = re4.GetType("RE4Company.WeaponTunes", true)!.GetMethod("Tunable")
			?? throw new MissingMethodException("WeaponTunes", "Tunable");
		var reloadField = Reflect(spec, "Reload");
		var n = all.Length;

		// Rows are matched by index across every table, so every table must be as long as All.
		foreach (var (table, values) in old)
		{
			if (values.Length != n)
			{
				throw new InvalidOperationException($"{table} has {values.Length} rows, expected {n}");
			}
		}

		double GunScore(object w, int power, int capacity) =>
			Score(power, (int) pelletsField.GetValue(w)!, (int) burstField.GetValue(w)!,
				capacity, (float) intervalField.GetValue(w)!);

		double OwnScore(object w) =>
			GunScore(w, (int) powerField.GetValue(w)!, (int) capacityField.GetValue(w)!);

		// A shop price of zero or less falls back to the original purchase price.
		int BasePrice(int index) =>
			(int) old["ShopRules.prices"].GetValue(index)! <= 0
				? (int) old["OriginalShop.Purchase"].GetValue(index)!
				: (int) old["ShopRules.prices"].GetValue(index)!;

		var names = all.Cast<object>().Select(w => (string) name.GetValue(w)!).ToArray();

		(string Name, string Selector, int Capacity, int Power, string Model, int Width, int Height)[] gs
			= Guns.All;

		// This stops the tables from being grown twice.
		if (gs.Any(g => names.Contains(g.Name)))
		{
			throw new InvalidOperationException("RE5 guns are already installed");
		}

		// MemberwiseClone gives a shallow copy, so reference fields stay shared with the copied
		// weapon.
		var clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance)!;

		var grown = old.ToDictionary(t => t.Key, t => Array.CreateInstance(t.Value.GetType().GetElementType()!, n + gs.Length));

		foreach (var (keyName, arr) in old)
		{
			// Old rows keep their indexes. New guns follow at n + k in Guns.All order.
			Array.Copy(arr, grown[keyName], n);
		}

		for (var k = 0; k < gs.Length; k++)
		{
			var gun = gs[k];
			var i = Array.IndexOf(names, gun.Selector);

			if (i < 0)
			{
				throw new InvalidOperationException("RE4Gameplay has no weapon named " + gun.Selector);
			}

			// The whole copied row comes first. Rig, spec, price and tuning are then overwritten.
			foreach (var (table, values) in old)
			{
				grown[table].SetValue(values.GetValue(i), n + k);
			}

			//	the weapon whose rig and motion this gun borrows, if not the one it copies
			var pose = Guns.Poses.Where(p => p.Gun == gun.Name).Select(p => p.Type).FirstOrDefault();

			var poseIndex = pose == null ? i : Array.IndexOf(names, pose);

			if (poseIndex < 0)
			{
				throw new InvalidOperationException("RE4Gameplay has no weapon named " + pose);
			}

			foreach (var rig in new[] { "WeaponRigRules.Banks", "WeaponRigRules.Parents", "HeldWeaponRules.lengths" })
			{
				grown[rig].SetValue(old[rig].GetValue(poseIndex), n + k);
			}

			var copied = all.GetValue(i)!;
			var copiedAmmo = (string) ammo.GetValue(copied)!;

			// Only finite-ammo weapons sharing the copied weapon's ammo are included, the copied
			// weapon among them.
			var sameAmmo = Enumerable.Range(0, n)
				.Where(j => !(bool) infinite.GetValue(all.GetValue(j))!
					&& (string) ammo.GetValue(all.GetValue(j))! == copiedAmmo)
				.Select(j => (OwnScore(all.GetValue(j)!), BasePrice(j)))
				.ToArray();

			double steepness = Tables.Steepness(sameAmmo);

			double score = GunScore(copied, gun.Power, gun.Capacity);

			var listed = Guns.Prices.Where(p => p.Gun == gun.Name).Select(p => p.Price).DefaultIfEmpty(-1).First();

			// M92F is always free. A listed price of 0 or more wins, because -1 marks none. A
			// weapon with infinite ammo keeps its base price.
			var price = gun.Name == "M92F" ? 0 :
				listed >= 0
					? listed
					: (bool) infinite.GetValue(copied)!
						? BasePrice(i)
						: Tables.Price(BasePrice(i),
								score,
								OwnScore(copied),
								steepness,
								Tables.Curve(sameAmmo, steepness, score));

			var copy = clone.Invoke(copied, null)!;

			name.SetValue(copy, gun.Name);
			capacityField.SetValue(copy, gun.Capacity);
			powerField.SetValue(copy, gun.Power);
			priceField.SetValue(copy, price);

			// A width of zero or less keeps the copied weapon's width and height.
			if (gun.Width > 0)
			{
				widthField.SetValue(copy, gun.Width);
				heightField.SetValue(copy, gun.Height);
			}

			Reflect(spec, "Motion").SetValue(copy, Reflect(spec, "Motion").GetValue(all.GetValue(poseIndex)));

			// Changes run after the name, clip, power and price are set, so they can override
			// them. The tuning below reads clip, interval, reload and Infinite from the copy, so
			// changes reach it too.
			foreach (var (changed, field, value) in Guns.Changes)
			{
				if (changed == gun.Name)
				{
					Reflect(spec, field).SetValue(copy, value);
				}
			}

			grown["WeaponSpec.All"].SetValue(copy, n + k);

			grown["ShopRules.prices"].SetValue(price, n + k);

			var scales = (bool) tunable.Invoke(null, new object[] { i })! && !(bool) infinite.GetValue(copy)!;

			foreach (var key in Tunes)
			{
				grown["RetailTune." + key].SetValue(Tune(key,
					(Array) old["RetailTune." + key].GetValue(i)!,
					scales,
					(int) capacityField.GetValue(copy)!,
					(float) intervalField.GetValue(copy)!,
					(float) reloadField.GetValue(copy)!),
				n + k);
			}
		}

		// Names order, which is also the order Apply writes and rolls back.
		return Names
			.Select(t => t.Type + "." + t.Field)
			.Select(key => (fields[key], old[key], grown[key]))
			.ToList();
	}

	/// <summary>Writes each planned array. If one fails, those already written get their old
	///	value back and the failure is rethrown.</summary>
	public static void Apply(List<(FieldInfo, Array, Array)> plan)
	{
		var done = 0;

		try
		{
			foreach (var (field, _, grown) in plan)
			{
				field.SetValue(null, grown);
				done++;
			}
		}
		catch
		{
			// Post-decrement restores indexes done-1 down to 0 in reverse. The field whose write
			// failed was never counted, so it is not touched.
			while (done-- > 0)
			{
				plan[done].Item1.SetValue(null, plan[done].Item2);
			}
			throw;
		}
	}

	private static FieldInfo Reflect(Type spec, string field) =>
		spec.GetField(field) ?? throw new MissingFieldException(spec.Name, field);
}
