/*
 * File helpers that make temporary wave file paths and that delete or move files, swallowing any
 * exception.
 */
using System;
using System.IO;

namespace Ralleria.VOCALOID
{
    public static class FileManager
    {
        /// <summary>
        /// Each read builds a new GUID-based name in the user's temp folder; the file itself is not
        /// created.
        /// </summary>
        public static string TemporaryWaveFilePath
        {
            get
            {
                var directory = Path.GetTempPath();
                var filename = Guid.NewGuid().ToString() + ".wav";
                return Path.Combine(directory, filename);
            }
        }

        public static void RemoveFile(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return;
            }

            // A missing file is skipped and any failure is ignored.
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception)
            {

            }
        }
        
        public static void MoveFile(string srcPath, string dstPath)
        {
            if (String.IsNullOrEmpty(srcPath) || String.IsNullOrEmpty(dstPath))
            {
                return;
            }

            // Failures such as a missing source or an existing destination are ignored, so callers
            // cannot tell whether the move happened.
            try
            {
                File.Move(srcPath, dstPath);
            }
            catch (Exception)
            {
            }
        }

    }
}
