namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// The collectors CrystalCollectorFactory can create.
    /// </summary>
    public enum CrystalCollectorType
    {
        CrystalFileCollector,
        CrystalZipCollector,
        CrystalMemoryZipCollector,
        CrystalRarCollector,
        CrystalDesignCollector,
        CrystalMemoryCollector
    }
}
