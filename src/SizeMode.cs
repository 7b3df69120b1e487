namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// How a picture box sizes its image.
    /// </summary>
    public enum SizeMode
    {
        Normal,
        Scrollable,
        RatioStretch,
        CDisplay
    }
}
