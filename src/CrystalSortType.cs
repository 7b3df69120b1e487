namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// The image item properties a collector can sort by.
    /// </summary>
    public enum CrystalSortType
    {
        ImageName,
        ImageType,
        CreationTime,
        LastWriteTime,
        DisplayName
    }
}
