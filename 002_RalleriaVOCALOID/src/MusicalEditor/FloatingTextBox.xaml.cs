/*
 * Makes a text box select all its text each time it gains focus, queuing SelectAll on the
 * dispatcher rather than running it inside the focus event.
 */
using System.Threading.Tasks;
using System.Windows;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// FloatingTextBox.xaml の相互作用ロジック
    /// </summary>
    public partial class FloatingTextBox : EnableIMETextBox
    {
        public FloatingTextBox()
        {
            this.GotFocus += (sender, e) =>
            {
                // InvokeAsync returns at once, so SelectAll runs only after this GotFocus handler
                // has returned.
                this.Dispatcher.InvokeAsync(() =>
                {
                    Task.Delay(0);
                    this.SelectAll();
                });
            };
        }

        public void SelectAllText()
        {
            // Each call attaches another handler like the constructor's, so after two calls one
            // focus queues three selections.
            this.GotFocus += (sender, e) =>
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    Task.Delay(0);
                    this.SelectAll();
                });
            };
        }
    }
}
