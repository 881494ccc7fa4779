/*
 * Keeps one shared record of which contents are installed, read at construction from two JSON
 * lists: one in the contents-list directory and one in the V5 directory. VSGMain parses both into
 * string-to-bool dictionaries. Readers get a fresh merged copy in which a true V5 flag wins. Only
 * the first list can be replaced and written back; the V5 list is read once and never saved.
 */
using System;
using System.Linq;
using System.IO;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VSGKit;
using System.Collections.Generic;

namespace Ralleria.VOCALOID
{
    public class UserFileContents
    {
        /// <summary>
        /// Built when the class is first used, so both files are read once per process and later
        /// file changes are not picked up.
        /// </summary>
        private static readonly UserFileContents shared = new UserFileContents();

        public static UserFileContents Shared()
        {
            return shared;
        }
        private UserFileContents()
        {
            Load();
            LoadV5();
        }

        /// <summary>
        /// These stay empty when the matching file cannot be read, because Load and LoadV5 replace
        /// them only on success.
        /// </summary>
        private Dictionary<string, bool> contentsList = new Dictionary<string, bool>();
        private Dictionary<string, bool> contentsListV5 = new Dictionary<string, bool>();

        private static string FilePath
        {
            get
            {
                string dir = PathResource.DirectoryPath.ContentsList;
                // Reading the path creates the directory as well, so even loading leaves it on
                // disk.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                return Path.Combine(dir, "contents_list.json");
            }
        }
        private static string FilePathV5
        {
            get
            {
                string dir = PathResource.DirectoryPath.ContentsListV5;
                // An empty path makes the StreamReader constructor throw, and LoadV5 catches that,
                // so a missing V5 directory just yields an empty V5 list.
                if (!Directory.Exists(dir))
                {
                    return String.Empty;
                }
                return Path.Combine(dir, "contents_list.json");
            }
        }

        // コンテンツリストの結合
        public Dictionary<string, bool> MergedContentsList
        {
            get
            {
                // A new dictionary on each call, so callers who edit the result do not change the
                // stored lists.
                Dictionary<string, bool> mergedDict = new Dictionary<string, bool>();
                foreach (var dic in contentsList)
                {
                    mergedDict[dic.Key] = dic.Value;
                }
                // 少なくともv5にインストールされている状態なら
                var trueDics = contentsListV5.Where(dic => dic.Value);
                foreach (var dic in trueDics)
                {
                    if (mergedDict.ContainsKey(dic.Key))
                    {
                        mergedDict[dic.Key] = true;
                    }
                    else
                    {
                        mergedDict[dic.Key] = dic.Value;
                    }
                }
                return mergedDict;
            }
        }

        private void Load()
        {
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(FilePath);
                string inJson = sr.ReadToEnd();
                contentsList = VSGMain.ContentInstallListJSONToDic(inJson);
            }
            catch (FileNotFoundException)
            {
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }
        private void LoadV5()
        {
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(FilePathV5);
                string inJson = sr.ReadToEnd();
                contentsListV5 = VSGMain.ContentInstallListJSONToDic(inJson);
            }
            catch (FileNotFoundException)
            {
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }
        private void Save()
        {
            // Only the non-V5 list is written, and failures while writing are swallowed, so
            // callers get no signal.
            string outJson = VSGMain.ContentInstallListDicToJSON(contentsList);
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(FilePath);
                sw.Write(outJson);
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }
        }
        public void SetContentsListAndSave(Dictionary<string, bool> contentsList)
        {
            // Keeps the caller's dictionary itself, so later edits the caller makes to it show up
            // in the merge and the next save.
            this.contentsList = contentsList;
            Save();
        }
    }
}
