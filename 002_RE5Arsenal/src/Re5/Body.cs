using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RE5Arsenal.Re5;

//The wielder's body, converted from RE5's skeleton to an RE4 model
public static class Body
{
	//RE5 bone to the RE4 body bone that carries it
	private static readonly Dictionary<int, int> carriers = new()
	{
		[0] = 0, [1] = 1, [2] = 2, [3] = 3, [4] = 4, [5] = 5, [6] = 7, [7] = 8,
		[8] = 10, [9] = 10, [10] = 11, [11] = 13, [12] = 14, [13] = 16, [14] = 16,
		[15] = 17, [16] = 18, [17] = 19, [18] = 20, [19] = 21, [20] = 22, [21] = 23,
		[22] = 24, [23] = 25,
	};

	//Joints that have to meet: RE4 bone, then the RE5 bone matched to it
	private static readonly (int Ours, int Its)[] joints =
	[
		(0, 0), (1, 1), (3, 3), (4, 4), (5, 5), (7, 6), (8, 7), (10, 8),
		(11, 10), (13, 11), (14, 12), (16, 13), (17, 15), (18, 16), (19, 17), (20, 18),
		(22, 20), (23, 21), (24, 22),
	];

	//The RE4 body (r4m), the skeleton the bone offsets are taken against
	private static Dictionary<int, double[]> Skeleton(byte[] r4m)
	{
		const int skeletonStart = 16;
		const int skeletonSize = 20;
		if (r4m.Length < skeletonStart || r4m[0] != 'R' || r4m[1] != '4' || r4m[2] != 'M' || r4m[3] != '1')
			throw new InvalidDataException("Template is not an RE4Gameplay model");
		var skeletonBones = BitConverter.ToInt32(r4m, 8);
		var records = new Dictionary<int, int>();
		for (var i = 0; i < skeletonBones; i++)
		{
			// Keyed by bone id, with the record's byte offset as value. The id is at 0, the parent
			// at 4 and the position at 8.
			records[BitConverter.ToInt32(r4m, skeletonStart + skeletonSize * i)] = skeletonStart + skeletonSize * i;
		}
		//Each bone's start relative to its parent, so that walking up the chain lands in world space
		var world = new Dictionary<int, double[]>();
		double[] Position(int id)
		{
			if (world.TryGetValue(id, out var done))
				return done;
			var off = records[id];
			var parent = BitConverter.ToInt32(r4m, off + 4);
			var local = new double[]
			{
				BitConverter.ToSingle(r4m, off + 8), BitConverter.ToSingle(r4m, off + 12), BitConverter.ToSingle(r4m, off + 16),
			};
			// A parent equal to the bone itself, or absent from the file, marks a root. Results
			// are cached, so the repeated Position(parent) calls are only lookups.
			return world[id] = parent == id || !records.ContainsKey(parent)
				? local
				: [local[0] + Position(parent)[0], local[1] + Position(parent)[1], local[2] + Position(parent)[2]];
		}
		foreach (var id in records.Keys.ToArray())
			Position(id);
		return world;
	}

	public sealed class Part
	{
		public readonly List<Vertex> Vertices = [];
		public readonly List<(string Texture, List<int> Indices)> Groups = [];
	}

	public struct Vertex
	{
		public double X, Y, Z, NX, NY, NZ, U, V;
		public int B0, B1, B2;
		public double W0, W1, W2;
		public int Strongest;
	}

	private const int Head = 4, RightHand = 10, LeftHand = 16;

	//The roles of the three joints of each finger, per hand
	private static readonly int[][][] fingers =
	[
		[[24, 25, 26], [27, 28, 29], [30, 31, 32], [34, 35, 36], [37, 38, 39]],
		[[40, 41, 42], [43, 44, 45], [46, 47, 48], [50, 51, 52], [53, 54, 55]],
	];

	//Each finger joint's swing by the pose, stacked down the hierarchy so that a bone carries its parents' swings. Null where nothing moves a bone
	private static double[][] Fingers(Raw raw, double[][] at, Dictionary<int, int> roleBone, double[][] pose)
	{
		var bones = raw.BoneAnim.Length;
		var own = new double[bones][]; //rotation, then what's left
		foreach (var hand in fingers)
		for (var finger = 0; finger < hand.Length; finger++)
		{
			var roles = hand[finger];
			if (!roles.All(roleBone.ContainsKey))
				continue;
			var jointBones = roles.Select(role => roleBone[role]).ToArray();
			for (var j = 0; j < jointBones.Length; j++)
			{
				// pose is indexed by finger, then joint, and both hands take the same pose.
				var angle = pose[finger][j];
				if (angle == 0)
					continue;
				//The bone's direction, out from this joint to the one that follows it (the last carries on along the one before)
				var start = j + 1 < jointBones.Length ? at[jointBones[j]] : at[jointBones[j - 1]];
				var end = j + 1 < jointBones.Length ? at[jointBones[j + 1]] : at[jointBones[j]];
				double ax = end[0] - start[0], ay = end[1] - start[1], az = end[2] - start[2];
				// The swing axis is the bone direction crossed with (0, -1, 0), giving (az, 0,
				// -ax), which is level and square to the bone. A bone lying along Y has no such
				// axis, so it is left unposed below.
				var fx = ay * 0.0 - az * -1.0;
				var fy = az * 0.0 - ax * 0.0;
				var fz = ax * -1.0 - ay * 0.0;
				var len = Math.Sqrt(fx * fx + fy * fy + fz * fz);
				if (len < 1e-9)
					continue;
				fx /= len; fy /= len; fz /= len;
				var c = Math.Cos(angle * (Math.PI / 180));
				var s = Math.Sin(angle * (Math.PI / 180));
				var k = 1 - c;
				var rotation = new[]
				{
					k * fx * fx + c, k * fx * fy - s * fz, k * fx * fz + s * fy,
					k * fx * fy + s * fz, k * fy * fy + c, k * fy * fz - s * fx,
					k * fx * fz - s * fy, k * fy * fz + s * fx, k * fz * fz + c,
				};
				//The joint doesn't move, so its translation is what makes the rotation leave it where it was
				var pivot = at[jointBones[j]];
				// Twelve values: the rotation by rows, then the translation.
				own[jointBones[j]] =
				[
					rotation[0], rotation[1], rotation[2], rotation[3], rotation[4], rotation[5], rotation[6], rotation[7],
					rotation[8],
					pivot[0] - (rotation[0] * pivot[0] + rotation[1] * pivot[1] + rotation[2] * pivot[2]),
					pivot[1] - (rotation[3] * pivot[0] + rotation[4] * pivot[1] + rotation[5] * pivot[2]),
					pivot[2] - (rotation[6] * pivot[0] + rotation[7] * pivot[1] + rotation[8] * pivot[2]),
				];
			}
		}

		var world = new double[bones][];
		var done = new bool[bones];
		double[] Pose(int b)
		{
			if (done[b]) return world[b];
			done[b] = true;
			// 255 marks a bone with no parent.
			var parent = raw.BoneParent[b] != 255 ? Pose(raw.BoneParent[b]) : null;
			var local = own[b];
			if (local == null)
				return world[b] = parent; //takes its parent's swing as it is
			if (parent == null)
				return world[b] = local;
			//This one's own swing stacked on its parent's
			var c = new double[12];
			// c is parent times local: the local swing applies first, then the parent's. Its
			// translation is the parent's rotation of the local one plus the parent's own.
			for (var col = 0; col < 3; col++)
			{
				for (var row = 0; row < 3; row++)
					c[3 * col + row] = parent[3 * col] * local[row] + parent[3 * col + 1] * local[3 + row] + parent[3 * col + 2] * local[6 + row];
				c[9 + col] = parent[3 * col] * local[9] + parent[3 * col + 1] * local[10] + parent[3 * col + 2] * local[11] + parent[9 + col];
			}
			return world[b] = c;
		}
		for (var b = 0; b < bones; b++)
			Pose(b);
		return world;
	}

	//How far each RE4 bone sits from its RE5 counterpart, the RE5 one scaled down and its Z flipped
	private static Dictionary<int, double[]> Offsets(double[][] at, Dictionary<int, int> roleBone, byte[] template)
	{
		var skeleton = Skeleton(template);
		var offsets = new Dictionary<int, double[]>();
		foreach (var (ours, theirs) in joints)
		{
			if (!roleBone.TryGetValue(theirs, out var re5) || !skeleton.TryGetValue(ours, out var re4))
				throw new InvalidDataException($"No joint to match RE4 bone {ours} with");
			var position = at[re5];
			// The same 0.01 scale and Z flip that Convert gives the vertices, so a vertex weighted
			// wholly to this bone puts its RE5 joint exactly on the RE4 one. For example, RE4 x
			// 1.2 and RE5 x 100 give 0.2, and 100 * 0.01 + 0.2 = 1.2.
			offsets[ours] = [re4[0] - position[0] * 0.01, re4[1] - position[1] * 0.01, re4[2] - -position[2] * 0.01];
		}
		//Bone 2 has no joint to match, so it sits halfway between bones 0 and 3
		offsets[2] = [(offsets[0][0] + offsets[3][0]) / 2, (offsets[0][1] + offsets[3][1]) / 2, (offsets[0][2] + offsets[3][2]) / 2];
		//Nor do 21 and 25, which follow the bone before them
		offsets[21] = offsets[20];
		offsets[25] = offsets[24];
		return offsets;
	}

	public static Dictionary<string, Part> Convert(Raw raw, byte[] template, double[][] pose)
	{
		var bones = raw.BoneAnim.Length;
		//A bone's model index out of its role, so that the body reads the same hierarchy
		var roleBone = new Dictionary<int, int>();
		for (var i = 0; i < bones; i++)
			roleBone[raw.BoneAnim[i]] = i;
		//Each bone's position in the starting pose
		var at = new double[bones][];
		double[] At(int b)
		{
			if (at[b] != null) return at[b];
			var local = new[] { raw.BoneOffset[3 * b], raw.BoneOffset[3 * b + 1], raw.BoneOffset[3 * b + 2] };
			if (raw.BoneParent[b] == 255)
				return at[b] = local;
			var p = At(raw.BoneParent[b]);
			return at[b] = [local[0] + p[0], local[1] + p[1], local[2] + p[2]];
		}
		//The body bone each role's vertices are held up by
		var target = new int[bones];
		var targeted = new bool[bones];
		int Target(int b)
		{
			if (targeted[b]) return target[b];
			targeted[b] = true;
			// A role missing from carriers takes its parent's target, so a finger bone lands on its
			// hand. A root with no mapping falls to bone 0.
			return target[b] = carriers.TryGetValue(raw.BoneAnim[b], out var theirs) ? theirs : raw.BoneParent[b] != 255 ? Target(raw.BoneParent[b]) : 0;
		}
		for (var b = 0; b < bones; b++)
			At(b);
		for (var b = 0; b < bones; b++)
			Target(b);
		var posed = Fingers(raw, at, roleBone, pose);
		var move = Offsets(at, roleBone, template);

		var vertices = new List<Vertex>();
		var kept = new List<(string Body, string Texture, int A, int B, int C)>();
		var merged = new SortedDictionary<int, double>(); //a target's weight summed over what it was shared from, smallest bone first for a repeatable answer
		foreach (var mesh in raw.Meshes)
		{
			// Each source vertex is emitted once, when a triangle first reaches it. One that no
			// triangle uses is never written.
			var index = new int[mesh.Vertices.Length]; //output vertex for each source one, -1 until it's reached by a triangle
			Array.Fill(index, -1);
			int Use(int i)
			{
				if (index[i] >= 0) return index[i];
				var v = mesh.Vertices[i];
				double x = v.X, y = v.Y, z = v.Z, nx = v.NX, ny = v.NY, nz = v.NZ;
				//Swung along with the fingers where any weighted bone of it has a pose
				var carried = false;
				for (var j = 0; j < v.Bones.Length; j++)
					carried |= v.Weights[j] > 0 && posed[v.Bones[j]] != null;
				// Posing happens in RE5 units, before the scale and offsets, since the pivots in
				// at are RE5 positions. A weighted bone without a pose keeps its share of the
				// point where it was.
				if (carried)
				{
					double px = 0, py = 0, pz = 0, qx = 0, qy = 0, qz = 0;
					for (var j = 0; j < v.Bones.Length; j++)
					{
						var w = v.Weights[j];
						if (w <= 0) continue;
						var m = posed[v.Bones[j]];
						if (m != null)
						{
							px += w * (m[0] * x + m[1] * y + m[2] * z + m[9]);
							py += w * (m[3] * x + m[4] * y + m[5] * z + m[10]);
							pz += w * (m[6] * x + m[7] * y + m[8] * z + m[11]);
							qx += w * (m[0] * nx + m[1] * ny + m[2] * nz);
							qy += w * (m[3] * nx + m[4] * ny + m[5] * nz);
							qz += w * (m[6] * nx + m[7] * ny + m[8] * nz);
						}
						else
						{
							px += w * x; py += w * y; pz += w * z; qx += w * nx; qy += w * ny; qz += w * nz;
						}
					}
					x = px; y = py; z = pz; nx = qx; ny = qy; nz = qz;
				}
				//Moved by the weighted offsets of its target bones, and weighted to the strongest three of them
				merged.Clear();
				// Several RE5 roles share a target (8 and 9 both go to 10), so their weights are
				// summed before the strongest are picked.
				for (var j = 0; j < v.Bones.Length; j++)
				{
					if (v.Weights[j] <= 0) continue;
					var re4Bone = target[v.Bones[j]];
					merged[re4Bone] = (merged.TryGetValue(re4Bone, out var sum) ? sum : 0) + v.Weights[j];
				}
				if (merged.Count == 0)
					throw new InvalidDataException("Body vertex without bone weights");
				double dx = 0, dy = 0, dz = 0;
				foreach (var (re4Bone, w) in merged)
				{
					if (!move.TryGetValue(re4Bone, out var o)) continue;
					dx += w * o[0];
					dy += w * o[1];
					dz += w * o[2];
				}
				// Ties go to the lower bone. The three kept are renormalised, so weights 0.5, 0.3,
				// 0.15 and 0.05 sum to 0.95 and are written as about 0.526, 0.316 and 0.158.
				// Missing slots repeat the first bone at weight 0.
				var top = merged.OrderByDescending(p => p.Value).ThenBy(p => p.Key).Take(3).ToArray();
				var total = 0.0;
				foreach (var p in top)
					total += p.Value;
				index[i] = vertices.Count;
				// Negating Z mirrors the mesh, which turns each triangle's winding against its
				// normals; the check below turns such triangles back.
				vertices.Add(new Vertex
				{
					X = x * 0.01 + dx,
					Y = y * 0.01 + dy,
					Z = -z * 0.01 + dz,
					NX = nx,
					NY = ny,
					NZ = -nz,
					U = v.U,
					V = 1 - v.V,
					B0 = top[0].Key,
					B1 = top.Length > 1 ? top[1].Key : top[0].Key,
					B2 = top.Length > 2 ? top[2].Key : top[0].Key,
					W0 = top[0].Value / total,
					W1 = top.Length > 1 ? top[1].Value / total : 0,
					W2 = top.Length > 2 ? top[2].Value / total : 0,
					Strongest = top[0].Key,
				});
				return index[i];
			}
			for (var i = 0; i < mesh.Triangles.Count; i += 3)
			{
				var a = Use(mesh.Triangles[i]);
				var b = Use(mesh.Triangles[i + 1]);
				var c = Use(mesh.Triangles[i + 2]);
				var va = vertices[a]; var vb = vertices[b]; var vc = vertices[c];
				//Turned round where its winding faces against the vertex normals, then given to the part most of its corners belong to
				int Count(int bone) => (va.Strongest == bone ? 1 : 0) + (vb.Strongest == bone ? 1 : 0) + (vc.Strongest == bone ? 1 : 0);
				var e1x = vb.X - va.X; var e1y = vb.Y - va.Y; var e1z = vb.Z - va.Z;
				var e2x = vc.X - va.X; var e2y = vc.Y - va.Y; var e2z = vc.Z - va.Z;
				var gx = e1y * e2z - e1z * e2y;
				var gy = e1z * e2x - e1x * e2z;
				var gz = e1x * e2y - e1y * e2x;
				// The face normal against the summed corner normals; where they point apart, the
				// last two corners swap.
				if (gx * (va.NX + vb.NX + vc.NX) + gy * (va.NY + vb.NY + vc.NY) + gz * (va.NZ + vb.NZ + vc.NZ) < 0)
					(b, c) = (c, b);
				// Two of the three corners must share a strongest bone. Head is tried first, then
				// the right hand and the left, and a triangle split between bones goes to body.
				var part = Count(Head) >= 2 ? "head" : Count(RightHand) >= 2 ? "right_hand" : Count(LeftHand) >= 2 ? "left_hand" : "body";
				kept.Add((part, mesh.Texture, a, b, c));
			}
		}
		//Split into one part per body, each keeping only the vertices its own triangles reach
		var parts = new Dictionary<string, Part>();
		var remap = new Dictionary<string, Dictionary<int, int>>();
		foreach (var (body, texture, a, b, c) in kept)
		{
			if (!parts.TryGetValue(body, out var part))
			{
				part = parts[body] = new Part();
				remap[body] = new Dictionary<int, int>();
			}
			var group = part.Groups.FirstOrDefault(g => g.Texture == texture);
			// A default tuple has null Indices, meaning this texture has no group yet. The list is
			// held by reference, so adding through the copy fills the stored group.
			if (group.Indices == null) part.Groups.Add(group = (texture, new List<int>()));
			foreach (var old in new[] { a, b, c })
			{
				// Indices are renumbered per part, and a vertex reached by triangles of two parts
				// is copied into each.
				if (!remap[body].TryGetValue(old, out var id))
				{
					id = remap[body][old] = part.Vertices.Count;
					part.Vertices.Add(vertices[old]);
				}
				group.Indices.Add(id);
			}
		}
		return parts;
	}

	//An r4m laid out around the given vertices, the untouched skeleton from the template before them
	public static byte[] R4m(byte[] template, Part part)
	{
		var records = BitConverter.ToInt32(template, 8);
		var stream = new MemoryStream();
		var w = new BinaryWriter(stream);
		w.Write("R4M1"u8.ToArray());
		w.Write(part.Vertices.Count);
		// The bone count sits at 8 and the group count at 12, so the copied records start at 16,
		// where Skeleton reads them.
		w.Write(records);
		w.Write(part.Groups.Count);
		w.Write(template, 16, 20 * records);
		// Each vertex takes 56 bytes: eight floats, three int bones and three float weights.
		foreach (var v in part.Vertices)
		{
			w.Write((float)v.X);
			w.Write((float)v.Y);
			w.Write((float)v.Z);
			w.Write((float)v.NX);
			w.Write((float)v.NY);
			w.Write((float)v.NZ);
			w.Write((float)v.U);
			w.Write((float)v.V);
			w.Write(v.B0);
			w.Write(v.B1);
			w.Write(v.B2);
			w.Write((float)v.W0);
			w.Write((float)v.W1);
			w.Write((float)v.W2);
		}
		for (var g = 0; g < part.Groups.Count; g++)
		{
			// Texture names are not written, only each group's position.
			w.Write(g);
			w.Write(part.Groups[g].Indices.Count);
			foreach (var i in part.Groups[g].Indices)
				w.Write(i);
		}
		return stream.ToArray();
	}

	//Each character's grip, one angle in degrees per joint of each finger
	public static readonly Dictionary<string, double[][]> Grips = new()
	{
		["chris"] = [[24, -6, -4], [15, 23, 15], [29, 85, 48], [28, 93, 36], [21, 83, 3]],
		["sheva"] = [[24, -6, -4], [15, 10, 7], [18, 0, 75], [22, 18, 75], [23, 0, 58]],
	};

	//The open hand
	public static readonly double[][] Relaxed = [[0, 8, 8], [12, 18, 10], [14, 20, 12], [16, 22, 12], [18, 24, 14]];
	//The free hand's bend
	public static readonly double[][] Support = [[10, 10, 5], [35, 55, 35], [35, 55, 35], [35, 55, 35], [35, 55, 35]];
	//Fingers bent hard, the first one near straight
	public static readonly double[][] Clasp = [[0, 5, 5], [45, 80, 55], [45, 85, 55], [45, 85, 55], [45, 85, 55]];
	//Fingers bent hard, the first one bent too
	public static readonly double[][] Wrap = [[30, 25, 20], [45, 80, 55], [45, 85, 55], [45, 85, 55], [45, 85, 55]];
}
