/// <summary>
/// Locates this assembly's resources for ToolboxBitmap attributes (CrystalComicShow).
/// </summary>
internal class resfinder
{
}
