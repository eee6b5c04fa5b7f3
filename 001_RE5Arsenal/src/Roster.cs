using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RE5Arsenal;

// Adds the new characters to the game's roster and to its voice table.
public static class Roster
{
  const string RosterTable = "RE4Company.PlayableCharacters.All";

  // How many rows the game's roster holds.
  public static int Rows(Assembly re4) =>
    ((Array)re4.GetType("RE4Company.PlayableCharacters", true)
              .GetField("All").GetValue(null)).Length;
  // The replacement roster and voice table, each with the members appended.
  public static List<(FieldInfo field, Array original, Array rows)> Plan(Assembly re4, ISet<string> detected,
      IReadOnlyList<(string name, string alias, string remake, string body)> members)
  {
    var plan = new List<(FieldInfo field, Array original, Array rows)>();
    if (members.Count == 0) return plan;    // nothing to add, nothing read

    // A null set means the layout check could not run, so it is skipped. Otherwise the roster must
    // be the only static array sized to its row count; any other match is a per-character table
    // this plan would leave short.
    if (detected is not null && !detected.SetEquals([RosterTable]))
      throw new InvalidOperationException("RE4Gameplay's per-character tables " +
        "changed (" + string.Join(", ", detected) + "). This add-on needs an " +
        "update for this RE4Gameplay version");

    var character = re4.GetType("RE4Company.PlayableCharacter", true);
    FieldInfo Reflect(string field) => character.GetField(field) ?? throw new MissingFieldException(character.Name, field);
    var kind = Reflect("Kind");
    var key = Reflect("Key");
    var name = Reflect("Name");
    var bank = Reflect("Bank");
    var parts = Reflect("Parts");

      var constructor = character.GetConstructor(new[] {
      typeof(int), typeof(string), typeof(string), typeof(string), typeof(string[])
    }) ?? throw new MissingMethodException(character.Name, ".ctor");
      var rosterField = re4.GetType("RE4Company.PlayableCharacters", true)
      .GetField("All", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
      ?? throw new MissingFieldException("PlayableCharacters", "All");
      var grunts = re4.GetType("RE4Company.CharacterGrunts", true)
      .GetField("waves", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
      ?? throw new MissingFieldException("CharacterGrunts", "waves");
    var all = (Array)rosterField.GetValue(null);
    var oldVoices = (int[][])grunts.GetValue(null);
    var names = all.Cast<object>().Select(row => (string)name.GetValue(row)).ToArray();
    // A name already present stops a second install from appending the members again.
    if (members.Any(m => names.Contains(m.name))) throw new InvalidOperationException("RE5 characters are already installed");
    // Characters are found by their position in the array.
    if (Enumerable.Range(0, all.Length).Any(i =>
        (int)kind.GetValue(all.GetValue(i)) != i)) throw new InvalidOperationException("RE4Gameplay's characters are no longer " +
        "numbered by position");

    var rows = Array.CreateInstance(character, all.Length + members.Count);
    Array.Copy(all, rows, all.Length);

    // Existing characters keep their voice entry; one past the table's end
    // falls back to the first.
    var voices = new int[all.Length + members.Count][];
    // For example, with 10 characters and 8 voice entries, characters 8 and 9 get entry 0.
    for (int i = 0; i < all.Length; i++)
      voices[i] = i < oldVoices.Length ? oldVoices[i] : oldVoices[0];

    // Each new member is copied from the character named by its alias.
    for (int i = 0; i < members.Count; i++)
    {
        var (newName, alias, _, _) = members[i];
      var from = Array.IndexOf(names, alias);
      if (from < 0) throw new InvalidOperationException("RE4Gameplay has no character named " + alias);
      var source = all.GetValue(from);
      // Kind is set to all.Length + i, so each new row keeps Kind equal to its position.
      rows.SetValue(constructor.Invoke([all.Length + i, key.GetValue(source), newName,
          bank.GetValue(source), parts.GetValue(source)]), all.Length + i);
      // A character on the pl00 bank takes the first voice entry, any other
      // the entry of the character it is copied from.
      var voiceFrom = (string)bank.GetValue(source) == "pl00" ? 0 : from;
      // The fallback above covers only existing characters; a new member whose source has no entry
      // fails the whole plan.
      if (voiceFrom >= oldVoices.Length) throw new InvalidOperationException(
        "RE4Gameplay has no voice entry for " + alias);
      voices[all.Length + i] = oldVoices[voiceFrom];
    }
    // Both replacements have the same length, so voices[k] stays the entry for rows[k].
    plan.Add((rosterField, all, rows));
    plan.Add((grunts, oldVoices, voices));
    return plan;
  }
}
