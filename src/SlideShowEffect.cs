namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// The transition between slide show images.
    /// </summary>
    public enum SlideShowEffect
    {
        Cycle
    }
}
