using System;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// A window shown while an archive is unpacked
    /// </summary>
    public interface ICrystalWaitUnpack
    {
        /// <summary>
        /// Raised when the user cancels the unpacking
        /// </summary>
        event EventHandler UnpackTerminated;

        /// <summary>
        /// Name of the archive being unpacked
        /// </summary>
        string ImageName { get; set; }

        void StartShow();

        void EndShow();
    }
}
