using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace RE5Arsenal;

// What the game's static tables look like, read from its own bytecode rather
// than from whatever the installed version happens to hold.
public static class Shape
{
  // In each static constructor, a `newarr` whose element count is a constant
  // creates the rows, and the array field stored after it is a table with
  // that many rows.
  public static HashSet<string> ArraysWithRows(string dll, int rows)
  {
    var tables = new HashSet<string>();
    using var module = ModuleDefinition.ReadModule(dll);
    foreach (var type in module.GetTypes())
    {
      var constructor = type.Methods.FirstOrDefault(m => m.IsConstructor && m.IsStatic && m.HasBody);
      if (constructor is null) continue;
      Instruction creation = null;
      // Only the first newarr before a store counts, so an inner array built while filling the
      // rows does not replace the table's own creation.
      foreach (var instruction in constructor.Body.Instructions)
        if (instruction.OpCode == OpCodes.Newarr) creation ??= instruction;
        else if (instruction.OpCode == OpCodes.Stsfld &&
          instruction.Operand is FieldReference field)
        {
          if (creation is not null && field.FieldType.IsArray &&
            Constant(creation.Previous) == rows)
            tables.Add(type.FullName + "." + field.Name);
          // Each store ends the pairing, so a newarr is matched only with the next static store.
          creation = null;
        }
    }
    return tables;
  }
  /// <summary>
  /// Only a literal count pushed right before newarr is read; a computed count gives null and never
  /// matches. For example, ldc.i4.s 12, newarr, stsfld All adds Type.All when rows is 12.
  /// </summary>
  static int? Constant(Instruction ins) => ins?.OpCode.Code switch
  {
    var c when c >= Code.Ldc_I4_0 && c <= Code.Ldc_I4_8 => c - Code.Ldc_I4_0,
    Code.Ldc_I4_S => (sbyte)ins.Operand,
    Code.Ldc_I4 => (int)ins.Operand,
    _ => null,
  };
}
