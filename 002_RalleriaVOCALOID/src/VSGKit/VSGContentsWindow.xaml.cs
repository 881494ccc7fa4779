/*
 * Lists content items the user can check, shows the total size of the checked ones and hands their
 * details to a delegate for installing. SetContents sorts and binds the list, checkbox clicks
 * recompute the total, and Install disables the controls, opens a progress window and calls the
 * delegate. The delegate later calls InstallDidCompleted, which closes the progress window,
 * reports the outcome, updates item statuses and re-enables the controls. While the progress
 * window is open, the window cannot be closed, and a cancel request from the progress window is
 * passed on to the delegate.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Ralleria.VOCALOID.VCSLib;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.VSGKit
{
    /// <summary>
    /// VSGContentsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class VSGContentsWindow : ModalDialogBase, IVSGProgressWindowDelegate
    {
        /// <summary>
        /// Receives install and cancel requests; it is null-checked wherever it is used.
        /// </summary>
        private IVSGContentsWindowDelegate windowDelegate = null;
        /// <summary>
        /// Non-null only between ShowProgressWindow and CloseProgressWindow; its presence blocks
        /// closing in OnClosing and is where Progress reads and writes.
        /// </summary>
        private VSGProgressWindow progressWindow = null;
        /// <summary>
        /// Holds the chosen primary column and direction, and is kept across SetContents calls so a
        /// newly supplied list keeps the user's order.
        /// </summary>
        private ContentItemSorter sorter;
        public List<VSGContentItem> Contents { get; private set; } = new(); // never be null

        /// <summary>
        /// Reads 0 when no progress window is open, and writes are dropped in that case.
        /// </summary>
        public float Progress
        {
            get
            {
                return progressWindow?.Progress ?? 0.0f;
            }
            set
            {
                if (progressWindow != null)
                {
                    progressWindow.Progress = value;
                }
            }
        }

        public void SetContents(List<VSGContentItem> items)
        {
            Contents = items;
            // Contents is the caller's own list, so this sort reorders that list in place.
            Contents.Sort(sorter);
            // Contents raises no change notification, so the list is handed to the view again.
            listView.ItemsSource = Contents;

            UpdateUIControls(true);
        }

        /// <summary>
        /// Sum of the checked items' sizes, recomputed on every UpdateUIControls call.
        /// </summary>
        private long totalSize = 0;

        private void UpdateUIControls(bool enabled = true)
        {
            // Items without a FileSize count as zero; for example, checked sizes of 100, none and
            // 50 give 150.
            totalSize = Contents.Where(item => item.IsChecked).Aggregate(0L, (total, item) => (item.Detail.FileSize.HasValue) ? (total + item.Detail.FileSize.Value) : total);

            listView.IsEnabled = enabled;
            labelTotalSize.Content = "Total Size " + totalSize.ByteCountRepresentation();
            // Install stays disabled when the checked total is 0, including when every checked
            // item lacks a size.
            buttonInstall.IsEnabled = totalSize > 0 && enabled;
            buttonClose.IsEnabled = enabled;
        }

        public VSGContentsWindow(IVSGContentsWindowDelegate windowDelegate)
        {
            InitializeComponent();

            this.windowDelegate = windowDelegate;
            sorter = new ContentItemSorter();

            // Bindings inside the list view resolve against this window's properties, such as
            // Contents.
            listView.DataContext = this;
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            var clickedObject = e.OriginalSource as GridViewColumnHeader;
            if (clickedObject == null)
            {
                return;
            }
            // Clicking the current primary column flips its direction, and clicking any other
            // column makes that column primary.
            var cellColumn = CellColumn.headerNameToCellColumn(clickedObject.Name);
            if (sorter.Primary.Equals(cellColumn))
            {
                sorter.Flip(cellColumn);
            }
            else
            {
                sorter.Primary = cellColumn;
            }

            // Sorts a copy, then replaces Contents with it and rebinds the view.
            var sortedWorks = new List<VSGContentItem>(Contents);
            sortedWorks.Sort(sorter);
            Contents = sortedWorks;
            listView.ItemsSource = Contents;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void ButtonInstall_Click(object sender, RoutedEventArgs e)
        {
            // When nothing is checked, this returns before any control is disabled.
            var checkedDetails = Contents.Where(x => x.IsChecked).Select(x => x.Detail).ToList();
            if (checkedDetails.Count == 0)
            {
                return;
            }

            // The list and buttons are disabled so checks and Install cannot change while the
            // install runs.
            UpdateUIControls(false);

            ShowProgressWindow();
            
            if (windowDelegate != null)
            {
                // Resumes on the UI thread; the window itself is updated when the delegate calls
                // InstallDidCompleted.
                await windowDelegate.ContentsWindowInstall(this, checkedDetails).ConfigureAwait(true);
            }
        }

        private void Check_Click(object sender, RoutedEventArgs e)
        {
            UpdateUIControls(true);
        }

        /// <summary>
        /// With null items, only the progress window is closed; the list and the disabled controls
        /// are left as they are.
        /// </summary>
        public void InstallDidCompleted(List<VSGInstallItem>? items)
        {
            CloseProgressWindow();

            if (items == null)
            {
                return;
            }

            string message;

            var failed = false;
            VSGFailReason? failReason = null;

            // 失敗・キャンセルが一つでもあるか
            foreach (var item in items)
            {
                // Stops at the first Failed or Skipped item, and only that item's reason is shown.
                if (item.Status.Value == VSGInstallStatus.EnumVSGInstallStatus.Failed || item.Status.Value == VSGInstallStatus.EnumVSGInstallStatus.Skipped)
                {
                    failReason = item.Status.Reason;
                    failed = true;
                }
                if (failed)
                {
                    break;
                }
            }

            if (failed)
            {
                // With no reason, only the stopped text is shown.
                message = Properties.Resources.DownloadContent_Stopped + System.Environment.NewLine + failReason?.DisplayDescription;
            }
            else
            {
                message = Properties.Resources.DownloadContent_Completed;
            }

            MessageBoxDeliverer.GeneralInformation(this, message);

            foreach (var item in items)
            {
                var index = Contents.FindIndex(x => x.Detail.Id == item.Detail.Id);
                if (index != -1)
                {
                    // Skipped items keep their current status, Failed ones revert to NotInstalled,
                    // and installed items are unchecked; failed items stay checked so they can be
                    // tried again.
                    if (item.Status.Value != VSGInstallStatus.EnumVSGInstallStatus.Skipped)
                    {
                        if (item.Status.Value == VSGInstallStatus.EnumVSGInstallStatus.Installed)
                        {
                            Contents[index].Status = new VSGInstallStatus(VSGInstallStatus.EnumVSGInstallStatus.Installed);
                        }
                        else
                        {
                            Contents[index].Status = new VSGInstallStatus(VSGInstallStatus.EnumVSGInstallStatus.NotInstalled);
                        }
                    }
                    if (item.Status.Value == VSGInstallStatus.EnumVSGInstallStatus.Installed)
                    {
                        Contents[index].IsChecked = false;
                    }
                }
            }

            UpdateUIControls(true);
        }

        private void ShowProgressWindow()
        {
            // Passing this window as the delegate routes the progress window's Cancel to
            // CanceledByUser.
            progressWindow = new VSGProgressWindow(this);
            progressWindow.Owner = this;
            progressWindow.Show();
        }

        public void CloseProgressWindow()
        {
            if (progressWindow != null)
            {
                progressWindow.Close();
                progressWindow = null;
            }
        }

        /// <summary>
        /// Only forwards the request; the progress window stays open until CloseProgressWindow
        /// runs.
        /// </summary>
        public void CanceledByUser(VSGProgressWindow window)
        {
            windowDelegate?.ContentsWindowCancelInstall(this);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (e == null) return;

            if (progressWindow != null)
            {
                // Closing is refused while an install is in progress, so InstallDidCompleted still
                // has a window to update.
                e.Cancel = true;
            }

            base.OnClosing(e);
        }
    }
}
