/*
 * Fills a modal list of voice banks with their name, version and languages. Rows come first from
 * the version-check list passed in, where banks with an Old status get the latest server version
 * appended. Every Dse voice bank the database manager reports is added after them. The list is
 * first sorted newest version first, using the sorter's defaults. Clicking a column header cycles
 * that column through ascending, descending and unsorted, re-sorting a copy of the rows and
 * marking the sorted header's text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Ralleria.VOCALOID.G2PA;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSGKit;
using Button = System.Windows.Controls.Button;
using GridViewColumnHeader = System.Windows.Controls.GridViewColumnHeader;
using ListView = System.Windows.Controls.ListView;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// VoiceBanksVersionDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class VoiceBanksVersionDlg : ModalDialogBase
    {
        /// <summary>
        /// Row source for every re-sort; header clicks copy it rather than sorting it in place.
        /// </summary>
        private readonly List<VoiceBankVersion> SourceVoiceBankVersionList = new List<VoiceBankVersion>();
        private List<VoiceBankVersion> SortedVoiceBankVersionList = new List<VoiceBankVersion>();
        private readonly VoiceBankVersionItemSorter sorter = new VoiceBankVersionItemSorter();

        /// <summary>
        /// A null list adds no version-check rows; the database rows are still added.
        /// </summary>
        public VoiceBanksVersionDlg(List<VersionCheck> list)
        {
            InitializeComponent();

            SourceVoiceBankVersionList.Clear();

            if (list is not null)
            {
                foreach (VersionCheck check in list)
                {
                    // Only Old banks show a server version; a null DisplayName, or any other
                    // status, adds the row with no suffix.
                    if (check.Status.Type == VSGVoiceBankVersionStatusType.Old)
                    {
                        SourceVoiceBankVersionList.Add(
                            new VoiceBankVersion(check.VoiceBank, check.Status.VoiceBankVersion?.DisplayName)
                        );
                    }
                    else
                    {
                        SourceVoiceBankVersionList.Add(new VoiceBankVersion(check.VoiceBank, null));
                    }
                }
            }

            DatabaseManager? dbManager = App.DatabaseManager;
            if (dbManager is not null)
            {
                // Entries the manager returns as null are skipped, so the row count can be smaller
                // than vbCount.
                ulong vbCount = dbManager.GetNumVoiceBanks(VDMVoiceBankType.Dse);
                for (ulong i = 0; i < vbCount; i++)
                {
                    VoiceBank? voiceBank = dbManager.GetVoiceBankByIndex(i, VDMVoiceBankType.Dse);
                    if (voiceBank is not null)
                    {
                        SourceVoiceBankVersionList.Add(new VoiceBankVersion(voiceBank, null));
                    }
                }
            }

            // Both fields now refer to one list, so this initial sort also reorders
            // SourceVoiceBankVersionList. Later clicks copy rows in this version-descending order.
            this.SortedVoiceBankVersionList = this.SourceVoiceBankVersionList;
            this.SortedVoiceBankVersionList.Sort(this.sorter);

            this.xVoiceBankListView.ItemsSource = this.SortedVoiceBankVersionList;
            // -1 leaves no row selected after the list is replaced.
            this.xVoiceBankListView.SelectedIndex = -1;

            UpdateListViewHeaderContent();
        }

        private void OnHeaderClick(object sender, RoutedEventArgs e)
        {
            // Clicking the sorted column again turns Asc into Desc and Desc into unsorted; another
            // column starts at Asc. Example: from the initial Version Desc, clicking Version gives
            // None, then Version Asc, then Version Desc; clicking Name instead gives Name Asc.
            void UpdateSorter(VoiceBankVersionItemSorter.EnumSortKey sortKey)
            {
                if (this.sorter.SortKey == sortKey)
                {
                    if (this.sorter.Direction == VoiceBankVersionItemSorter.EnumSortDirection.Asc)
                    {
                        this.sorter.Direction = VoiceBankVersionItemSorter.EnumSortDirection.Desc;
                        return;
                    }
                    this.sorter.SortKey = VoiceBankVersionItemSorter.EnumSortKey.None;
                    this.sorter.Direction = VoiceBankVersionItemSorter.EnumSortDirection.Asc;
                    return;
                }
                this.sorter.SortKey = sortKey;
                this.sorter.Direction = VoiceBankVersionItemSorter.EnumSortDirection.Asc;
            }

            // Clicks whose original source is not a column header leave the list as it is.
            if (e.OriginalSource is not GridViewColumnHeader header)
            {
                return;
            }

            // Sorting a copy keeps SourceVoiceBankVersionList unchanged and gives ItemsSource a
            // new list object.
            this.SortedVoiceBankVersionList = new List<VoiceBankVersion>(this.SourceVoiceBankVersionList);

            if (header == this.xColumnHeaderName)
            {
                UpdateSorter(VoiceBankVersionItemSorter.EnumSortKey.Name);
            }
            else if (header == this.xColumnHeaderVersion)
            {
                UpdateSorter(VoiceBankVersionItemSorter.EnumSortKey.Version);
            }
            else if (header == this.xColumnHeaderLanguages)
            {
                UpdateSorter(VoiceBankVersionItemSorter.EnumSortKey.Languages);
            }
            else
            {
                // Any other header clears the sort.
                this.sorter.SortKey = VoiceBankVersionItemSorter.EnumSortKey.None;
                this.sorter.Direction = VoiceBankVersionItemSorter.EnumSortDirection.Asc;
            }

            // With SortKey None every comparison returns 0, so no column decides the order.
            this.SortedVoiceBankVersionList.Sort(this.sorter);

            this.xVoiceBankListView.ItemsSource = this.SortedVoiceBankVersionList;
            this.xVoiceBankListView.SelectedIndex = -1;

            UpdateListViewHeaderContent();
        }

        private void UpdateListViewHeaderContent()
        {
            // The marker goes only before the sorted column's header. With None no header is
            // marked, even though Direction is Asc.
            string marker = this.sorter.Direction == VoiceBankVersionItemSorter.EnumSortDirection.Asc
                ? Properties.Resources.VoiceBanksVersionDlg_SortMark_Asc
                : Properties.Resources.VoiceBanksVersionDlg_SortMark_Desc;

            // Each case rewrites all three headers, so the marker of the previous sort column is
            // removed.
            switch (this.sorter.SortKey)
            {
                case VoiceBankVersionItemSorter.EnumSortKey.Name:
                    this.xColumnHeaderName.Content = marker + Properties.Resources.VoiceBanksVersionDlg_Name_Header;
                    this.xColumnHeaderVersion.Content = Properties.Resources.VoiceBanksVersionDlg_Version_Header;
                    this.xColumnHeaderLanguages.Content = Properties.Resources.VoiceBanksVersionDlg_Languages_Header;
                    break;
                case VoiceBankVersionItemSorter.EnumSortKey.Version:
                    this.xColumnHeaderName.Content = Properties.Resources.VoiceBanksVersionDlg_Name_Header;
                    this.xColumnHeaderVersion.Content = marker + Properties.Resources.VoiceBanksVersionDlg_Version_Header;
                    this.xColumnHeaderLanguages.Content = Properties.Resources.VoiceBanksVersionDlg_Languages_Header;
                    break;
                case VoiceBankVersionItemSorter.EnumSortKey.Languages:
                    this.xColumnHeaderName.Content = Properties.Resources.VoiceBanksVersionDlg_Name_Header;
                    this.xColumnHeaderVersion.Content = Properties.Resources.VoiceBanksVersionDlg_Version_Header;
                    this.xColumnHeaderLanguages.Content = marker + Properties.Resources.VoiceBanksVersionDlg_Languages_Header;
                    break;
                default:
                    this.xColumnHeaderName.Content = Properties.Resources.VoiceBanksVersionDlg_Name_Header;
                    this.xColumnHeaderVersion.Content = Properties.Resources.VoiceBanksVersionDlg_Version_Header;
                    this.xColumnHeaderLanguages.Content = Properties.Resources.VoiceBanksVersionDlg_Languages_Header;
                    break;
            }
        }

        private void OnClickClose(object sender, RoutedEventArgs e)
        {
            base.DialogResult = true;
        }

        /// <summary>
        /// One row: display strings for the columns, plus the numeric version parts and ordered
        /// language IDs that the sorter compares.
        /// </summary>
        private class VoiceBankVersion
        {
            public int Major { get; }
            public int Minor { get; }
            public int Revision { get; }
            public string Name { get; } = string.Empty;
            public string Version { get; } = string.Empty;
            public string Languages { get; } = string.Empty;
            public List<int> LangIDs { get; } = new List<int>();

            public VoiceBankVersion(VoiceBank? voiceBank, string? serverVersion)
            {
                // A null bank leaves every field empty or zero.
                if (voiceBank is null)
                {
                    return;
                }

                this.Name = voiceBank.GetNameWithUnavailableReason();

                int major = 0, minor = 0, revision = 0;

                voiceBank.Version(ref major, ref minor, ref revision);
                // Invariant culture keeps the dotted form independent of the user's locale; major
                // 1, minor 2 and revision 3 give "1.2.3".
                this.Version =
                    $"{major.ToString(CultureInfo.InvariantCulture)}.{minor.ToString(CultureInfo.InvariantCulture)}.{revision.ToString(CultureInfo.InvariantCulture)}";

                if (!String.IsNullOrEmpty(serverVersion))
                {
                    // Example: "1.2.3" with server version "1.3.0" becomes "1.2.3(", then the
                    // Latest resource text, then "1.3.0)".
                    this.Version += $"({Properties.Resources.VoiceBanksVersionDlg_Latest}{serverVersion})";
                }

                this.Major = major;
                this.Minor = minor;
                this.Revision = revision;

                // The native language comes first and is not repeated. Example: native A with
                // LangIDs B, A, C gives A, B, C.
                this.LangIDs = new List<int>(1) { voiceBank.NativeLangID };
                foreach (int langID in voiceBank.LangIDs)
                {
                    if (langID != voiceBank.NativeLangID)
                    {
                        this.LangIDs.Add(langID);
                    }
                }

                var languages = new List<string>();
                foreach (int langID in this.LangIDs)
                {
                    languages.Add(LanguageName(langID));
                }
                // Joined with a bare comma; a language with no mapped name still adds an empty
                // entry.
                this.Languages = string.Join(",", languages);
            }

            /// <summary>
            /// Only five IDs have names; every other ID gives an empty string.
            /// </summary>
            private static string LanguageName(int langID)
            {
                string name = string.Empty;
                switch ((G2PAManagerLangID)langID)
                {
                    case G2PAManagerLangID.JPN:
                        name = Properties.Resources.VoiceBanksVersionDlg_Languages_Japanese;
                        break;
                    case G2PAManagerLangID.ENG:
                        name = Properties.Resources.VoiceBanksVersionDlg_Languages_English;
                        break;
                    case G2PAManagerLangID.KOR:
                        name = Properties.Resources.VoiceBanksVersionDlg_Languages_Korean;
                        break;
                    case G2PAManagerLangID.ESP:
                        name = Properties.Resources.VoiceBanksVersionDlg_Languages_Spanish;
                        break;
                    case G2PAManagerLangID.CHS:
                        name = Properties.Resources.VoiceBanksVersionDlg_Languages_Chinese;
                        break;
                }

                return name;
            }
        }

        private class VoiceBankVersionItemSorter : IComparer<VoiceBankVersion>
        {
            public enum EnumSortDirection
            {
                Asc,
                Desc
            }

            public enum EnumSortKey
            {
                None,
                Name,
                Version,
                Languages
            }

            /// <summary>
            /// These defaults match the initial newest-first ordering built in the dialog's
            /// constructor.
            /// </summary>
            public EnumSortKey SortKey { get; set; } = EnumSortKey.Version;
            public EnumSortDirection Direction { get; set; } = EnumSortDirection.Desc;

            public int Compare(VoiceBankVersion? x, VoiceBankVersion? y)
            {
                // A null x sorts before y, and a null y after x.
                if (x is null)
                {
                    return -1;
                }
                if (y is null)
                {
                    return 1;
                }

                switch (this.SortKey)
                {
                    case EnumSortKey.Name:
                        return CompareName(x, y);
                    case EnumSortKey.Version:
                        return CompareVersion(x, y);
                    case EnumSortKey.Languages:
                        return CompareLanguages(x, y);
                    default:
                        return 0; // none sort.
                }
            }

            /// <summary>
            /// Ordinal and case-insensitive; Desc negates the result.
            /// </summary>
            private int CompareName(VoiceBankVersion x, VoiceBankVersion y)
            {
                int result = string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
                if (Direction != EnumSortDirection.Asc)
                {
                    return result * -1;
                }
                return result;
            }

            /// <summary>
            /// Compares major, then minor, then revision as numbers. So 1.10.0 sorts after 1.9.5 in
            /// Asc, unlike a text comparison of the Version strings.
            /// </summary>
            private int CompareVersion(VoiceBankVersion x, VoiceBankVersion y)
            {
                if (x.Major < y.Major)
                {
                    return Direction == EnumSortDirection.Asc ? -1 : 1;
                }
                if (x.Major > y.Major)
                {
                    return Direction == EnumSortDirection.Asc ? 1 : -1;
                }
                if (x.Minor < y.Minor)
                {
                    return Direction == EnumSortDirection.Asc ? -1 : 1;
                }
                if (x.Minor > y.Minor)
                {
                    return Direction == EnumSortDirection.Asc ? 1 : -1;
                }
                if (x.Revision < y.Revision)
                {
                    return Direction == EnumSortDirection.Asc ? -1 : 1;
                }
                if (x.Revision > y.Revision)
                {
                    return Direction == EnumSortDirection.Asc ? 1 : -1;
                }
                return 0;
            }

            /// <summary>
            /// Compares IDs position by position, native language first. When one list is a prefix
            /// of the other, the shorter sorts first in Asc. Example: A, B comes before A, B, C.
            /// </summary>
            private int CompareLanguages(VoiceBankVersion x, VoiceBankVersion y)
            {
                int num = Math.Min(x.LangIDs.Count, y.LangIDs.Count);
                for (int i = 0; i < num; i++)
                {
                    if (x.LangIDs[i] < y.LangIDs[i])
                    {
                        return Direction == EnumSortDirection.Asc ? -1 : 1;
                    }
                    if (x.LangIDs[i] > y.LangIDs[i])
                    {
                        return Direction == EnumSortDirection.Asc ? 1 : -1;
                    }
                }

                if (x.LangIDs.Count < y.LangIDs.Count)
                {
                    return Direction == EnumSortDirection.Asc ? -1 : 1;
                }
                if (x.LangIDs.Count > y.LangIDs.Count)
                {
                    return Direction == EnumSortDirection.Asc ? 1 : -1;
                }
                return 0;
            }
        }
    }
}
