namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Whether a picture show is in its normal or its full screen view.
    /// </summary>
    public enum CrystalViewMode
    {
        NormalView,
        FullScreenView
    }
}
