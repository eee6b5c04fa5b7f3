// Stand-in for RE4Gameplay's asset side: Assets (weapon, knife, character and model loading, sound
// banks), ItemCatalog and CaseArtwork (the item models and case pictures by item kind), UiArt (the
// menus' sprites, images, rects and texts), WeaponEffects, OriginalMotion and FcvClip (RE4's motion
// clips), UiDataJson, and the weapon hand bindings (WeaponHands, WeaponHandCatalog). Loading is
// plain: a model is a GameObject named after its file with the file's vertices, a weapon a holder with the weapon's
// model as its first child, a sound bank whatever clips were put into it or lie on disk as its WAV files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using TMPro;
using UnityEngine;

namespace RE4Company;

/// <summary>One clip of a sound bank.</summary>
public sealed class SoundEntry
{
    public int Index;
    /// <summary>The clip (RE4Gameplay's spelling).</summary>
    public AudioClip Entrie;
    public bool Loop;

    public bool IsOneShot(int index) => Index == index && !Loop;
}

/// <summary>The clips of one sound bank.</summary>
public sealed class SoundBank
{
    public string Name;
    public List<SoundEntry> Entries = new();
}

public static partial class Assets
{
    /// <summary>Loaded sounds by "{bank}_{index:000}".</summary>
    static Dictionary<string, AudioClip> sounds = new();

    /// <summary>Every sound played, newest last: bank, index, where, volume, local.</summary>
    public static readonly List<(string Bank, int Index, Vector3 At, float Volume, bool Local)> Played = new();

    /// <summary>Loads a model file (path without ".r4m"): a GameObject named after the file, its mesh
    /// holding the file's vertices ("R4M1", vertex count, bone count, group count, 20-byte bones,
    /// then 56-byte vertices that start with the position).</summary>
    public static GameObject Model(string path)
    {
        if (string.IsNullOrEmpty(path)) throw new ArgumentException("No model path.", nameof(path));
        var root = new GameObject(Path.GetFileName(path));
        var mesh = new GameObject("mesh");
        mesh.transform.SetParent(root.transform, false);
        var skin = mesh.AddComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = new Mesh { name = Path.GetFileName(path) };
        var file = path + ".r4m";
        if (!File.Exists(file)) return root;
        using var read = new BinaryReader(File.OpenRead(file));
        if (read.BaseStream.Length < 16 || new string(read.ReadChars(4)) != "R4M1") return root;
        var vertices = new Vector3[read.ReadInt32()];
        int bones = read.ReadInt32();
        read.ReadInt32();
        read.BaseStream.Seek(16 + 20L * bones, SeekOrigin.Begin);
        for (int v = 0; v < vertices.Length; v++)
        {
            vertices[v] = new Vector3(read.ReadSingle(), read.ReadSingle(), read.ReadSingle());
            read.BaseStream.Seek(44, SeekOrigin.Current);
        }
        skin.sharedMesh.vertices = vertices;
        return root;
    }

    /// <summary>A weapon's model: a holder whose first child is the weapon's own model.</summary>
    public static GameObject Weapon(int index)
    {
        var all = WeaponSpec.All;
        if (index < 0 || index >= all.Length) return null;
        var spec = all[index];
        var holder = new GameObject("Weapon " + index + " " + spec.Name);
        var model = Model(spec.Model ?? spec.Name);
        model.name = spec.Name;
        model.transform.SetParent(holder.transform, false);
        return holder;
    }

    /// <summary>The knife: a holder whose first child is the blade.</summary>
    public static GameObject Knife()
    {
        var holder = new GameObject("Knife");
        new GameObject("knife").transform.SetParent(holder.transform, false);
        return holder;
    }

    /// <summary>Attaches a part model (hands, gloves…) to a character root.</summary>
    public static GameObject Attach(GameObject root, string part)
    {
        var model = Model(part);
        if (root != null) model.transform.SetParent(root.transform, false);
        return model;
    }

    /// <summary>Builds a character's body: a root with the character's parts, the rig on the root
    /// itself (so the rig's parent is what the body is put under, the camera in first person).</summary>
    public static GameObject Character(PlayableCharacter character)
    {
        if (character == null) throw new ArgumentNullException(nameof(character));
        var root = new GameObject(character.Name ?? character.Key ?? "character");
        foreach (var part in character.Parts ?? Array.Empty<string>())
            if (!string.IsNullOrEmpty(part)) Attach(root, part);
        var rig = root.AddComponent<Re4Rig>();
        rig.MotionBank = character.Bank;
        rig.Build();
        root.AddComponent<WeaponHands>().character = character.Key;
        return root;
    }

    /// <summary>Scales a character to RE4's height; the body's builder calls it once the body is made.</summary>
    public static void SizeCharacter(GameObject root)
    {
        if (root != null) root.transform.localScale = Vector3.one;
    }

    /// <summary>A sound bank; null when nothing of it is loaded. Its "{bank}_{index:000}.wav" files on
    /// disk (as Play finds them) are loaded into it first.</summary>
    public static SoundBank Clips(string bank)
    {
        if (bank == null) return null;
        var prefix = bank + "_";
        var folder = Path.GetDirectoryName(Path.GetFullPath(prefix));
        if (Directory.Exists(folder))
            foreach (var file in Directory.GetFiles(folder, Path.GetFileName(prefix) + "*.wav"))
            {
                var key = Path.Combine(Path.GetDirectoryName(prefix), Path.GetFileNameWithoutExtension(file));
                if (sounds.ContainsKey(key) || !int.TryParse(key.Substring(prefix.Length), out _)) continue;
                using var load = UnityEngine.Networking.UnityWebRequestMultimedia.GetAudioClip(new Uri(file).AbsoluteUri, AudioType.WAV);
                load.SendWebRequest();
                if (load.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
                    sounds[key] = UnityEngine.Networking.DownloadHandlerAudioClip.GetContent(load);
            }
        var entries = sounds.Where(s => s.Key.StartsWith(prefix, StringComparison.Ordinal)
                                        && int.TryParse(s.Key.Substring(prefix.Length), out _))
            .Select(s => new SoundEntry { Index = int.Parse(s.Key.Substring(prefix.Length)), Entrie = s.Value })
            .OrderBy(e => e.Index).ToList();
        return entries.Count == 0 ? null : new SoundBank { Name = bank, Entries = entries };
    }

    /// <summary>Puts a clip into a bank.</summary>
    public static void AddSound(string bank, int index, AudioClip clip) => sounds[$"{bank}_{index:000}"] = clip;

    /// <summary>Plays a bank's sound at a point; false when the sound is not there.</summary>
    public static bool Play(string bank, int index, Vector3 at, float volume, bool local)
    {
        Played.Add((bank, index, at, volume, local));
        return sounds.ContainsKey($"{bank}_{index:000}") || File.Exists($"{bank}_{index:000}.wav");
    }
}

/// <summary>How an item looks: its case model, its world model and the model it is cut from.</summary>
public sealed class ItemModel
{
    public string kind;
    public string inventory;
    public string world;
    public string source;
    public float worldHeight;
}

public static partial class ItemCatalog
{
    static Dictionary<string, ItemModel> items;

    static Dictionary<string, ItemModel> Items()
    {
        if (items != null) return items;
        items = new Dictionary<string, ItemModel>();
        foreach (var w in WeaponSpec.All.Where(w => w.Addon == null))
            items[w.Name] = new ItemModel { kind = w.Name, inventory = w.Model + "_case", world = w.Model, source = w.Model, worldHeight = 0.1f };
        foreach (var kind in new[] { "Handgun ammo", "Shotgun shells", "TMP ammo", "Rifle ammo", "Magnum ammo", "Rockets", "Mine darts", "Arrows",
                                     "First Aid Spray", "Green Herb", "Hand Grenade", "Flash Grenade", "Incendiary Grenade" })
        {
            var file = Path.Combine(Plugin.AssetPath, "models", kind.ToLowerInvariant().Replace(' ', '_'));
            items[kind] = new ItemModel { kind = kind, inventory = file + "_case", world = file, source = file, worldHeight = 0.05f };
        }
        return items;
    }

    /// <summary>An item's models; null for kinds the catalog does not know.</summary>
    public static ItemModel Get(string kind) => kind != null && Items().TryGetValue(kind, out var m) ? m : null;
}

/// <summary>A case picture: its file, its size in cells, pixels a cell and padding.</summary>
public sealed class CaseArtworkEntry
{
    public string kind;
    public string file;
    public int width;
    public int height;
    public int pixelsPerCell;
    public int padding;
}

public static partial class CaseArtwork
{
    static Dictionary<string, CaseArtworkEntry> entries;

    static Dictionary<string, CaseArtworkEntry> Entries()
    {
        if (entries != null) return entries;
        entries = new Dictionary<string, CaseArtworkEntry>();
        foreach (var model in ItemCatalog.Get("Handgun") == null ? Enumerable.Empty<ItemModel>()
                     : WeaponSpec.All.Where(w => w.Addon == null).Select(w => ItemCatalog.Get(w.Name)).Where(m => m != null))
        {
            var spec = Array.Find(WeaponSpec.All, w => w.Name == model.kind);
            entries[model.kind] = new CaseArtworkEntry
            {
                kind = model.kind, file = Path.Combine(Plugin.AssetPath, "icons", spec.WeaponScript + ".png"),
                width = spec.Width, height = spec.Height, pixelsPerCell = 64, padding = 2,
            };
        }
        foreach (var kind in new[] { "Handgun ammo", "Shotgun shells", "TMP ammo", "Rifle ammo", "Magnum ammo", "Rockets", "Mine darts", "Arrows" })
            entries[kind] = new CaseArtworkEntry
            {
                kind = kind, file = Path.Combine(Plugin.AssetPath, "icons", kind.ToLowerInvariant().Replace(' ', '_') + ".png"),
                width = 2, height = 1, pixelsPerCell = 64, padding = 2,
            };
        return entries;
    }

    /// <summary>An item's case picture; null for kinds without one.</summary>
    public static CaseArtworkEntry Get(string kind) => kind != null && Entries().TryGetValue(kind, out var e) ? e : null;
}

/// <summary>The menus' art: sprites by name, and the images, rects and texts the menus are built of.</summary>
public static partial class UiArt
{
    static readonly Dictionary<string, Sprite> sprites = new();

    /// <summary>A sprite by file name (without extension); null when there is no such picture.</summary>
    public static Sprite Sprite(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        if (sprites.TryGetValue(name, out var known)) return known;
        var file = File.Exists(name + ".png") ? name + ".png" : Path.Combine(Plugin.AssetPath, "ui", name + ".png");
        if (!File.Exists(file)) return null;
        var texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(file));
        var sprite = UnityEngine.Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
        sprite.name = Path.GetFileName(name);
        return sprites[name] = sprite;
    }

    /// <summary>Registers a sprite under a name.</summary>
    public static void Put(string name, Sprite sprite) => sprites[name] = sprite;

    /// <summary>An item's picture file (without extension); null for kinds without one.</summary>
    public static string Item(string kind)
    {
        var art = CaseArtwork.Get(kind);
        return art?.file == null ? null : Path.ChangeExtension(art.file, null);
    }

    /// <summary>A rect under a parent at x, y (from the top left) with a width and height.</summary>
    public static RectTransform Rect(string name, Transform parent, float x, float y, float width, float height)
    {
        var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
        rect.pivot = new Vector2(0f, 1f);
        rect.anchoredPosition = new Vector2(x, -y);
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    /// <summary>An image under a parent.</summary>
    public static UnityEngine.UI.Image Image(Transform parent, Sprite sprite, float x, float y, float width, float height, Color color)
    {
        var rect = Rect("image", parent, x, y, width, height);
        var image = rect.gameObject.AddComponent<UnityEngine.UI.Image>();
        image.sprite = sprite;
        image.color = color;
        return image;
    }

    /// <summary>A text under a parent.</summary>
    public static TextMeshProUGUI Text(Transform parent, string text, float x, float y, float width, float height, int size)
    {
        var rect = Rect("text", parent, x, y, width, height);
        var label = rect.gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.fontSize = size;
        return label;
    }
}

/// <summary>The materials RE4Gameplay's weapon effects (lasers, flashes) are drawn with.</summary>
public static partial class WeaponEffects
{
    static Material material;

    /// <summary>The unlit effect material; copy it before changing it.</summary>
    public static Material Material() => material ??= new Material(Shader.Find("HDRP/Unlit")) { name = "RE4 weapon effect" };
}

/// <summary>One animated part of a motion clip: its key frames.</summary>
public sealed class FcvTrack
{
    public int Part;
    public int[] Frames = Array.Empty<int>();
    public System.Numerics.Vector3[] Values = Array.Empty<System.Numerics.Vector3>();
}

/// <summary>
/// An RE4 motion clip. The stand-in reads and writes a plain layout: "FCV1", the frame count, the
/// track count, and per track its part, its key count and each key's frame and x, y, z (little
/// endian ints and floats). Part 0 is the root; RootDistance is how far it travels.
/// </summary>
public sealed class FcvClip
{
    public FcvTrack[] Tracks = Array.Empty<FcvTrack>();
    public int MaxFrame;

    public FcvClip() { }

    public FcvClip(byte[] data)
    {
        if (data == null || data.Length < 12 || data[0] != 'F' || data[1] != 'C' || data[2] != 'V') return;
        using var reader = new BinaryReader(new MemoryStream(data));
        reader.ReadBytes(4);
        MaxFrame = reader.ReadInt32();
        var tracks = new FcvTrack[reader.ReadInt32()];
        for (int t = 0; t < tracks.Length; t++)
        {
            var track = tracks[t] = new FcvTrack { Part = reader.ReadInt32() };
            int keys = reader.ReadInt32();
            track.Frames = new int[keys];
            track.Values = new System.Numerics.Vector3[keys];
            for (int k = 0; k < keys; k++)
            {
                track.Frames[k] = reader.ReadInt32();
                track.Values[k] = new System.Numerics.Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
        }
        Tracks = tracks;
    }

    public byte[] ToBytes()
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        writer.Write(new[] { (byte)'F', (byte)'C', (byte)'V', (byte)'1' });
        writer.Write(MaxFrame);
        writer.Write(Tracks.Length);
        foreach (var track in Tracks)
        {
            writer.Write(track.Part);
            writer.Write(track.Frames.Length);
            for (int k = 0; k < track.Frames.Length; k++)
            {
                writer.Write(track.Frames[k]);
                writer.Write(track.Values[k].X);
                writer.Write(track.Values[k].Y);
                writer.Write(track.Values[k].Z);
            }
        }
        writer.Flush();
        return stream.ToArray();
    }

    /// <summary>How far the root (part 0) moves from the clip's first key to its last, ignoring height.</summary>
    public float RootDistance
    {
        get
        {
            var root = Tracks.FirstOrDefault(t => t.Part == 0);
            if (root == null || root.Values.Length < 2) return 0f;
            var d = root.Values[root.Values.Length - 1] - root.Values[0];
            return MathF.Sqrt(d.X * d.X + d.Z * d.Z);
        }
    }
}

/// <summary>RE4's original motions, loaded from the asset folder's "motions" by bank and move name.</summary>
public static partial class OriginalMotion
{
    static Dictionary<string, FcvClip> clips = new();

    /// <summary>A clip by name ("wep13_walk"); an empty clip when there is none.</summary>
    public static FcvClip Clip(string name)
    {
        if (name == null) return new FcvClip();
        if (clips.TryGetValue(name, out var clip)) return clip;
        var file = Path.Combine(Plugin.AssetPath, "motions", name + ".fcv");
        clip = File.Exists(file) ? new FcvClip(File.ReadAllBytes(file)) : new FcvClip { MaxFrame = 30 };
        return clips[name] = clip;
    }
}

/// <summary>RE4Gameplay's JSON data files, read with their fields as written.</summary>
public static class UiDataJson
{
    static readonly JsonSerializerOptions options = new() { IncludeFields = true, PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

    public static T Read<T>(string json, string what)
    {
        try
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
        catch (Exception e)
        {
            throw new InvalidDataException($"The {what} data could not be read: {e.Message}", e);
        }
    }
}

/// <summary>Where a character's hands hold a weapon script, and the hand models it uses.</summary>
public sealed class WeaponHandBinding
{
    public string ScriptName;
    public string BankName;
    public string RightHandResource;
    public string LeftHandResource;
    public Vector3 LocalPosition;
    public Quaternion LocalRotation = Quaternion.identity;
    public Vector3 MobileLocalPosition;
    public Quaternion MobileLocalRotation = Quaternion.identity;
    public Vector3 AimPosition;
    public Quaternion AimRotation = Quaternion.identity;
}

/// <summary>weapon_hands.json: every binding.</summary>
public sealed class WeaponHandCatalog
{
    public WeaponHandBinding[] bindings;
}

/// <summary>
/// Swaps a character's hands for the ones that hold the current weapon (weapon_hands.json), keeping
/// the original left hands to put back. One on each character root.
/// </summary>
internal sealed class WeaponHands : MonoBehaviour
{
    static WeaponHandBinding[] bindings;

    /// <summary>The left hand model attached for the current weapon.</summary>
    public GameObject left;
    /// <summary>The character's own left hands, hidden while another is attached.</summary>
    public GameObject[] originalLeft = Array.Empty<GameObject>();
    /// <summary>The weapon the hands were set up for; -1 none.</summary>
    public int weapon = -1;
    public string character;

    static WeaponHandBinding[] Bindings()
    {
        if (bindings != null) return bindings;
        var file = Path.Combine(Plugin.AssetPath, "weapon_hands.json");
        bindings = File.Exists(file) ? UiDataJson.Read<WeaponHandCatalog>(File.ReadAllText(file), "weapon hands").bindings
                   ?? Array.Empty<WeaponHandBinding>() : Array.Empty<WeaponHandBinding>();
        return bindings;
    }

    /// <summary>Sets up a character's hands for its pose's weapon.</summary>
    public static void Apply(GameObject root, string character, ActorPose pose)
    {
        if (root == null || pose == null) return;
        var hands = root.GetComponent<WeaponHands>() ?? root.AddComponent<WeaponHands>();
        hands.character = character;
        int wanted = pose.Armed ? pose.Weapon : -1;
        if (hands.weapon == wanted) return;
        hands.weapon = wanted;
        if (wanted < 0 || wanted >= WeaponSpec.All.Length) return;
        var script = WeaponSpec.All[wanted].WeaponScript;
        var binding = Bindings().FirstOrDefault(b => b.ScriptName == script);
        if (binding == null || string.IsNullOrEmpty(binding.LeftHandResource)) return;
        if (hands.left != null) UnityEngine.Object.Destroy(hands.left);
        hands.left = Assets.Attach(root, binding.LeftHandResource);
        foreach (var original in hands.originalLeft)
            if (original != null) original.SetActive(false);
    }
}
