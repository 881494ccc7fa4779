/*
 * Base for editor views that take keyboard focus on any mouse press. When ViewBaseLoaded runs with
 * a WaveEditorViewModel as DataContext, it subscribes the subclass's UpdateView to that view
 * model's UpdateViewEvent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.WaveEditor
{
    public abstract class ViewBase : UserControl
    {
        protected abstract void UpdateView(
            object sender,
            UpdateViewTypeFlag typeFlags,
            UpdateObserverNotifyEventArgs observer = null,
            object addition = null);

        protected ViewBase()
        {
            Focusable = true;
            MouseDown += OnWaveViewMouseDown;
        }

        private void OnWaveViewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The press is marked handled only if focus was actually taken.
            if (Focus()) e.Handled = true;
        }

        protected void ViewBaseLoaded()
        {
            if (DataContext is not WaveEditorViewModel vm) return;
            vm.UpdateViewEvent += UpdateView;
        }
    }
}
