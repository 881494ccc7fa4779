using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID.VSGKit
{
    /// <summary>
    /// One row of the contents window: the content, whether it is picked for install, and its
    /// install status. Changes are announced so the row follows them.
    /// </summary>
    public class VSGContentItem : INotifyPropertyChanged
    {
        private bool isChecked;
        private VSGInstallStatus status;

        public event PropertyChangedEventHandler PropertyChanged;

        public VCSContentDetail Detail { get; }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        public VSGInstallStatus Status
        {
            get => status;
            set
            {
                status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }

        public VSGContentItem(VCSContentDetail detail, VSGInstallStatus status, bool isChecked)
        {
            Detail = detail;
            this.status = status;
            this.isChecked = isChecked;
        }

        /// <summary>
        /// The key under which a content is kept in the install list: its id.
        /// </summary>
        public static string InstallListKey(VCSContentDetail detail)
        {
            return detail.Id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One row per content: the ones the install list holds as installed are marked so and
        /// left unpicked, the others are picked.
        /// </summary>
        public static List<VSGContentItem> FromContents(IEnumerable<VCSContentDetail> contents, IReadOnlyDictionary<string, bool> installList)
        {
            return contents.Select(detail =>
            {
                bool installed = installList.TryGetValue(InstallListKey(detail), out var value) && value;
                var status = new VSGInstallStatus(installed ? VSGInstallStatus.EnumVSGInstallStatus.Installed : VSGInstallStatus.EnumVSGInstallStatus.NotInstalled);
                return new VSGContentItem(detail, status, !installed);
            }).ToList();
        }
    }

    /// <summary>
    /// The outcome of one content in an install run.
    /// </summary>
    public class VSGInstallItem
    {
        public VCSContentDetail Detail { get; }
        public VSGInstallStatus Status { get; set; }

        public VSGInstallItem(VCSContentDetail detail, VSGInstallStatus status)
        {
            Detail = detail;
            Status = status;
        }
    }
}
