namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// A collector that reads its images from an archive
    /// </summary>
    public interface ICrystalCompressedCollector
    {
        /// <summary>
        /// Sets the archive the collector reads
        /// </summary>
        void InitCompressedFile(string path);

        string CompressedFileName { get; }

        /// <summary>
        /// The open archive
        /// </summary>
        object CompressedFile { get; }
    }
}
