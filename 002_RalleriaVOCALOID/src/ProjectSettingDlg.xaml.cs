/*
 * Edits the project's main tuning as text in a dialog. OnLoaded copies the default, minimum,
 * maximum and current value from the view model's sequence. Every write goes through
 * SetMainTuning, which clamps the value and formats it to one decimal. MainTuning reparses the
 * text, clamps it and falls back to the default when the text won't parse. Text commits on focus
 * loss, Enter moves focus to trigger that commit, and the arrow buttons step by 0.1.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID;

/// <summary>
/// 「プロジェクト設定」ダイアログ.
/// </summary>
public partial class ProjectSettingDlg : ModalDialogBase
{
    public static readonly DependencyProperty MainTuningStringProperty = DependencyProperty.Register(nameof(MainTuningString), typeof(string), typeof(ProjectSettingDlg));
    public string MainTuningString
    {
        get => (string)GetValue(MainTuningStringProperty);
        set => SetValue(MainTuningStringProperty, value);
    }

    public float MainTuning
    {
        get
        {
            // AllowThousands lets "1,234.5" parse as 1234.5 before clamping.
            if (!float.TryParse(MainTuningString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var parseValue))
            {
                return defaultMainTuning;
            }

            // Until OnLoaded has read the sequence, min and max are both 0, so every value clamps
            // to 0.
            return Math.Clamp(parseValue, minMainTuning, maxMainTuning);
        }
    }

    private float defaultMainTuning;
    private float minMainTuning;
    private float maxMainTuning;

    public ProjectSettingDlg()
    {
        InitializeComponent();

        xMainTuningTextBox.Regex = new(Design.Sequence.mainTuningTextRegexPattern);
        xMainTuningTextBox.MaxLength = Design.Sequence.maxMainTuningTextLength;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribing makes the load logic run only once.
        Loaded -= new RoutedEventHandler(OnLoaded);

        // Without a MainViewModel holding a WIVSMSequence, MainTuningString stays null, and the
        // handlers below return early on that null.
        if (DataContext is not MainViewModel viewmodel || viewmodel.VSMSequence is not WIVSMSequence sequence)
        {
            return;
        }

        defaultMainTuning = sequence.DefaultMainTuning;
        minMainTuning = sequence.MinMainTuning;
        maxMainTuning = sequence.MaxMainTuning;
        SetMainTuning(sequence.MainTuning);
    }

    private void OnKeyDownMainTuningTextBox(object sender, KeyEventArgs e)
    {
        if (xMainTuningTextBox?.Text == null || MainTuningString == null)
        {
            return;
        }

        if (e.Key == Key.Enter)
        {
            // Moving focus away fires OnLostFocusMainTuningTextBox, which commits the text.
            xMainTuningTextBox.MoveFocus(new(FocusNavigationDirection.Next));
        }
    }

    private void OnLostFocusMainTuningTextBox(object sender, RoutedEventArgs e)
    {
        if (xMainTuningTextBox?.Text == null || MainTuningString == null)
        {
            return;
        }

        // Copies the typed text into the property so the parse below sees exactly what the user
        // entered.
        if (MainTuningString != xMainTuningTextBox.Text)
        {
            MainTuningString = xMainTuningTextBox.Text;
        }

        if (!float.TryParse(MainTuningString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var parseValue))
        {
            parseValue = defaultMainTuning;
        }

        SetMainTuning(parseValue);
    }

    private void OnClickMainTuningButton(object sender, RoutedEventArgs e)
    {
        if (MainTuningString == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(xMainTuningTextBox?.Text))
        {
            return;
        }

        if (sender is Button button)
        {
            if (button == xMainTuningUpButton)
            {
                // Steps from the clamped current value, so text "1.0" becomes "1.1"; float drift
                // from 0.1 is hidden by the one-decimal formatting.
                SetMainTuning(MainTuning + 0.1f);
            }
            else if (button == xMainTuningDownButton)
            {
                SetMainTuning(MainTuning - 0.1f);
            }
        }
    }

    private void OnClickOkButton(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void OnClickCancelButton(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void SetMainTuning(float value)
    {
        value = Math.Clamp(value, minMainTuning, maxMainTuning);

        // "0.0" rounds to one decimal with a dot separator regardless of locale, e.g. 2.06 becomes
        // "2.1".
        var mainTuningString = value.ToString("0.0", CultureInfo.InvariantCulture);
        if (string.IsNullOrEmpty(mainTuningString))
        {
            mainTuningString = defaultMainTuning.ToString("0.0", CultureInfo.InvariantCulture);
        }

        MainTuningString = mainTuningString;
    }

    private void OnClickResetMainTuningButton(object sender, RoutedEventArgs e)
    {
        // Compares the parsed, clamped value, so text already equal to the default is left
        // unchanged.
        if (MainTuning != defaultMainTuning)
        {
            SetMainTuning(defaultMainTuning);
        }
    }
}
