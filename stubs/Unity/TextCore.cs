// Stand-in for UnityEngine.TextCore.LowLevel: font engine enums and glyph values only.
namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { SMOOTH_HINTED = 4121, SMOOTH = 4117, RASTER_HINTED = 4122, RASTER = 4118, SDF = 4134, SDF8 = 8230, SDF16 = 16422, SDF32 = 32806, SDFAA_HINTED = 4169, SDFAA = 4165 }
    public enum GlyphLoadFlags { LOAD_DEFAULT = 0, LOAD_NO_SCALE = 1, LOAD_NO_HINTING = 2, LOAD_RENDER = 4, LOAD_COMPUTE_METRICS = 2097152 }
    public enum FontEngineError { Success = 0, Invalid_File_Path = 1, Invalid_File_Format = 2, Invalid_File_Structure = 3, Invalid_File = 4, Invalid_Table = 8, Invalid_Glyph_Index = 16, Invalid_Character_Code = 17, Invalid_Pixel_Size = 23, Invalid_Library = 33, Invalid_Face = 35, Invalid_Library_or_Face = 41 }
    public static class FontEngine
    {
        public static FontEngineError InitializeFontEngine() => FontEngineError.Success;
        public static FontEngineError DestroyFontEngine() => FontEngineError.Success;
        /// <summary>
        /// This stub only checks that the file exists, while Unity's FontEngine also parses the
        /// font and reports format errors.
        /// </summary>
        public static FontEngineError LoadFontFace(string filePath) => System.IO.File.Exists(filePath) ? FontEngineError.Success : FontEngineError.Invalid_File_Path;
        /// <summary>
        /// The point size is ignored in this stub; Unity's FontEngine loads the face at that size.
        /// </summary>
        public static FontEngineError LoadFontFace(string filePath, int pointSize) => LoadFontFace(filePath);
        public static FontEngineError LoadFontFace(Font font) => font != null ? FontEngineError.Success : FontEngineError.Invalid_Face;
        public static FontEngineError LoadFontFace(Font font, int pointSize) => LoadFontFace(font);
        public static FontEngineError SetFaceSize(int pointSize) => FontEngineError.Success;
    }
}
namespace UnityEngine.TextCore
{
    public struct GlyphRect { public int x { get; set; } public int y { get; set; } public int width { get; set; } public int height { get; set; } public GlyphRect(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; } }
    public struct GlyphMetrics { public float width { get; set; } public float height { get; set; } public float horizontalBearingX { get; set; } public float horizontalBearingY { get; set; } public float horizontalAdvance { get; set; } }
}
