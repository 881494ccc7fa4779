/*
 * Shows the audio effects of the targeted effect manager as a vertical stack of effect panels,
 * with a row of toggle buttons that has one button for each effect type. The view model's
 * UpdateViewEvent drives it. A change of target manager rebuilds the whole stack. Model
 * notifications about WIVSMAudioEffect objects insert, remove or move single panels, and the
 * toggle buttons are then re-synced from the manager's effect ID list. Each effect type has one
 * preallocated panel that is reused whenever that effect is shown. Clicking a toggle inserts or
 * removes the effect inside a Transaction, and the model notification that follows updates the
 * stack.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;
using Ralleria.SYVENIX.AudioEffect;

namespace Ralleria.VOCALOID.AudioEffect;

/// <summary>
/// Pairs an UpdateAudioEffectKind with an optional payload object; both properties are set from the
/// primary constructor parameters and can be reassigned afterwards.
/// </summary>
public struct UpdateAudioEffectArgs(UpdateAudioEffectKind kind, object? addition)
{
    public UpdateAudioEffectKind Kind { get; set; } = kind;
    public object? Addition { get; set; } = addition;
}

public partial class AudioEffectView : UserControl
{
    /// <summary>
    /// Holds one panel per effect type, indexed by (int)WEffectController.Type and sized to
    /// WEffectController.NumEffects; the stack shows these same instances rather than new ones.
    /// </summary>
    private readonly EffectBase[] audioEffectUI;

    public AudioEffectView()
    {
        InitializeComponent();

        // UpdateView is the single entry point through which view model changes reach this
        // control.
        _vm.UpdateViewEvent += UpdateView;

        // ボタン
        InitializeEffectButtonList();

        // 削除メニュー
        var contextMenu = new ContextMenu()
        {
            StaysOpen = false,
        };
        // One context menu instance is shared by every effect panel below.
        var menuItemDeleteEffect = new MenuItem
        {
            Header = Properties.Resources.ContextMenu_AudioEffect_DelEffect,
            Command = AudioEffectViewModel.DeleteEffectCommand,
        };
        // The item passes itself as the command parameter, so the command receives the clicked
        // MenuItem instead of a bound value.
        menuItemDeleteEffect.CommandParameter = menuItemDeleteEffect;
        contextMenu.Items.Add(menuItemDeleteEffect);

        var menuItemSeparator = new Separator();
        contextMenu.Items.Add(menuItemSeparator);

        var menuItemDeleteAllEffect = new MenuItem
        {
            Header = Properties.Resources.ContextMenu_AudioEffect_AllDelEffect,
            Command = AudioEffectViewModel.DeleteAllEffectCommand,
        };
        menuItemDeleteAllEffect.CommandParameter = menuItemDeleteAllEffect;
        contextMenu.Items.Add(menuItemDeleteAllEffect);

        // stackpanel
        audioEffectUI = new EffectBase[WEffectController.NumEffects];
        // Every panel gets the same shared contextMenu and is top-aligned so it keeps its natural
        // height in the stack.
        audioEffectUI[(int)WEffectController.Type.GAIN] = new Gain() { VerticalAlignment = VerticalAlignment.Top, ContextMenu = contextMenu };
        audioEffectUI[(int)WEffectController.Type.AUTOPAN] = new AutoPan() { VerticalAlignment = VerticalAlignment.Top, ContextMenu = contextMenu };
        audioEffectUI[(int)WEffectController.Type.CHORUS] = new Chorus() { VerticalAlignment = VerticalAlignment.Top, ContextMenu = contextMenu };
        audioEffectUI[(int)WEffectController.Type.COMP] = new Compressor() { VerticalAlignment = VerticalAlignment.Top, ContextMenu = contextMenu };
        audioEffectUI[(int)WEffectController.Type.DEESSER] = new DeEsser() { VerticalAlignment = VerticalAlignment.Top, ContextMenu = contextMenu };
        audioEffectUI[(int)WEffectController.Type.DELAY] = new Delay() { VerticalAlignment = VerticalAlignment.Top, ContextMenu = contextMenu };
        audioEffectUI[(int)WEffectController.Type.DISTORTION] = new Distortion() { VerticalAlignment = VerticalAlignment.Top, ContextMenu = contextMenu };
        audioEffectUI[(int)WEffectController.Type.EQ] = new Equalizer() { VerticalAlignment = VerticalAlignment.Top, ContextMenu = contextMenu };
        audioEffectUI[(int)WEffectController.Type.PHASER] = new Phaser() { VerticalAlignment = VerticalAlignment.Top, ContextMenu = contextMenu };
        audioEffectUI[(int)WEffectController.Type.REVERB] = new Reverb() { VerticalAlignment = VerticalAlignment.Top, ContextMenu = contextMenu };
        audioEffectUI[(int)WEffectController.Type.TREMOLO] = new Tremolo() { VerticalAlignment = VerticalAlignment.Top, ContextMenu = contextMenu};

        // The control's own menu offers only "delete all"; OnDockPanelContextMenuOpening stops it
        // from opening while no manager is targeted.
        var contextMenuDock = new ContextMenu()
        {
            StaysOpen = false,
        };

        MenuItem menuItemDeleteAllEffect2 = new MenuItem()
        {
            Header = Properties.Resources.ContextMenu_AudioEffect_AllDelEffect,
            Command = AudioEffectViewModel.DeleteAllEffectCommand,
        };
        menuItemDeleteAllEffect2.CommandParameter = menuItemDeleteAllEffect2;
        contextMenuDock.Items.Add(menuItemDeleteAllEffect2);

        this.ContextMenu = contextMenuDock;
    }

    /// <summary>
    /// Marking the event handled cancels the menu, so the delete-all command can't be chosen when
    /// UITargetEffectManager is null.
    /// </summary>
    private void OnDockPanelContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        if (_vm.UITargetEffectManager == null)
        {
            e.Handled = true;
        }
    }

    private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = null, object? addition = null)
    {
        // The switch below tests for exact equality, so Null and any combination of several flags
        // fall through without doing anything.
        if (typeFlags == UpdateViewTypeFlag.Null) { return; }
        
        switch (typeFlags)
        {
            case UpdateViewTypeFlag.SequenceChanged:
                // 一括で適用
                foreach (var effect in audioEffectUI) {
                    // Every preallocated panel is refreshed, including panels that aren't in the
                    // stack at the moment.
                    effect.EffectUpdateSequence();
                }
                break;
            case UpdateViewTypeFlag.UITargetEffectManagerChanged:
                // UITargetEffectManagerが変更された
                BuildEffectStackPanel();
                RefreshEffectButtonList();
                break;
            case UpdateViewTypeFlag.ModelChanged:
                // AudioEffectの処理
                // モデルの変更通知
                if (observer?.ObjectsType == typeof(WIVSMAudioEffect) && addition is List<object> changedObjects)
                {
                    foreach (var changedObject in changedObjects.OfType<WIVSMAudioEffect>())
                    {
                        switch (observer.NotifyType)
                        {
                            case VSMNotifyType.DidInsert:
                                InsertEffectStackPanel(changedObject);
                                break;

                            case VSMNotifyType.DidRemove:
                                RemoveEffectStackPanel(changedObject.Id);
                                break;

                            case VSMNotifyType.DidUpdatePos:
                                MoveEffectStackPanel(changedObject);
                                break;
                        }
                        // The buttons are re-synced once per changed object, so a notification
                        // carrying three effects refreshes them three times.
                        RefreshEffectButtonList();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Detaches every current panel by clearing its DataContext and calling Remove, then clears the
    /// stack. It then re-adds panels in manager order, appending each one at the current child
    /// count so that effects skipped for a bad GUID leave no gap. For example, if a manager holds
    /// three effects and the second has an unrecognized GUID, the other two panels land at
    /// positions 0 and 1.
    /// </summary>
    private void BuildEffectStackPanel()
    {
        foreach (var it in xAudioEffectStackPanel.Children)
        {
            if (it is EffectBase effect)
            {
                effect.DataContext = null;
                effect.Remove();
            }
        }
        xAudioEffectStackPanel.Children.Clear();

        if (_vm.UITargetEffectManager == null)
        {
            return;
        }

        ulong audioEffectCount = _vm.UITargetEffectManager.NumAudioEffect;
        for (ulong i = 0; i < audioEffectCount ; ++i)
        {
            var audioEffect = _vm.UITargetEffectManager.GetAudioEffect(i);
            // A null effect or an empty Id aborts the whole rebuild with an exception; only an
            // unrecognized GUID is skipped.
            if (string.IsNullOrEmpty(audioEffect?.Id))
            {
                throw new System.ApplicationException("AUDIOエフェクトがnullまたはIDがnull");
            }
            if (!WEffectController.IsCorrectGuid(audioEffect.Id))
            {
                continue;
            }

            ulong newIndex = (ulong)xAudioEffectStackPanel.Children.Count;
            InsertEffectStackPanel(audioEffect, newIndex);
        }
    }

    private void InsertEffectStackPanel(WIVSMAudioEffect effect)
    {
        if (_vm.UITargetEffectManager == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(effect?.Id))
        {
            throw new System.ApplicationException("エフェクトのGUIDがnull");
        }

        // The manager index counts effects that have no panel, so it can exceed the child count;
        // an index of 3 with 2 panels is clamped to 2, which appends the panel.
        ulong newIndex = _vm.IndexOfAudioEffect(effect);

        ulong count = (ulong)xAudioEffectStackPanel.Children.Count;
        if (count < newIndex)
        {
            newIndex = count;
        }

        InsertEffectStackPanel(effect, newIndex);
    }

    /// <summary>
    /// Removes the first panel whose EffectGuid equals guid; an unknown or empty guid changes
    /// nothing.
    /// </summary>
    private void RemoveEffectStackPanel(string guid)
    {
        if (_vm.UITargetEffectManager == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(guid))
        {
            return;
        }

        EffectBase? effectBase = null;
        foreach(var o in xAudioEffectStackPanel.Children)
        {
            if (o is EffectBase item && item.EffectGuid is string itemGuid && !string.IsNullOrEmpty(itemGuid))
            {
                if (guid == itemGuid)
                {
                    effectBase = item;
                    break;
                }
            }
        }

        if (effectBase != null)
        {
            effectBase.DataContext = null;
            effectBase.Remove();

            xAudioEffectStackPanel.Children.Remove(effectBase);
        }
    }

    private void MoveEffectStackPanel(WIVSMAudioEffect effect)
    {
        if(_vm.UITargetEffectManager == null || effect == null)
        {
            return;
        }

        string guid = effect.Id;
        if(string.IsNullOrEmpty(guid))
        {
            return;
        }

        EffectBase? effectBase = null;
        foreach (var o in xAudioEffectStackPanel.Children)
        {
            if (o is EffectBase item && item.EffectGuid is string itemGuid && !string.IsNullOrEmpty(itemGuid))
            {
                if(guid == itemGuid)
                {
                    effectBase = item;
                    break;
                }
            }
        }

        if(effectBase != null)
        {
            // The panel is detached first, so the child count used for clamping on the next line
            // doesn't include it.
            xAudioEffectStackPanel.Children.Remove(effectBase);
            // Reinserted at the manager's index, clamped to the child count because skipped
            // effects can make the manager index exceed it.
            int newIndex = System.Math.Min((int)_vm.IndexOfAudioEffect(effect), xAudioEffectStackPanel.Children.Count);
            xAudioEffectStackPanel.Children.Insert(newIndex, effectBase);
        }
    }

    /// <summary>
    /// Reuses the preallocated panel for the effect's type and re-initializes it with this effect.
    /// An empty Id or a GUID that fails IsCorrectGuid throws, while a GUID that maps to
    /// Type.Invalid returns quietly. index must lie between 0 and the current child count or Insert
    /// throws, so callers clamp it first.
    /// </summary>
    private void InsertEffectStackPanel(WIVSMAudioEffect audioEffect, ulong index)
    {
        if (_vm.UITargetEffectManager == null)
        {
            return;
        }

        string effectID = audioEffect.Id;
        if(string.IsNullOrEmpty(effectID))
        {
            throw new System.ApplicationException("AUDIOエフェクトのエフェクトIDがnull");
        }
        if (!WEffectController.IsCorrectGuid(effectID))
        {
            throw new System.ApplicationException("AUDIOエフェクトのエフェクトIDが不正");
        }

        // どのエフェクトか
        WEffectController.Type type = WEffectController.GetType(effectID);
        if (type == WEffectController.Type.Invalid)
        {
            return;
        }

        // The view model is assigned as DataContext before Initialize, so the panel already has it
        // while it initializes.
        EffectBase effectBase = audioEffectUI[(int)type];
        effectBase.DataContext = _vm;
        effectBase.Initialize(audioEffect);

        // コレクションに追加
        xAudioEffectStackPanel.Children.Insert((int)index, effectBase);
    }

    #region エフェクト追加/削除 ボタンリスト

    /// <summary>
    /// Each button's DataContext holds its effect type, which RefreshEffectButtonList and
    /// EffectButtonList_Click read back by casting.
    /// </summary>
    private void InitializeEffectButtonList()
    {
        // DataContextを登録する
        AutoPanButton.DataContext = WEffectController.Type.AUTOPAN;
        ChorusButton.DataContext = WEffectController.Type.CHORUS;
        CompressorButton.DataContext = WEffectController.Type.COMP;
        DeEsserButton.DataContext = WEffectController.Type.DEESSER;
        DelayButton.DataContext = WEffectController.Type.DELAY;
        DistortionButton.DataContext = WEffectController.Type.DISTORTION;
        EqualizerButton.DataContext = WEffectController.Type.EQ;
        GainButton.DataContext = WEffectController.Type.GAIN;
        PhaserButton.DataContext = WEffectController.Type.PHASER;
        ReverbButton.DataContext = WEffectController.Type.REVERB;
        TremoroButton.DataContext = WEffectController.Type.TREMOLO;
    }

    /// <summary>
    /// Checks a button exactly when the manager's ID list contains the GUID of that button's type.
    /// Buttons with a null DataContext are left as they are, and any other DataContext must be a
    /// WEffectController.Type for the cast to succeed.
    /// </summary>
    private void RefreshEffectButtonList()
    {
        if (_vm.UITargetEffectManager == null)
        {
            return;
        }
        List<string?> effectIDs = _vm.UITargetEffectManager.AudioEffectIDs;
        foreach(var item in xEffectButtonListStackPanel.Children.OfType<PushToggleButton>())
        {
            // 各ボタンを調べる
            if (item.DataContext != null)
            {
                // データコンテキストはエフェクトタイプ
                WEffectController.Type type = (WEffectController.Type)item.DataContext;

                // そのエフェクトが含まれるかどうか(引数の上記とエフェクトIDを合わせる)
                item.IsChecked = effectIDs.Contains(WEffectController.GetGuid(type));
            }
        }
    }

    /// <summary>
    /// エフェクトを挿入する
    /// </summary>
    private void InsertEffect(WEffectController.Type type)
    {
        // The insert runs inside a Transaction on the sequence, and the view model's result is
        // handed to it through Result before the using declaration disposes it at method end.
        string effectId = WEffectController.GetGuid(type);
        using var trans = new Transaction(_vm.VSMSequence);
        trans.Result = _vm.InsertAudioEffect(effectId);
    }

    private void RemoveEffect(WEffectController.Type type)
    {
        // Mirrors InsertEffect, with the same Transaction handling for removal.
        string effectId = WEffectController.GetGuid(type);
        using var trans = new Transaction(_vm.VSMSequence);
        trans.Result = _vm.RemoveAudioEffect(effectId);
    }

    /// <summary>
    /// A checked state inserts the button's effect, an unchecked state removes it, and an
    /// indeterminate state does nothing; the stack and the buttons update later, through the
    /// resulting model notification.
    /// </summary>
    private void EffectButtonList_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not PushToggleButton button)
        {
            return;
        }

        if (button.DataContext == null)
        {
            return;
        }

        bool? flag = button.IsChecked;             // 最終結果のチェック状態
        if (!flag.HasValue) { return; }
        var type = (WEffectController.Type)button.DataContext;

        if (flag.GetValueOrDefault())
        {
            InsertEffect(type);
        }
        else
        {
            RemoveEffect(type);
        }
    }

    #endregion
}
