/*
 * Replaces a TextBox's context menu with its own Cut, Copy, Paste, Select All and Clear items, but
 * only when UseCreateMenu is true at load time. Each item calls the matching built-in TextBox
 * operation. Each time the menu opens, items are enabled from the current selection, the clipboard
 * text and the box's text.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design.UI;

namespace Ralleria.VOCALOID.Controls;

/// <summary>
/// テキストボックスの右クリックでのコンテキストメニュー.
/// </summary>
public class ContextMenuTextBox : TextBox
{
    /// <summary>
    /// Read only in the Loaded handler, so it must be set before the control loads; when it is
    /// false, TextBox's default menu is left in place.
    /// </summary>
    public bool UseCreateMenu { get; set; }

    /// <summary>
    /// These fields stay null until CreateContextMenu runs, which is why OnContextMenuOpening
    /// checks each one.
    /// </summary>
    private MenuItem menuItemCut = null!;
    private MenuItem menuItemCopy = null!;
    private MenuItem menuItemPaste = null!;
    private MenuItem menuItemSelectAll = null!;
    private MenuItem menuItemClear = null!;

    public ContextMenuTextBox()
    {
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (UseCreateMenu)
        {
            CreateContextMenu();
        }
    }

    private void CreateContextMenu()
    {
        var contextMenu = new ContextMenu();
        contextMenu.FontSize = General.ContextMenuFontSize;
        contextMenu.StaysOpen = false;
        ContextMenu = contextMenu;

        // Headers are left-aligned TextBlocks, and InputGestureText only displays the shortcut
        // text without binding any key; Clear shows no shortcut.
        menuItemCut = new MenuItem
        {
            Header = new TextBlock()
            {
                Text = Properties.Resources.TextBox_ContextMenu_Cut_Header,
                HorizontalAlignment = HorizontalAlignment.Left,
            },
            InputGestureText = Properties.Resources.TextBox_ContextMenu_Cut_Gesture
        };
        menuItemCopy = new MenuItem
        {
            Header = new TextBlock()
            {
                Text = Properties.Resources.TextBox_ContextMenu_Copy_Header,
                HorizontalAlignment = HorizontalAlignment.Left,
            },
            InputGestureText = Properties.Resources.TextBox_ContextMenu_Copy_Gesture
        };
        menuItemPaste = new MenuItem
        {
            Header = new TextBlock()
            {
                Text = Properties.Resources.TextBox_ContextMenu_Paste_Header,
                HorizontalAlignment = HorizontalAlignment.Left,
            },
            InputGestureText = Properties.Resources.TextBox_ContextMenu_Paste_Gesture
        };
        menuItemSelectAll = new MenuItem
        {
            Header = new TextBlock()
            {
                Text = Properties.Resources.TextBox_ContextMenu_SelectAll_Header,
                HorizontalAlignment = HorizontalAlignment.Left,
            },
            InputGestureText = Properties.Resources.TextBox_ContextMenu_SelectAll_Gesture
        };
        menuItemClear = new MenuItem
        {
            Header = new TextBlock()
            {
                Text = Properties.Resources.TextBox_ContextMenu_Clear_Header,
                HorizontalAlignment = HorizontalAlignment.Left,
            }
        };
        // Each handler forwards to the TextBox method of the same action.
        menuItemCut.Click += OnContextMenuCut;
        menuItemCopy.Click += OnContextMenuCopy;
        menuItemPaste.Click += OnContextMenuPaste;
        menuItemSelectAll.Click += OnContextMenuSelectAll;
        menuItemClear.Click += OnContextMenuClear;

        ContextMenu.Items.Add(menuItemCut);
        ContextMenu.Items.Add(menuItemCopy);
        ContextMenu.Items.Add(menuItemPaste);
        ContextMenu.Items.Add(new Separator());
        ContextMenu.Items.Add(menuItemSelectAll);
        ContextMenu.Items.Add(menuItemClear);

        // The handler is attached only after all items exist, so enablement is first computed when
        // the menu opens.
        ContextMenuOpening += OnContextMenuOpening;
    }

    private void OnContextMenuPaste(object sender, RoutedEventArgs args)
    {
        Paste();
    }

    private void OnContextMenuCopy(object sender, RoutedEventArgs args)
    {
        Copy();
    }

    private void OnContextMenuCut(object sender, RoutedEventArgs args)
    {
        Cut();
    }

    private void OnContextMenuSelectAll(object sender, RoutedEventArgs args)
    {
        SelectAll();
    }

    private void OnContextMenuClear(object sender, RoutedEventArgs args)
    {
        Clear();
    }

    /// <summary>
    /// Recomputes enablement on every opening, so the items reflect the selection, clipboard and
    /// text as they are at that moment.
    /// </summary>
    private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // "切り取り","コピー","クリップボードから貼り付け","削除","すべて選択"のメニュー項目の活性/非活性
        if (menuItemCut != null)
        {
            // テキストボックスで選択がない場合は 非活性
            menuItemCut.IsEnabled = (SelectedText.Length > 0);
        }

        if (menuItemCopy != null)
        {
            // テキストボックスで選択がない場合は 非活性
            menuItemCopy.IsEnabled = (SelectedText.Length > 0);
        }

        if (menuItemPaste != null)
        {
            // クリップボードにテキストがない場合は 非活性
            try
            {
                // Clipboard.GetText throws COMException when the clipboard can't be opened, for
                // example while another process holds it; Paste is then disabled.
                menuItemPaste.IsEnabled = (Clipboard.GetText().Length > 0);
            }
            catch (COMException)
            {
                menuItemPaste.IsEnabled = false;
            }
        }

        // Select All and Clear depend on the whole text rather than the selection, so they stay
        // enabled even when nothing is selected.
        if (menuItemSelectAll != null)
        {
            // テキストボックスにテキストがない場合は 非活性
            menuItemSelectAll.IsEnabled = (Text.Length > 0);
        }

        if (menuItemClear != null)
        {
            // テキストボックスにテキストがない場合は 非活性
            menuItemClear.IsEnabled = (Text.Length > 0);
        }
    }
}
