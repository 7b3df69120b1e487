// Stand-in for ShellLib.ShellFileOperation, a wrapper of the Windows shell's file operations
// that no package registry serves: copies, moves, renames and deletes files with System.IO.
using System;
using System.IO;

namespace ShellLib
{
    /// <summary>
    /// Copies, moves, renames or deletes a list of files.
    /// </summary>
    public class ShellFileOperation
    {
        public enum FileOperations
        {
            FO_MOVE = 1,
            FO_COPY = 2,
            FO_DELETE = 3,
            FO_RENAME = 4
        }

        public FileOperations Operation { get; set; } = FileOperations.FO_COPY;
        public IntPtr OwnerWindow { get; set; }
        public string[] SourceFiles { get; set; }
        public string[] DestFiles { get; set; }

        /// <summary>
        /// Runs the operation on every source file; false when any of them fails.
        /// </summary>
        public bool DoOperation()
        {
            bool success = true;
            for (int i = 0; i < SourceFiles.Length; i++)
            {
                try
                {
                    switch (Operation)
                    {
                        case FileOperations.FO_COPY:
                            File.Copy(SourceFiles[i], DestFiles[i], true);
                            break;
                        case FileOperations.FO_DELETE:
                            File.Delete(SourceFiles[i]);
                            break;
                        default:
                            File.Move(SourceFiles[i], DestFiles[i]);
                            break;
                    }
                }
                catch (Exception)
                {
                    success = false;
                }
            }
            return success;
        }
    }
}
