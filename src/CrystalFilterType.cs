namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// The image formats a grid view can be filtered to; None shows every image.
    /// </summary>
    public enum CrystalFilterType
    {
        None,
        Jpeg,
        Png,
        Bmp,
        Gif
    }
}
