/*
 * Extracts a zip archive into a directory, either keeping entry paths or dropping each entry's
 * first directory level. Both methods resolve the destination to a full path ending in a separator
 * and remove "../" and "..\" from entry names. They create directories as needed, overwrite
 * existing files, and extract only files whose resolved path starts with the destination. After
 * each entry, skipped ones included, the optional ProgressNotification callback gets the fraction
 * of entries processed. Any exception stops extraction and returns false, and files already
 * written stay in place.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSZip
    {
        /// <summary>
        /// Called synchronously after each entry with a value in (0, 1]; the last call passes 1.
        /// </summary>
        public delegate void ProgressNotificationHandler(VCSZip zip, float progress);
        public ProgressNotificationHandler? ProgressNotification{get;set;}
  
        public bool Unzip(string zippath, string destpath)
        {
            try {
                // The trailing separator matters for the prefix test below. Without it, a
                // destination named out would also accept paths under output.
                destpath = System.IO.Path.GetFullPath(destpath);
                if (!destpath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)){
                    destpath = destpath + Path.DirectorySeparatorChar;
                }

                using (ZipArchive archive = ZipFile.OpenRead(zippath)) {
                    var files_count = archive.Entries.Count;
                    var files_done = 0;

                    foreach (ZipArchiveEntry entry in archive.Entries) {
                        // Entries with an empty Name are directory entries. They extract nothing
                        // but still count toward progress.
                        if (entry.Name.Length > 0) {
                            string zipentryname = entry.FullName.Replace("../", string.Empty, StringComparison.InvariantCulture).Replace("..\\", string.Empty, StringComparison.InvariantCulture);
                            string? dirname = Path.GetDirectoryName(zipentryname);
                            string fileName;

                            if(dirname != null){
                                var dirfullpath = System.IO.Path.GetFullPath(System.IO.Path.Combine(destpath, dirname));
                                if (!System.IO.Directory.Exists(dirfullpath)){
                                    System.IO.Directory.CreateDirectory(dirfullpath);
                                }
                            }

                            fileName = System.IO.Path.GetFullPath(System.IO.Path.Combine(destpath, zipentryname));
                            // A file that resolves outside the destination is skipped silently and
                            // does not fail the whole call.
                            if (fileName.StartsWith(destpath, StringComparison.Ordinal)) {
                                entry.ExtractToFile(fileName, true);
                            }
                        }
                        files_done = files_done + 1;
                        if(ProgressNotification != null){
                            // With four entries the callback sees 0.25, 0.5, 0.75 and 1. An empty
                            // archive never enters the loop, so there is no division by zero and
                            // no notification.
                            var p = (float)files_done / files_count;
                            ProgressNotification(this, p);
                        }
                    }
                }

                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Works like Unzip, but drops the first directory component of each path and skips files
        /// whose names start with a dot.
        /// </summary>
        public bool UnzipSkipRoot(string zippath, string destpath)
        {
            try {
                destpath = Path.GetFullPath(destpath);
                if (!destpath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)){
                    destpath = destpath + Path.DirectorySeparatorChar;
                }

                using (ZipArchive archive = ZipFile.OpenRead(zippath)) {
                    var files_count = archive.Entries.Count;
                    var files_done = 0;
                    
                    foreach (var entry in archive.Entries) {
                        if (entry.Name.Length > 0) {
                            string zipentryname = entry.FullName.Replace("../", string.Empty, StringComparison.InvariantCulture).Replace("..\\", string.Empty, StringComparison.InvariantCulture);
                            string? dirname = Path.GetDirectoryName(zipentryname);

                            var dirfullpath = string.Empty;

                            // Appends every directory component except the first, so an entry
                            // root/sub/a.txt is written to sub/a.txt under the destination. A
                            // top-level a.txt has an empty directory name, and its single empty
                            // component is the one dropped, so the file lands directly in the
                            // destination. Entries under different roots merge into the same
                            // folders.
                            bool skiproot = true;
                            if(dirname != null){
                                foreach(var d in dirname.Split(Path.DirectorySeparatorChar)){
                                    if(skiproot == false){
                                        dirfullpath = Path.Combine(dirfullpath, d);
                                    }
                                    skiproot = false;
                                }
                            }

                            var fname = Path.GetFileName(zipentryname);
                            // Dot-prefixed files are not extracted but still count toward
                            // progress.
                            if(fname.Length > 0 && fname.Substring(0, 1) != "."){
                                var dfp = Path.GetFullPath(Path.Combine(destpath, dirfullpath));
                                if (!Directory.Exists(dfp)){
                                    Directory.CreateDirectory(dfp);
                                }
                            
                                string fileName = Path.GetFullPath(Path.Combine(destpath, dirfullpath, fname));
                                if (fileName.StartsWith(destpath, StringComparison.Ordinal)) {
                                    entry.ExtractToFile(fileName, true);
                                }
                            }
                        }

                        files_done = files_done + 1;
                        if(ProgressNotification != null){
                            var p = (float)files_done / files_count;
                            ProgressNotification(this, p);
                        }
                    }
                }

                return true;
            } catch (Exception) {
                return false;
            }
        }
    }
}
