using System.ComponentModel;
using System.Globalization;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// One paging button: a page number, or -2 / -1 for the previous / next button.
    /// </summary>
    public class NewsPageButtonViewModel : INotifyPropertyChanged
    {
        public enum eButtonStatus
        {
            kNormal,
            kTarget,
            kOther
        }

        private bool isEnabled;
        private bool isWaiting;

        public event PropertyChangedEventHandler PropertyChanged;

        public int PageIndex { get; set; }

        public eButtonStatus ButtonStatus { get; set; }

        /// <summary>
        /// "&lt;" and "&gt;" for the previous and next buttons, the page number otherwise.
        /// </summary>
        public string Caption => PageIndex switch
        {
            -2 => "<",
            -1 => ">",
            _ => PageIndex.ToString(CultureInfo.CurrentCulture),
        };

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
        }

        public bool IsWaiting
        {
            get => isWaiting;
            set
            {
                isWaiting = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsWaiting)));
            }
        }
    }
}
