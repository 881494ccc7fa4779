/*
 * Code-behind for the musical editor control. It wires the toolbar buttons and the keyboard, mouse
 * and scroll events of the ruler, piano roll, piano roll header and parameter views to the _vm
 * view model, and writes quick-menu choices (voice bank, style, robot voice, breath, take) to the
 * active part inside Transaction blocks. The constructor subscribes to _vm.UpdateViewEvent, starts
 * a 30 ms timer that polls the Alt keys, and adds the command bindings; OnLoaded then links grid
 * lines to their scroll viewers, installs long-press observers and restores the saved tool groups.
 * Temporary tools and temporary quantize start on key down or Alt polling, and end on key up, Alt
 * release or focus loss. Each quick-menu combo box has a flag that its Update...SelectedItem
 * method raises around programmatic selection, so the matching SelectionChanged handler does not
 * write back to the part.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
	/// <summary>
	/// MusicalEditorDivision.xaml の相互作用ロジック
	/// </summary>
	public partial class MusicalEditorDivision : UserControl
	{
		#region constants

		/// <summary>
		/// Subtracted from the space left under the grid's first row to get the largest allowed
		/// control parameter area height. Example: grid ActualHeight 600 and first row 400 give a
		/// cap of 600 - 400 - 7 = 193.
		/// </summary>
		private const double parameterControlResizeMargin = 7.0;

		/// <summary>
		/// Within each tool group only one button is shown at a time. The shown button gets width
		/// 38 and a left margin of 1, and the hidden ones get width 0 and no margin, so a collapsed
		/// button leaves no gap in the toolbar.
		/// </summary>
		private readonly Thickness pencilToolGroupButtonMargin = new Thickness(1.0, 0.0, 0.0, 0.0);
		private readonly Thickness pencilToolGroupButtonHiddenMargin = new Thickness(0.0, 0.0, 0.0, 0.0);
		private const int pencilToolGroupButtonWidth = 38;
		private const int pencilToolGroupButtonHiddenWidth = 0;

		/// <summary>
		/// Heights given to the pitch tool group list. The larger value is used for MidiAi tracks,
		/// where the Pitch item is visible; the smaller one is used for Midi tracks, where that
		/// item is collapsed.
		/// </summary>
		private const int midiAiPitchToolGroupListHeight = 96;
		private const int midiPitchToolGroupListHeight = 64;

		#endregion

		/// <summary>
		/// These flags start true, so a SelectionChanged raised before the first
		/// Update...SelectedItem call is ignored and cannot write a selection to the part. After
		/// that, each Update...SelectedItem method sets its flag only for the duration of its own
		/// assignment.
		/// </summary>
		private bool isVoiceBankComboBoxSelectionProgramaticallyChanging = true;
		private bool isStyleComboBoxSelectionProgramaticallyChanging = true;
		private bool isRobotVoiceComboBoxSelectionProgramaticallyChanging = true;
		private bool isBreathComboBoxSelectionProgramaticallyChanging = true;
		private bool isTakeComboBoxSelectionProgramaticallyChanging = true;

		/// <summary>
		/// Resolved anew on every access. It is null when there is no current Application or when
		/// the main window is not of this type, and callers return early in that case.
		/// </summary>
		private static MainWindow? MainWindow => Application.Current?.MainWindow as MainWindow;

		/// <summary>
		/// Read once by InitializeCommandBindings, during construction; if the main window is not
		/// available at that moment, the splitter gets no bindings.
		/// </summary>
		private static GridSplitter? MainGridSplitter => MainWindow?.xMainGridSplitter;

		// Constructor
		public MusicalEditorDivision()
		{
			// InitializeComponent must run first, because every x-prefixed element used below is
			// created by it.
			this.InitializeComponent();
			// UpdateView receives every view-update notification the view model raises. It acts
			// only on ShowMusicalEditor, EditModeChanged and EditToolButtonChanged.
			_vm.UpdateViewEvent += this.UpdateView;

			// The enum value is cast straight to an index, so the order of QuantizeTypeEnum must
			// match the order of the combo box items.
			this.xQuantizeComboBox.SelectedIndex = (int)_vm.Quantize;
			// Items is cleared before ItemsSource is assigned because WPF throws if ItemsSource is
			// set while the Items collection still holds entries.
			this.xQuantizeComboBox.Items.Clear();
			this.xQuantizeComboBox.ItemsSource = Enum.GetValues(typeof(QuantizeTypeEnum));

			TimerCallback timerProcedureAltKeyCallback = this.TimerProcedureAltKey;
			// Polls both Alt keys every 30 ms, starting at once, on a thread-pool thread. The key
			// handlers only mark Alt as handled, so entering and leaving the temporary emotion
			// tool depends on this polling. The timer is kept in a field so it stays referenced
			// while the control lives.
			this.timerAltKey = new Timer(timerProcedureAltKeyCallback, null, 0, 30);

			// define command bindings
			this.InitializeCommandBindings();
			// PlaybackGuideSoundToggleButton
			this.xPlaybackGuideSoundToggleButton.PushToggleButtonMouseDownDelegate += this.OnPushToggleButtonMouseDown;

			// PushRadioButton
			this.xArrowToolButton.PushRadioButtonMouseDownDelegate += this.OnPushRadioButtonMouseDown;
			// Each tool radio button, like the arrow button above, routes its mouse-down to the
			// same handler, which gives keyboard focus back to the piano roll.
			this.xPencilToolButton.PushRadioButtonMouseDownDelegate += this.OnPushRadioButtonMouseDown;
			this.xLineToolButton.PushRadioButtonMouseDownDelegate += this.OnPushRadioButtonMouseDown;
			this.xScissorsToolButton.PushRadioButtonMouseDownDelegate += this.OnPushRadioButtonMouseDown;
			this.xEmotionToolButton.PushRadioButtonMouseDownDelegate += this.OnPushRadioButtonMouseDown;
			this.xPitchToolButton.PushRadioButtonMouseDownDelegate += this.OnPushRadioButtonMouseDown;
			this.xPitchPencilToolButton.PushRadioButtonMouseDownDelegate += this.OnPushRadioButtonMouseDown;
			this.xPitchEraserToolButton.PushRadioButtonMouseDownDelegate += this.OnPushRadioButtonMouseDown;
			this.xVibratoToolButton.PushRadioButtonMouseDownDelegate += this.OnPushRadioButtonMouseDown;
			this.xAmplitudeToolButton.PushRadioButtonMouseDownDelegate += this.OnPushRadioButtonMouseDown;
			this.xPhonemeTimingToolButton.PushRadioButtonMouseDownDelegate += this.OnPushRadioButtonMouseDown;

			// PushToggleButton
			this.xRobotVoiceToggleButton.PushToggleButtonMouseDownDelegate += this.OnPushToggleButtonMouseDown;
			// The robot voice and breath toggle buttons share the same focus-restoring handler as
			// the guide sound toggle button.
			this.xBreathToggleButton.PushToggleButtonMouseDownDelegate += this.OnPushToggleButtonMouseDown;

			// VerticalGridSplitter
			this.xSplitter.VerticalGridSplitterMouseUpDelegate += this.OnVerticalGridSplitterMouseUp;

			// Escape or a context menu in the piano roll or the parameter view closes the tool group lists
			PianorollViewHideToolGroupListEvent hideToolGroupLists = () => { this.xPencilToolGroupList.Visibility = Visibility.Collapsed; this.xPitchToolGroupList.Visibility = Visibility.Collapsed; };
			// One lambda collapses both the paint list and the pitch list, whichever view raised
			// the request.
			this.xPianorollView.HideToolGroupList += hideToolGroupLists;
			// The parameter view's event is given a wrapper around the same lambda, so both views
			// close the same two lists.
			this.xParameterView.HideToolGroupList += () => hideToolGroupLists();
		}

		// PushRadioButton.xaml.cs 内イベントハンドラにより、PushRadioButton をマウスダウンした時に
		// キーボードフォーカスを移動してしまうためにスペースキーの再生 / 停止が使用できなくなる現象への対応
		private void OnPushRadioButtonMouseDown(object sender, MouseButtonEventArgs e)
		{
			// The same one-line body is used by the toggle-button and splitter handlers below; the
			// null-conditional call skips the focus change when the piano roll is absent.
			this.xPianorollView?.Focus();
		}

		// PushToggleButton.xaml.cs 内イベントハンドラにより、PushToggleButton をマウスダウンした時に
		// キーボードフォーカスを移動してしまうためにスペースキーの再生 / 停止が使用できなくなる現象への対応
		private void OnPushToggleButtonMouseDown(object sender, MouseButtonEventArgs e)
		{
			this.xPianorollView?.Focus();
		}

		// VerticalGridSplitter.xaml.cs 内イベントハンドラにより、VerticalGridSplitter内で左右にリサイズした時に
		// キーボードフォーカスを移動してしまうためにスペースキーの再生 / 停止が使用できなくなる現象への対応
		private void OnVerticalGridSplitterMouseUp(object sender, MouseButtonEventArgs e)
		{
			this.xPianorollView?.Focus();
		}

		/// <summary>
		/// Runs after the visual tree is built. It hands each grid line and keyboard drawing
		/// control the scroll viewer it follows, gives both control-parameter layers the value
		/// range of the current parameter type and the view height, installs the long-press
		/// observers, and restores the saved paint and pitch tool groups. Each link is guarded by a
		/// null check, so a missing part is simply left unlinked.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (this.xRulerView?.xGridLine != null)
			{
				this.xRulerView.xGridLine.SV = this.xRulerViewer;
			}

			if (this.xPianorollView?.xGridLine != null)
			{
				this.xPianorollView.xGridLine.ZSV = this.xPianorollViewer;
			}

			if (this.xPianorollHeaderView?.xKeyboard != null)
			{
				this.xPianorollHeaderView.xKeyboard.SV = this.xPianorollHeaderViewer;
			}

			if (this.xParameterView?.xGridLine != null)
			{
				this.xParameterView.xGridLine.ZSV = this.xParameterViewer;
			}

			if (this.xParameterView?.xUIControlParameters != null &&
				this.xParameterView?.xUINomineeControlParameters != null)
			{
				// Both the actual and the nominee parameter layers receive the same minimum,
				// maximum and view height, so the two curves share one vertical scale.
				int minimum = MusicalEditorViewModel.GetMinControllerValue(this.xParameterView.ControlParameterType);
				int maximum = MusicalEditorViewModel.GetMaxControllerValue(this.xParameterView.ControlParameterType);
				// UIControlParameters
				this.xParameterView.xUIControlParameters.ZSV = this.xParameterViewer;
				this.xParameterView.xUIControlParameters.Minimum = minimum;
				this.xParameterView.xUIControlParameters.Maximum = maximum;
				this.xParameterView.xUIControlParameters.ViewHeight = this._vm.ViewHeight;
				// UINomineeControlParameters
				this.xParameterView.xUINomineeControlParameters.ZSV = this.xParameterViewer;
				this.xParameterView.xUINomineeControlParameters.Minimum = minimum;
				this.xParameterView.xUINomineeControlParameters.Maximum = maximum;
				this.xParameterView.xUINomineeControlParameters.ViewHeight = this._vm.ViewHeight;
			}

			// ツールボタンの長押しでツールグループリストを表示します
			this.AddDispose(this.xPencilToolButton, this.xPencilToolGroupList);
			this.AddDispose(this.xLineToolButton, this.xPencilToolGroupList);
			this.AddDispose(this.xPitchToolButton, this.xPitchToolGroupList);
			this.AddDispose(this.xPitchPencilToolButton, this.xPitchToolGroupList);
			this.AddDispose(this.xPitchEraserToolButton, this.xPitchToolGroupList);

			// 描画系のボタンを復元します
			_vm.EditorMode.RestorePaintToolGroupMode(UserSettings.Instance.MusicalPaintToolGroupForeground);

			// Makes the button of the restored paint mode visible. Any mode other than Line falls
			// back to the pencil button.
			switch (_vm.EditorMode.PaintToolGroupMode)
			{
				case EditModeME.Pencil: this.ShowPencilToolButton(); break;
				case EditModeME.Line: this.ShowLineToolButton(); break;
				default: this.ShowPencilToolButton(); break;
			}

			// ピッチ系のボタンを復元します
			EditModeME pitchToolGroupMode = UserSettings.Instance.MusicalPitchToolGroupForeground;
			if (_vm.ActiveTrack?.Type == VSMTrackType.Midi && pitchToolGroupMode == EditModeME.Pitch)
			{
				pitchToolGroupMode = EditModeME.PitchPencil;
			}
			_vm.EditorMode.RestorePitchToolGroupMode(pitchToolGroupMode);

			// Makes the button of the restored pitch mode visible; any unknown mode falls back to
			// the Pitch button.
			switch (_vm.EditorMode.PitchToolGroupMode)
			{
				case EditModeME.Pitch: this.ShowPitchToolButton(); break;
				case EditModeME.PitchPencil: this.ShowPitchPencilToolButton(); break;
				case EditModeME.PitchEraser: this.ShowPitchEraserToolButton(); break;
				default: this.ShowPitchToolButton(); break;
			}

			// 他のMusicalEditorで設定されたガイド音再生ボタンの表示を更新します
			this.UpdatePlaybackGuideSoundToggleButton();
		}

	#region AddDispose
		/// <summary>
		/// Turns a long press on toolButton into the opening of toolGroupList. It returns null when
		/// the calling thread has no SynchronizationContext, because ObserveOn needs that context
		/// to bring notifications back to the UI thread. The handler touches WPF elements, so it
		/// must run on that thread.
		/// </summary>
		private IDisposable AddDispose(PushRadioButton toolButton, ListBox toolGroupList)
		{
			if (SynchronizationContext.Current == null)
			{
				return null;
			}
			// The long-press duration is a value in seconds taken from the shared UI design
			// constants and turned into a TimeSpan.
			return ButtonBaseExtentions.LongPressAsObservable(
					toolButton,
					TimeSpan.FromSeconds(Ralleria.VOCALOID.Design.UI.Musical.pencilToolGroupLongPressTime))
				.ObserveOn(SynchronizationContext.Current)
				.Subscribe(_ =>
				{
					// Places the list's top-left corner directly under the button, in this
					// control's coordinates. Example: a button at (120, 8) with Height 30 gives
					// the margin (120, 38, 0, 0).
					var offset = toolButton.TransformToAncestor(this).Transform(new Point(0, 0));
					var size = new Thickness(
						offset.X,
						offset.Y + (toolButton.Height),
						0,
						0);

					toolGroupList.Margin = size;
					toolGroupList.Visibility = Visibility.Visible;
				});
		}
	#endregion AddDispose

	#region AltKey

		/// <summary>
		/// Win32 GetKeyState. The high-order bit of the returned short is set while the key is
		/// down, which makes the value negative.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern short GetKeyState(int nVirtKey);

		// Altキーの左右の判別を行う
		private bool pressedLAlt;
		/// <summary>
		/// Last polled state of each Alt key. The timer callback writes these fields through the
		/// properties below, which compare the new value with the stored one.
		/// </summary>
		private bool pressedRAlt;

		/// <summary>
		/// The setter reacts only to edges. A change from false to true calls OnPreviewKeyDownAlt,
		/// a change from true to false calls OnPreviewKeyUpAlt, and writing the same value again
		/// calls nothing. It runs on the timer thread, so each call is sent through
		/// Dispatcher.Invoke, which waits for the UI thread to finish the handler before the field
		/// is updated.
		/// </summary>
		private bool PressedLAlt
		{
			get { return pressedLAlt; }
			set
			{
				if(!pressedLAlt && value)
				{
					//alt off -> on
					Application.Current.Dispatcher.Invoke(() =>
					{
						OnPreviewKeyDownAlt( Key.LeftAlt);
					});
				} else
				if(pressedLAlt && !value)
				{
					//alt on -> off
					Application.Current.Dispatcher.Invoke(() =>
					{
						OnPreviewKeyUpAlt( Key.LeftAlt);
					});

				}
				pressedLAlt = value;
			}
		}
		/// <summary>
		/// Same edge detection as PressedLAlt, for the right Alt key. Holding both Alt keys gives
		/// two separate down calls and two separate up calls.
		/// </summary>
		private bool PressedRAlt
		{
			get { return pressedRAlt; }
			set
			{
				if(!pressedRAlt && value)
				{
					//alt off -> on
					Application.Current.Dispatcher.Invoke(() =>
					{
						OnPreviewKeyDownAlt( Key.RightAlt);
					});
				} else
				if(pressedRAlt && !value)
				{
					//alt on -> off
					Application.Current.Dispatcher.Invoke(() =>
					{
						OnPreviewKeyUpAlt( Key.RightAlt);
					});

				}
				pressedRAlt = value;
			}
		}

		/// <summary>
		/// Reads the live physical key state rather than WPF keyboard events. This is why the
		/// polling timer still sees Alt when the focus is elsewhere in the window.
		/// </summary>
		private static bool IsKeyPress(Key key)
		{
			return GetKeyState(KeyInterop.VirtualKeyFromKey(key))<0;
		}

		/// <summary>
		/// Polled every 30 ms. Each side is checked on its own, and the properties it writes call
		/// the Alt handlers only when a state changes.
		/// </summary>
		private readonly Timer timerAltKey;
		private void TimerProcedureAltKey(object sender)
		{
			this.PressedLAlt = IsKeyPress( Key.LeftAlt);
			this.PressedRAlt = IsKeyPress( Key.RightAlt);
		}
	#endregion AltKey


		/// <summary>
		/// Called from the Alt polling path, on the UI thread. Any key other than the two Alt keys
		/// is ignored. Only a Midi track switches to the temporary emotion tool; on other track
		/// types an Alt press changes nothing.
		/// </summary>
		private void OnPreviewKeyDownAlt(Key key)
		{
			if (key is not (Key.LeftAlt or Key.RightAlt))
			{
				return;
			}
			if (_vm.ActiveTrack?.Type == VSMTrackType.Midi)
			{
				_vm.EditorMode.RequestSetTemporaryEmotionTool();
			}
		}

		/// <summary>
		/// Requests the release only if the active track is still a Midi track when Alt is let go.
		/// </summary>
		private void OnPreviewKeyUpAlt(Key key)
		{
			if (key is not (Key.LeftAlt or Key.RightAlt))
			{
				return;
			}
			if (_vm.ActiveTrack?.Type == VSMTrackType.Midi)
			{
				_vm.EditorMode.RequestReleaseTemporaryEmotionTool();
			}
		}


		/// <summary>
		/// Keyboard shortcuts of the editor. Nothing is done while a TextBox or ListBoxItem has
		/// focus, so typing into those is never taken as a tool or quantize shortcut. Ctrl turns
		/// quantize off for a while, Shift switches to a temporary pencil, Alt keys are swallowed,
		/// Enter begins lyric or value editing, and Escape closes the tool group lists.
		/// </summary>
		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			var mainWindow = MusicalEditorDivision.MainWindow;
			if (mainWindow == null)
			{
				return;
			}
			var focused = FocusManager.GetFocusedElement(mainWindow);
			if (focused is TextBox || focused is ListBoxItem)
			{
				return;
			}
			switch (e.Key)
			{
				case Key.LeftCtrl:
				case Key.RightCtrl:
					// 一時的にクオンタイズをオフにする
					if (!_vm.IsTemporaryQuantize)
					{
						_vm.IsTemporaryQuantize = true;
						_vm.PrevQuantizeType = _vm.Quantize;
						_vm.Quantize = QuantizeTypeEnum.Off;

						// ジェスチャーによって発生したドラッグイベントも一時的にクオンタイズをオフにする
						this.xPianorollView?.UpdateInsertNote();
						this.xPianorollView?.UpdateResizeNote();
						_vm.UpdateMoveNote();
						e.Handled = true;
					}
					break;
				case Key.LeftShift:
				case Key.RightShift:
					// 一時的に鉛筆ツールに変更する
					_vm.EditorMode.RequestSetTemporaryPencilTool();
					e.Handled = true;
					break;
				case Key.LeftAlt:
				case Key.RightAlt:
				// With Alt held, WPF reports keys as Key.System. Marking these handled stops the
				// press from routing further, while the emotion tool itself is driven by the Alt
				// polling timer.
				case Key.System:
					e.Handled = true;
					break;
				case Key.Enter:
				{
					// Enter is handled only in two clean cases. Exactly one note selected, with no
					// bar and no break point selected, opens lyric or phoneme editing for that
					// note. Bars or break points selected without any note focus the value text
					// box. Any other mix, including several selected notes, leaves Enter
					// unhandled.
					var hasSelectedNote = _vm.ActiveTrack?.HasSelectedNote ?? false;
					var hasSelectedBar = _vm.HasSelectedBar();
					var hasSelectedBreakPoint = _vm.HasSelectedBreakPoint();
					var activePart = _vm.ActivePart;
					if (hasSelectedNote && !hasSelectedBar && !hasSelectedBreakPoint && activePart != null)
					{
						if (activePart.NumSelectedNotes == 1)
						{
							var selectedNote = activePart.FirstSelectedNote;
							if (selectedNote != null)
							{
								// LyricInputMode chooses the editor: Letter edits the lyric text,
								// and any other mode edits the phoneme.
								if (_vm.LyricInputMode == LyricInputModeEnum.Letter)
								{
									this.xPianorollView?.BeginLyricEdit(selectedNote);
								}
								else
								{
									this.xPianorollView?.BeginPhonemeEdit(selectedNote);
								}
							}

							if (mainWindow.DataContext is MainViewModel vm)
							{
								var player = App.AudioPlayer;
								// During playback that is not recording, an On auto-scroll mode is
								// switched to TemporaryOff. The condition reads this view model's
								// mode but writes the main view model's mode.
								if (player is { IsPlaying: true } && !vm.IsRecording && _vm.AutoScrollMode == AutoScrollMode.On)
								{
									vm.AutoScrollMode = AutoScrollMode.TemporaryOff;
								}
							}
							e.Handled = true;
						}
					}
					else if (!hasSelectedNote && (hasSelectedBar || hasSelectedBreakPoint))
					{
						this.xParameterHeaderView?.xParameterHeaderControl?.xControlParameterValueTextBox?.Focus();
						e.Handled = true;
					}
					break;
				}
				case Key.Escape:
					// Escape is not marked handled, so it keeps routing after the lists are
					// closed.
					mainWindow.HideToolGroupList();
					break;
			}
		}

		/// <summary>
		/// Undoes the temporary states entered on key down. Unlike key down, only a focused TextBox
		/// stops the handling, so key-ups still restore quantize and tools while a ListBoxItem has
		/// focus.
		/// </summary>
		private void OnPreviewKeyUp(object sender, KeyEventArgs e)
		{
			var mainWindow = MusicalEditorDivision.MainWindow;
			if (mainWindow == null)
			{
				return;
			}
			if (FocusManager.GetFocusedElement(mainWindow) is TextBox)
			{
				return;
			}
			switch (e.Key)
			{
				case Key.LeftCtrl:
				case Key.RightCtrl:
					// 一時的に使用したクオンタイズ機能をオフにする
					if (_vm.IsTemporaryQuantize)
					{
						// Restores the quantize saved on key down, and then refreshes any running
						// drags so they snap to the restored grid again.
						_vm.Quantize = _vm.PrevQuantizeType;
						_vm.IsTemporaryQuantize = false;

						// ジェスチャーによって発生したドラッグイベントにも元のクオンタイズを反映する
						this.xPianorollView?.UpdateInsertNote();
						this.xPianorollView?.UpdateResizeNote();
						_vm.UpdateMoveNote();
						e.Handled = true;
					}
					break;
				case Key.LeftShift:
				case Key.RightShift:
					// 一時的に使用したツールをオフにする
					_vm.EditorMode.RequestReleaseTemporaryPencilTool();
					// Releases the temporary pencil whenever a Shift key goes up, even if the
					// other Shift key is still held.
					e.Handled = true;
					break;
				case Key.System:
					// With Alt held, releasing Shift or Ctrl arrives as Key.System, so the
					// modifiers still held after the release decide what ends. The pencil is
					// released whenever Shift is no longer held, and the emotion tool whenever Alt
					// is no longer held. Example: with Shift and Alt held, releasing Shift ends
					// the pencil and keeps the emotion tool.
					if(((Keyboard.Modifiers & ModifierKeys.Alt)==0) && ((Keyboard.Modifiers & ModifierKeys.Shift)==0))
					{
						_vm.EditorMode.RequestReleaseTemporaryPencilTool();
					}

					if((Keyboard.Modifiers & ModifierKeys.Alt)==0)
					{
						_vm.EditorMode.RequestReleaseTemporaryEmotionTool();
					}
					if(((Keyboard.Modifiers & ModifierKeys.Alt)!=0) && ((Keyboard.Modifiers & ModifierKeys.Shift)==0))
					{
						_vm.EditorMode.RequestReleaseTemporaryPencilTool();
					}
					// [Ctrl]キーが押されていなかったらクオンタイズを元に戻す
					if(_vm.IsTemporaryQuantize && ((Keyboard.Modifiers & ModifierKeys.Control)==0) )
					{
						_vm.Quantize = _vm.PrevQuantizeType;
						_vm.IsTemporaryQuantize = false;
					}
					e.Handled = true;
					break;
				case Key.LeftAlt:
				case Key.RightAlt:
				{
					e.Handled = true;
					break;
				}
			}
		}

		/// <summary>
		/// Closes an open tool group list when the press lands outside the button that owns it. A
		/// press on the visible button of that group returns at once; this keeps the list for that
		/// button's own handler, and it also skips the pitch list check and the Shift handling
		/// below.
		/// </summary>
		private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			Point relativeMousePosition = Mouse.GetPosition(this);
			if (xPencilToolGroupList.Visibility == Visibility.Visible)   // ここでは描画ツールグループリストの Visibility を監視しています。
			{
				if (xPencilToolButton.Visibility == Visibility.Visible)
				{
					// Only the group's visible button is hit-tested. Hidden buttons have width 0,
					// so their rectangles could not contain the point anyway.
					Point relativeToolButtonPosition = xPencilToolButton.TransformToAncestor(this).Transform(new Point(0, 0));
					Rect toolButtonRect = new Rect(
						relativeToolButtonPosition.X,
						relativeToolButtonPosition.Y,
						xPencilToolButton.Width,
						xPencilToolButton.Height);
					if (toolButtonRect.Contains(relativeMousePosition)) return;
				}
				else if (xLineToolButton.Visibility == Visibility.Visible)
				{
					Point relativeToolButtonPosition = xLineToolButton.TransformToAncestor(this).Transform(new Point(0, 0));
					Rect toolButtonRect = new Rect(
						relativeToolButtonPosition.X,
						relativeToolButtonPosition.Y,
						xLineToolButton.Width,
						xLineToolButton.Height);
					if (toolButtonRect.Contains(relativeMousePosition)) return;
				}
				// The main window is asked to hide its lists as well, and then the local paint
				// list is collapsed.
				MainWindow?.HideToolGroupList();
				this.xPencilToolGroupList.Visibility = Visibility.Collapsed;
			}

			if (xPitchToolGroupList.Visibility == Visibility.Visible)   // ここではピッチツールグループリストの Visibility を監視しています。
			{
				if (xPitchToolButton.Visibility == Visibility.Visible)
				{
					Point relativeToolButtonPosition = xPitchToolButton.TransformToAncestor(this).Transform(new Point(0, 0));
					Rect toolButtonRect = new Rect(
						relativeToolButtonPosition.X,
						relativeToolButtonPosition.Y,
						xPitchToolButton.Width,
						xPitchToolButton.Height);
					if (toolButtonRect.Contains(relativeMousePosition)) return;
				}
				else if (xPitchPencilToolButton.Visibility == Visibility.Visible)
				{
					Point relativeToolButtonPosition = xPitchPencilToolButton.TransformToAncestor(this).Transform(new Point(0, 0));
					Rect toolButtonRect = new Rect(
						relativeToolButtonPosition.X,
						relativeToolButtonPosition.Y,
						xPitchPencilToolButton.Width,
						xPitchPencilToolButton.Height);
					if (toolButtonRect.Contains(relativeMousePosition)) return;
				}
				else if (xPitchEraserToolButton.Visibility == Visibility.Visible)
				{
					Point relativeToolButtonPosition = xPitchEraserToolButton.TransformToAncestor(this).Transform(new Point(0, 0));
					Rect toolButtonRect = new Rect(
						relativeToolButtonPosition.X,
						relativeToolButtonPosition.Y,
						xPitchEraserToolButton.Width,
						xPitchEraserToolButton.Height);
					if (toolButtonRect.Contains(relativeMousePosition)) return;
				}
				// For the pitch list only the local list is collapsed; the main window is not
				// asked to hide anything here.
				this.xPitchToolGroupList.Visibility = Visibility.Collapsed;
			}

			// [Shift]キーを押しているとき、一時的にツールを変更する
			if (Keyboard.Modifiers == ModifierKeys.Shift)
			{
				// 一時的に鉛筆ツールに変更する
				_vm.EditorMode.RequestSetTemporaryPencilTool();
			}
		}

		/// <summary>
		/// Picks an item from an open tool group list when the mouse is released over it. Nothing
		/// happens unless there is a sequence with an active track. Items are tested in order, and
		/// the first item that is hit and is not already the current mode switches the mode, shows
		/// that group's button and closes the list. Releasing over the item of the current mode
		/// leaves the list open.
		/// </summary>
		private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (_vm.Sequence is not {} sequence || sequence.ActiveTrack is not {} track)
			{
				return;
			}

			Point relativeMousePosition = Mouse.GetPosition(this);
			if (xPencilToolGroupList.Visibility == Visibility.Visible)   // ここでは描画ツールグループリストの Visibility を監視しています。
			{
				Point relativeToolButtonPosition = xPencilToolItem.TransformToAncestor(this).Transform(new Point(0, 0));
				Rect toolButtonRect = new Rect(
					relativeToolButtonPosition.X,
					relativeToolButtonPosition.Y,
					xPencilToolItem.Width,
					xPencilToolItem.Height);
				if (toolButtonRect.Contains(relativeMousePosition) && _vm.EditorMode.Mode != EditModeME.Pencil)
				{
					_vm.SetPencilMode();
					this.ShowPencilToolButton();
					this.xPencilToolGroupList.Visibility = Visibility.Collapsed;
					return;
				}
				relativeToolButtonPosition = xLineToolItem.TransformToAncestor(this).Transform(new Point(0, 0));
				toolButtonRect = new Rect(
					relativeToolButtonPosition.X,
					relativeToolButtonPosition.Y,
					xLineToolItem.Width,
					xLineToolItem.Height);
				if (toolButtonRect.Contains(relativeMousePosition) && _vm.EditorMode.Mode != EditModeME.Line)
				{
					_vm.SetLineMode();
					this.ShowLineToolButton();
					this.xPencilToolGroupList.Visibility = Visibility.Collapsed;
					return;
				}
			}
			if (xPitchToolGroupList.Visibility == Visibility.Visible)   // ここではピッチツールグループリストの Visibility を監視しています。
			{
				Point relativeToolButtonPosition = xPitchToolItem.TransformToAncestor(this).Transform(new Point(0, 0));
				Rect toolButtonRect = new Rect(
					relativeToolButtonPosition.X,
					relativeToolButtonPosition.Y,
					xPitchToolItem.Width,
					xPitchToolItem.Height);
				// The Pitch item is accepted only on MidiAi tracks, which matches the item being
				// collapsed for Midi tracks.
				if (track.Type == VSMTrackType.MidiAi && toolButtonRect.Contains(relativeMousePosition) && _vm.EditorMode.Mode != EditModeME.Pitch)
				{
					_vm.SetPitchMode();
					this.ShowPitchToolButton();
					this.xPitchToolGroupList.Visibility = Visibility.Collapsed;
					return;
				}
				relativeToolButtonPosition = xPitchPencilToolItem.TransformToAncestor(this).Transform(new Point(0, 0));
				toolButtonRect = new Rect(
					relativeToolButtonPosition.X,
					relativeToolButtonPosition.Y,
					xPitchPencilToolItem.Width,
					xPitchPencilToolItem.Height);
				if (toolButtonRect.Contains(relativeMousePosition) && _vm.EditorMode.Mode != EditModeME.PitchPencil)
				{
					_vm.SetPitchPencilMode();
					this.ShowPitchPencilToolButton();
					this.xPitchToolGroupList.Visibility = Visibility.Collapsed;
					return;
				}
				relativeToolButtonPosition = xPitchEraserToolItem.TransformToAncestor(this).Transform(new Point(0, 0));
				toolButtonRect = new Rect(
					relativeToolButtonPosition.X,
					relativeToolButtonPosition.Y,
					xPitchEraserToolItem.Width,
					xPitchEraserToolItem.Height);
				if (toolButtonRect.Contains(relativeMousePosition) && _vm.EditorMode.Mode != EditModeME.PitchEraser)
				{
					_vm.SetPitchEraserMode();
					this.ShowPitchEraserToolButton();
					this.xPitchToolGroupList.Visibility = Visibility.Collapsed;
					return;
				}
			}
		}

		/// <summary>
		/// Mouse presses that child elements leave unhandled bubble up to here.
		/// </summary>
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			// キーボード操作を受け付けられるようにピアノロールへフォーカスを移す
			this.xPianorollView?.Focus();
		}

		private void OnControlParameterAreaSizeChanged(object sender, SizeChangedEventArgs e)
		{
			#region 一フレームだけ大きくなって表示されるバグ修正
			// With the splitter visible, a height below the minimum is raised to the minimum. When
			// the splitter is hidden, a smaller height is left as it is.
			if (this._vm.ControlParameterAreaHeight.Value < MusicalEditorViewModel.MinControlParameterAreaHeight.Value &&
				this.xSplitter.Visibility == Visibility.Visible)
			{
				this._vm.ControlParameterAreaHeight = MusicalEditorViewModel.MinControlParameterAreaHeight;
			}

			// The cap is the grid height less the first row and a 7-pixel margin. Example: 600 -
			// 400 - 7 = 193, so a stored height of 250 becomes 193.
			double maxControlParameterAreaHeight =
				this.xMainGrid.ActualHeight -
				this.xMainGrid.RowDefinitions[0].ActualHeight -
				parameterControlResizeMargin;
			if (maxControlParameterAreaHeight < this._vm.ControlParameterAreaHeight.Value)
			{
				this._vm.ControlParameterAreaHeight = new GridLength(maxControlParameterAreaHeight);
			}
			#endregion

			_vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterAreaSizeChanged);

			// 最小値未満や最大値を超えるコントロールパラメータエリアの高さはユーザ設定に保存しないようにしています。
			if (MusicalEditorViewModel.MinControlParameterAreaHeight.Value <= this._vm.ControlParameterAreaHeight.Value &&
				this._vm.ControlParameterAreaHeight.Value <= maxControlParameterAreaHeight)
			{
				UserSettings.Instance.RegisterControlParameterAreaHeight(this._vm.ControlParameterAreaHeight.Value);
			}
		}

		/// <summary>
		/// Temporary quantize is always cleared when focus leaves. Temporary tools are kept only
		/// when focus lands in the piano roll or the parameter view. If focus goes anywhere else,
		/// later key-ups no longer route through this control, so the tools are cleared here
		/// instead of waiting for a release.
		/// </summary>
		private void OnLostFocus(object sender, RoutedEventArgs e)
		{
			this._vm.ClearTemporaryQuantizeSettings();

			MainWindow? mainWindow = MusicalEditorDivision.MainWindow;
			if (mainWindow == null)
			{
				return;
			}
			if (FocusManager.GetFocusedElement(mainWindow) is PianorollView || // ピアノロールとパラメータエリアでは
				FocusManager.GetFocusedElement(mainWindow) is ParameterView)   // 一時的なツールを戻さない
			{
				return;
			}
			// 前回の描画ツールで描いているかに関わらずツールを戻す
			_vm.EditorMode.ClearTemporarySettings();
		}

		/// <summary>
		/// Keeps the four scroll viewers in step, choosing by the viewer's Name, which must match
		/// the XAML names. The ruler drives the horizontal position of the piano roll and parameter
		/// viewers. The piano roll header drives the piano roll's vertical position. The piano roll
		/// drives both axes, and the parameter viewer drives the horizontal one. Each copy happens
		/// only on a nonzero change, and a viewer already at the target offset reports no change,
		/// so the mutual updates come to an end.
		/// </summary>
		private void ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (sender is not ScrollViewer viewer)
			{
				return;
			}
			switch (viewer.Name)
			{
				case "xRulerViewer":
				{
					if (e.HorizontalChange != 0)
					{
						this.xPianorollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
						this.xParameterViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
					}
					break;
				}
				case "xPianorollHeaderViewer":
				{
					if (e.VerticalChange != 0)
					{
						this.xPianorollViewer.ScrollToVerticalOffset(e.VerticalOffset);
						// The vertical position is stored as a note number whenever the visible
						// pitch range moves.
						_vm.SaveScrollPositionNoteNumber();
					}
					break;
				}
				case "xPianorollViewer":
				{
					// ScrollChanged bubbles, so the piano roll case acts only when the event
					// originated in a ZoomScrollViewer.
					if (e.OriginalSource is ZoomScrollViewer)
					{
						if (viewer is not ZoomScrollViewer pianorollViewer || App.AudioPlayer == null)
						{
							return;
						}
						if (App.AudioPlayer.IsPlaying && !_vm.IsRecording)
						{
							// 再生中(録音中を除く)にユーザ操作でスクロールされた場合は、
							// オートスクロールを一時オフにします。
							if (pianorollViewer.ShouldDisableAutoScroll &&
								MusicalEditorDivision.MainWindow?.DataContext is MainViewModel vm)
							{
								// オートスクロールモード設定を「切」ではなく「一時オフ」にすべきです。
								vm.AutoScrollMode = AutoScrollMode.TemporaryOff;
								pianorollViewer.ShouldDisableAutoScroll = false;
							}
						}
						if (e.HorizontalChange != 0)
						{
							this.xRulerViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
							this.xParameterViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
						}
						if (e.VerticalChange != 0)
						{
							this.xPianorollHeaderViewer.ScrollToVerticalOffset(e.VerticalOffset);
							_vm.SaveScrollPositionNoteNumber();
						}
						// A scroll of the piano roll changes what is visible, so the drawing
						// ranges of its canvases are refreshed.
						_vm.UpdateViewport();
					}
					break;
				}
				case "xParameterViewer":
				{
					if (sender is ZoomScrollViewer sv)
					{
						if (sv is not {} pianorollViewer || App.AudioPlayer == null)
						{
							return;
						}
						if (App.AudioPlayer.IsPlaying && !_vm.IsRecording)
						{
							// 再生中(録音中を除く)にユーザ操作でスクロールされた場合は、
							// オートスクロールを一時オフにします。
							if (pianorollViewer.ShouldDisableAutoScroll &&
								MusicalEditorDivision.MainWindow?.DataContext is MainViewModel vm)
							{
								// オートスクロールモード設定を「切」ではなく「一時オフ」にすべきです。
								vm.AutoScrollMode = AutoScrollMode.TemporaryOff;
								pianorollViewer.ShouldDisableAutoScroll = false;
							}
						}
						if (e.HorizontalChange != 0)
						{
							this.xRulerViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
							this.xPianorollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
						}
						// The viewport is refreshed only while the parameter view has a nonzero
						// height, that is, while it is actually shown.
						if (this.xParameterView.ActualHeight != 0)
						{
							_vm.UpdateViewport();
						}
					}
					break;
				}
				default:
					// A viewer with an unknown name returns before any redraw or notification.
					return;
			}

			// Each drawing layer that depends on the scroll offsets is invalidated, and then the
			// view model is told that a scroll took place.
			this.xRulerView?.xGridLine?.InvalidateVisual();
			this.xPianorollHeaderView?.xKeyboard?.InvalidateVisual();
			this.xPianorollView?.xGridLine?.InvalidateVisual();
			this.xParameterView?.xGridLine?.InvalidateVisual();
			this.xParameterView?.xUIControlParameters?.InvalidateVisual();
			_vm.DoUpdateView(this, UpdateViewTypeFlag.Scrolled);
		}

		private void OnDropDownClosed(object sender, EventArgs e)
		{
			// キーボード操作を受け付けられるようにピアノロールへフォーカスを戻す
			this.xPianorollView?.Focus();
		}

		/// <summary>
		/// Puts the piano roll at the start horizontally and in the middle of its scrollable
		/// height. Example: ScrollableHeight 2000 gives a vertical offset of 1000. The canvases'
		/// drawing ranges are then refreshed.
		/// </summary>
		public void InitializePianorollViewerScroll()
		{
			this.xPianorollViewer.ScrollToHorizontalOffset(0);
			double offset = this.xPianorollViewer.ScrollableHeight / 2;
			this.xPianorollViewer.ScrollToVerticalOffset(offset);
			this.UpdateViewport();
		}

		/// <summary>
		/// Passes the current visible rectangle of the piano roll to its canvases. Seven layers
		/// (notes of the active track, vibrato, pitch bend, edited pitch, amplitude, rendered wave,
		/// lyrics) receive only the left and right edges. The notes outside the active track, the
		/// phonemes and the phoneme timing boundary lines receive the whole rectangle.
		/// </summary>
		public void UpdateViewport()
		{
			Rect rect = this.xPianorollViewer.ViewportRect();
			// 編集対象外トラックのノートは、縦方向にビューポート外でも事前描画する
			// その他はビューポートの横幅の範囲だけを描画範囲とする
			this.xPianorollView.xNoteInsideActiveTrackCanvas.UpdateViewportLinear(rect.Left, rect.Right);
			this.xPianorollView.xNoteOutsideActiveTrackCanvas.UpdateViewportLinear(rect);
			this.xPianorollView.xVibratoPitchCurveCanvas.UpdateViewportLinear(rect.Left, rect.Right);
			this.xPianorollView.xPitchBendPitchCurveCanvas.UpdateViewportLinear(rect.Left, rect.Right);
			this.xPianorollView.xEditedPitchCurveCanvas.UpdateViewportLinear(rect.Left, rect.Right);
			this.xPianorollView.xAmplitudeCurveCanvas.UpdateViewportLinear(rect.Left, rect.Right);
			this.xPianorollView.xRenderedWaveCanvas.UpdateViewportLinear(rect.Left, rect.Right);
			this.xPianorollView.xLyricCanvas.UpdateViewportLinear(rect.Left, rect.Right);
			this.xPianorollView.xPhonemeCanvas.UpdateViewportLinear(rect);
			this.xPianorollView.xPhonemeTimingBoundaryLineCanvas.UpdateViewportLinear(rect);
		}

		/// <summary>
		/// Handler for the view model's update events. typeFlags is compared with == only, so a
		/// value combining several flags matches no case and is ignored. For EditToolButtonChanged,
		/// the track type arrives boxed in addition.
		/// </summary>
		private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
		{
			if (typeFlags == UpdateViewTypeFlag.Null)
			{
				return;
			}
			switch (typeFlags)
			{
				case UpdateViewTypeFlag.ShowMusicalEditor:
				{
					this._vm.UpdatePartViews();
					break;
				}
				case UpdateViewTypeFlag.EditModeChanged:
				{
					EditModeME toolMode = this._vm.EditorMode.Mode;
					// Shows the button of the new mode within its group. Modes outside the paint
					// and pitch groups, such as Arrow or Scissors, leave the group buttons as they
					// are.
					switch (toolMode)
					{
						case EditModeME.Pencil:
						{
							this.ShowPencilToolButton();
							break;
						}
						case EditModeME.Line:
						{
							this.ShowLineToolButton();
							break;
						}
						case EditModeME.Pitch:
						{
							this.ShowPitchToolButton();
							break;
						}
						case EditModeME.PitchPencil:
						{
							this.ShowPitchPencilToolButton();
							break;
						}
						case EditModeME.PitchEraser:
						{
							this.ShowPitchEraserToolButton();
							break;
						}
					}
					break;
				}
				case UpdateViewTypeFlag.EditToolButtonChanged:
				{
					// Reconfigures the toolbar for the active track type. Any addition value other
					// than MidiAi or Midi changes nothing.
					switch (addition)
					{
						case VSMTrackType.MidiAi:
						{
							// MidiAi setup: the taller pitch list with the Pitch item, no emotion
							// tool, and the vibrato, amplitude and phoneme timing tools shown. The
							// take panel is also shown.
							this.xPitchToolGroupList.Height = MusicalEditorDivision.midiAiPitchToolGroupListHeight;
							this.xPitchToolItem.Visibility = System.Windows.Visibility.Visible;
							this._vm.MidiOnlyEditToolButtonWidth = MusicalEditorViewModel.editToolButtonHiddenWidth;
							this.xEmotionToolButton.Visibility = Visibility.Collapsed;

							// PitchPencil のボタンを Pitch のボタンに上書きしないように、
							// 条件分岐での表示非表示の分岐を追加しています。
							EditModeME toolMode = this._vm.EditorMode.PitchToolGroupMode;
							switch (toolMode)
							{
								case EditModeME.Pitch:
								{
									this.ShowPitchToolButton();
									break;
								}
								case EditModeME.PitchPencil:
								{
									this.ShowPitchPencilToolButton();
									break;
								}
								case EditModeME.PitchEraser:
								{
									this.ShowPitchEraserToolButton();
									break;
								}
								default:
								{
									this.ShowPitchToolButton();
									break;
								}
							}

							this.xVibratoToolButton.Visibility = System.Windows.Visibility.Visible;
							this.xAmplitudeToolButton.Visibility = System.Windows.Visibility.Visible;
							this.xPhonemeTimingToolButton.Visibility = System.Windows.Visibility.Visible;
							this._vm.MidiAIOnlyEditToolButtonWidth = MusicalEditorViewModel.editToolButtonShownWidth;

							// MIDI からの変更で感情モードのままになってしまう問題を修正しました。
							if (this._vm.EditorMode.Mode == EditModeME.Emotion)
							{
								this._vm.EditorMode.ChangeMode(EditModeME.Arrow);
							}

							// テイク
							this.xTakeStackPanel.Visibility = Visibility.Visible;
							break;
						}
						case VSMTrackType.Midi:
						{
							// Midi setup: the shorter pitch list without the Pitch item, the
							// AI-only tools hidden, and the emotion tool shown. A Pitch group mode
							// is shown as PitchPencil, since Midi tracks have no Pitch button.
							this.xPitchToolGroupList.Height = MusicalEditorDivision.midiPitchToolGroupListHeight;
							this.xPitchToolItem.Visibility = Visibility.Collapsed;
							this._vm.MidiAIOnlyEditToolButtonWidth = MusicalEditorViewModel.editToolButtonHiddenWidth;

							// Pitch のボタンを PichPencil のボタンに上書きしないように、
							// 条件分岐での表示非表示の分岐を追加しています。
							EditModeME toolMode = this._vm.EditorMode.PitchToolGroupMode;
							switch (toolMode)
							{
								case EditModeME.Pitch:
								case EditModeME.PitchPencil:
								{
									this.ShowPitchPencilToolButton();
									break;
								}
								case EditModeME.PitchEraser:
								{
									this.ShowPitchEraserToolButton();
									break;
								}
								default:
								{
									this.ShowPitchPencilToolButton();
									break;
								}
							}

							this.xVibratoToolButton.Visibility = Visibility.Collapsed;
							this.xAmplitudeToolButton.Visibility = Visibility.Collapsed;
							this.xPhonemeTimingToolButton.Visibility = Visibility.Collapsed;
							this.xEmotionToolButton.Visibility = Visibility.Visible;
							this._vm.MidiOnlyEditToolButtonWidth = MusicalEditorViewModel.editToolButtonShownWidth;

							// Ai からの変更で Pitch/Vibrato/Amplitude モードのままになってしまう問題を修正しました。
							switch (this._vm.EditorMode.Mode)
							{
								case EditModeME.Pitch:
								case EditModeME.Vibrato:
								case EditModeME.Amplitude:
								case EditModeME.PhonemeTiming:
								{
									this._vm.EditorMode.ChangeMode(EditModeME.Arrow);
									break;
								}
							}

							// テイク
							this.xTakeStackPanel.Visibility = Visibility.Collapsed;
							break;
						}
					}
					break;
				}
			}
		}

		#region Update Controller
		/// <summary>
		/// Attaches every editor command to the ruler, the piano roll, the parameter view and, if
		/// it was found, the main grid splitter. A routed command raised inside any of them then
		/// finds its handler on the way up. If CommandLibrary.Instance is null, no bindings are
		/// added at all.
		/// </summary>
		private void InitializeCommandBindings()
		{
			CommandLibrary library = CommandLibrary.Instance;
			if (library == null)
			{
				return;
			}
			// CommandBindings for handling command on xMusicalEditorViewer
			List<UIElement> uiElements = new List<UIElement>
			{
				this.xRulerView,
				this.xPianorollView,
				this.xParameterView
			};
			// グリッドスプリッターが存在すれば追加する
			if (MusicalEditorDivision.MainGridSplitter != null)
			{
				uiElements.Add(MusicalEditorDivision.MainGridSplitter);
			}

			foreach (UIElement element in uiElements)
			{
				// 矢印ツールへの切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetArrowEditModeCommand, MusicalEditorViewModel.SetArrowEditModeCommand));
				// 鉛筆ツールへの切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetPencilEditModeCommand, MusicalEditorViewModel.SetPencilEditModeCommand));
				// 直線ツールへの切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetLineEditModeCommand, MusicalEditorViewModel.SetLineEditModeCommand));
				// ハサミツールへの切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetScissorsEditModeCommand, MusicalEditorViewModel.SetScissorsEditModeCommand));
				// ピッチツールへの切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetPitchModeCommand, MusicalEditorViewModel.SetPitchEditModeCommand));
				// ピッチ鉛筆ツールへの切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetPitchPencilModeCommand, MusicalEditorViewModel.SetPitchPencilEditModeCommand));
				// ピッチ消しゴムツールへの切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetPitchEraserModeCommand, MusicalEditorViewModel.SetPitchEraserEditModeCommand));
				// ビブラートツールへの切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetVibratoModeCommand, MusicalEditorViewModel.SetVibratoEditModeCommand));
				// 表現ツールへの切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetAmplitudeModeCommand, MusicalEditorViewModel.SetExpressionEditModeCommand));
				// 母音タイミングツールへの切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetPhonemeTimingModeCommand, MusicalEditorViewModel.SetTimingEditModeCommand));
				// 感情ツールへの切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetEmotionModeCommand, MusicalEditorViewModel.SetEmotionEditModeCommand));
				// 描画ツールセットへの切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetPaintToolGroupCommand, MusicalEditorViewModel.SetPaintToolGroupCommand));
				// ピッチツールセットへの切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetPitchToolGroupCommand, MusicalEditorViewModel.SetPitchToolGroupCommand));
				// ブレスのバイパス設定をオンオフする
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.ToggleBreathBypassCommand, MusicalEditorViewModel.ToggleBreathBypassCommand));
				// ロボットボイスのバイパス設定をオンオフする
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.ToggleRobotVoiceBypassCommand, MusicalEditorViewModel.ToggleRobotVoiceBypassCommand));
				// 切り取り
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.EditCutCommand, MusicalEditorViewModel.EditCutCommand));
				// コピー
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.EditCopyCommand, MusicalEditorViewModel.EditCopyCommand));
				// 貼り付け
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.EditPasteCommand, MusicalEditorViewModel.EditPasteCommand));
				// 削除
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.EditRemoveCommand, MusicalEditorViewModel.EditRemoveCommand));
				// 複製
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.EditDuplicateCommand, MusicalEditorViewModel.EditDuplicateCommand));
				// すべて選択
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.EditSelectAllCommand, MusicalEditorViewModel.EditSelectAllCommand));
				// 選択パート部分表示
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.ZoomToSelectedPartsCommand, MusicalEditorViewModel.ZoomToSelectedPartsCommand));
				// クオンタイズを次へ切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.QuantizeNextCommand, MusicalEditorViewModel.QuantizeNextCommand));
				// クオンタイズを前へ切り替え
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.QuantizePreviousCommand, MusicalEditorViewModel.QuantizePreviousCommand));
				// クオンタイズ１
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.Quantize1Command, MusicalEditorViewModel.Quantize1Command));
				// クオンタイズ２
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.Quantize2Command, MusicalEditorViewModel.Quantize2Command));
				// クオンタイズ４
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.Quantize4Command, MusicalEditorViewModel.Quantize4Command));
				// クオンタイズ８
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.Quantize8Command, MusicalEditorViewModel.Quantize8Command));
				// クオンタイズ１６
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.Quantize16Command, MusicalEditorViewModel.Quantize16Command));
				// クオンタイズ３２
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.Quantize32Command, MusicalEditorViewModel.Quantize32Command));
				// クオンタイズ６４
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.Quantize64Command, MusicalEditorViewModel.Quantize64Command));
				// クオンタイズ3連符
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.QuantizeTripletCommand, MusicalEditorViewModel.QuantizeTripletCommand));
				// クオンタイズオフ
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.QuantizeOffCommand, MusicalEditorViewModel.QuantizeOffCommand));
				// 選択音符全クオンタイズ
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.FullQuantizeNotesCommand, MusicalEditorViewModel.FullQuantizeNotesCommand));
				// 選択音符半クオンタイズ
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.HalfQuantizeNotesCommand, MusicalEditorViewModel.HalfQuantizeNotesCommand));
				// コントロールパラメータの初期化
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.ResetControlParametersToDefaultCommand, MusicalEditorViewModel.ResetControlParametersToDefaultCommand));
				// 選択部分にマーカーを付ける
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetMarkersToSelectedPartsCommand, MusicalEditorViewModel.SetMarkersToSelectedPartsCommand));
				// 左へグリッド分移動
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.RewindByGridCommand, MusicalEditorViewModel.RewindByGridCommand));
				// 右へグリッド分移動
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.ForwardByGridCommand, MusicalEditorViewModel.ForwardByGridCommand));
				// 歌詞挿入
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.InsertLyricsCommand, MusicalEditorViewModel.InsertLyricsCommand));
				// 発音記号変換
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.ConvertPhoneticSymbolsCommand, MusicalEditorViewModel.ConvertPhoneticSymbolsCommand));
				// 歌詞入力モードの切り替え、歌詞入力、音素記号入力
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.ChangeInputtingModeCommand, MusicalEditorViewModel.ChangeInputtingModeCommand));
				// The two commands below pick the letter or the phonetic-symbol input mode
				// directly, next to the toggle above.
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.LyricInputModeLetterCommand, MusicalEditorViewModel.LyricInputModeLetterCommand));
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.LyricInputModePhoneticSymbolCommand, MusicalEditorViewModel.LyricInputModePhoneticSymbolCommand));
				// コントロールパラメータ領域を閉じる
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.CloseControlParameterAreaCommand, MusicalEditorViewModel.CloseControlParameterAreaCommand));
				// 再生ガイド音
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.TogglePlaybackGuideSoundCommand, MusicalEditorViewModel.TogglePlaybackGuideSoundCommand));
				// 母音ロック
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.TogglePhonemeLockCommand, MusicalEditorViewModel.TogglePhonemeLockCommand));
				// インポート > 歌詞 のコマンド
				// 歌詞をずらす(左へ)
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.ShiftLyricsLeftCommand, MusicalEditorViewModel.ShiftLyricsLeftCommand));
				// 歌詞をずらす(右へ)
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.ShiftLyricsRightCommand, MusicalEditorViewModel.ShiftLyricsRightCommand));
				// 歌詞をリセット
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.ResetLyricsCommand, MusicalEditorViewModel.ResetLyricsCommand));
				// 休符挿入
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.InsertRestCommand, MusicalEditorViewModel.InsertRestCommand));
				// 移調コマンド
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.TransposeNoteCommand, MusicalEditorViewModel.TransposeNoteCommand));
				#region ステップ2追加項目
				// ノートプロパティ
				// 選択音符をスタッカートにする
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.StaccatoNoteCommand, MusicalEditorViewModel.StaccatoNoteCommand));
				// 選択音符を細かくする
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.DivideNoteCommand, MusicalEditorViewModel.DivideNoteCommand));
				// 複数音符結合
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.JoinEventsCommand, MusicalEditorViewModel.JoinNotesCommand));
				// 歌詞抽出
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.ExtractLyricsCommand, MusicalEditorViewModel.ExtractLyricsCommand));
				// 均しのUndo/Redoに対応させるためにMusicalEditorDivisionコードビハインド側にコマンド登録しました
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.NormalizeNoteCommand, MusicalEditorViewModel.NormalizeNoteCommand));
				// 分割のUndo/Redoに対応させるためにMusicalEditorDivisionコードビハインド側にコマンド登録しました
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SplitNoteCommand, MusicalEditorViewModel.SplitNoteCommand));
				// プロパティコピー&ペーストのUndo/Redoに対応させるためにMusicalEditorDivisionコードビハインド側にコマンド登録しました
				element.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.PasteNotePropertyCommand, MusicalEditorViewModel.PasteNotePropertyCommand));
				#endregion ステップ2追加項目
			}
		}
		#endregion Update Controller

		#region Quick Menu Controller

		/// <summary>
		/// Returns the voice bank just before the current selection in _vm.PartInfoVoiceBanks. The
		/// current one is found by CompID rather than by reference. The result is null when nothing
		/// valid is selected or the selection is already the first item (index 0 - 1 = -1).
		/// </summary>
		public Ralleria.VOCALOID.VDM.VoiceBank GetPreviousVoiceBank()
		{
			if (xVoiceBankComboBox.SelectedItem is not VoiceBank currentVoiceBank)
			{
				return null;
			}
			int currentVoiceBankIndex = this.IndexOfVoiceBank(currentVoiceBank);
			if (currentVoiceBankIndex == -1)
			{
				return null;
			}
			int previousVoiceBankIndex = currentVoiceBankIndex - 1;
			if (0 <= previousVoiceBankIndex && previousVoiceBankIndex < _vm.PartInfoVoiceBanks.Count)
			{
				return _vm.PartInfoVoiceBanks[previousVoiceBankIndex];
			}
			return null;
		}

		/// <summary>
		/// Counterpart of GetPreviousVoiceBank. It returns null when the current voice bank is the
		/// last item.
		/// </summary>
		public VoiceBank GetNextVoiceBank()
		{
			if (xVoiceBankComboBox.SelectedItem is not VoiceBank currentVoiceBank)
			{
				return null;
			}
			int currentVoiceBankIndex = this.IndexOfVoiceBank(currentVoiceBank);
			if (currentVoiceBankIndex == -1)
			{
				return null;
			}
			int nextVoiceBankIndex = currentVoiceBankIndex + 1;
			if (0 <= nextVoiceBankIndex && nextVoiceBankIndex < _vm.PartInfoVoiceBanks.Count)
			{
				return _vm.PartInfoVoiceBanks[nextVoiceBankIndex];
			}
			return null;
		}

		/// <summary>
		/// Linear search by CompID. It returns the first match, or -1 for null or for a CompID that
		/// is not in the list.
		/// </summary>
		private int IndexOfVoiceBank(VoiceBank voiceBank)
		{
			if (voiceBank == null)
			{
				return -1;
			}
			for(var i = 0; i < _vm.PartInfoVoiceBanks.Count; i++)
			{
				var bank = _vm.PartInfoVoiceBanks[i];
				if(bank.CompID == voiceBank.CompID)
				{
					return i;
				}
			}
			return -1;
		}

		private void OnClickVoiceBankPrev(object sender, RoutedEventArgs e)
		{
			var voiceBank = this.GetPreviousVoiceBank();
			if (voiceBank == null)
			{
				return;
			}
			this.SetVoiceBankToPart(voiceBank);
		}

		private void OnClickVoiceBankNext(object sender, RoutedEventArgs e)
		{
			var voiceBank = this.GetNextVoiceBank();
			if (voiceBank == null)
			{
				return;
			}
			this.SetVoiceBankToPart(voiceBank);
		}

		/// <summary>
		/// Applies a voice bank the user picked. Selections made through
		/// UpdateVoiceBankComboBoxSelectedItem are skipped by the flag.
		/// </summary>
		private void OnVoiceBankComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// 楽曲再生中に前後ボイスボタンを押すと、UpdateVoiceBankComboBox によって選択番号が変更されて
			// おかしな音色に変更される問題を回避するための分岐です。
			if (this.isVoiceBankComboBoxSelectionProgramaticallyChanging)
			{
				return;
			}

			var voiceBank = xVoiceBankComboBox.SelectedItem as VoiceBank;
			if (voiceBank == null)
			{
				return;
			}

			this.SetVoiceBankToPart(voiceBank);
		}

		/// <summary>
		/// Returns the style of the nearest earlier non-separator item, looked up by its Id; it is
		/// null when there is none.
		/// </summary>
		public Ralleria.VOCALOID.VSStyle.Style GetPreviousStyle()
		{
			if (xStyleComboBox.SelectedItem is not StyleComboBoxItem currentStyleComboBoxItem)
			{
				return null;
			}

			var styleComboBoxItem = this.AdjacentStyleComboBoxItem(currentStyleComboBoxItem, Direction.Previous);
			if (styleComboBoxItem == null)
			{
				return null;
			}

			return _vm.GetStyleFromId(styleComboBoxItem.Id);
		}

		public Ralleria.VOCALOID.VSStyle.Style GetNextStyle()
		{
			if (xStyleComboBox.SelectedItem is not StyleComboBoxItem currentStyleComboBoxItem)
			{
				return null;
			}
			var styleComboBoxItem = this.AdjacentStyleComboBoxItem(currentStyleComboBoxItem, Direction.Next);
			if (styleComboBoxItem == null)
			{
				return null;
			}
			
			return _vm.GetStyleFromId(styleComboBoxItem.Id);
		}

		/// <summary>
		/// Walks from item toward direction one step at a time, skipping separator items.
		/// ElementAtOrDefault gives null past either end, which ends the loop. Example: [A,
		/// separator, B] searching Previous from B checks index 1 (a separator) and then returns A;
		/// searching Previous from A reaches index -1 and returns null.
		/// </summary>
		private StyleComboBoxItem AdjacentStyleComboBoxItem(StyleComboBoxItem item, Direction direction)
		{
			if (item == null)
			{
				return null;
			}
			// 区切り項目は飛ばして隣の項目を探します。
			var index = _vm.PartInfoStyles.IndexOf(item);
			if (index == -1)
			{
				return null;
			}

			var delta = direction == Direction.Previous ? -1 : 1;
			var adjacentItemIndex = index + delta;
			var adjacentItem = _vm.PartInfoStyles.ElementAtOrDefault(adjacentItemIndex);
			while (adjacentItem != null)
			{
				if (!adjacentItem.IsSeparator)
				{
					return adjacentItem;
				}
				else
				{
					adjacentItemIndex += delta;
					adjacentItem = _vm.PartInfoStyles.ElementAtOrDefault(adjacentItemIndex);
				}
			}

			return null;
		}

		private enum Direction
		{
			Previous,
			Next,
		}

		private void OnClickStylePrev(object sender, RoutedEventArgs e)
		{
			var style = this.GetPreviousStyle();
			if (style == null)
			{
				return;
			}
			this.SetStyleToPart(style);
		}

		private void OnClickStyleNext(object sender, RoutedEventArgs e)
		{
			var style = this.GetNextStyle();
			if (style == null)
			{
				return;
			}
			this.SetStyleToPart(style);
		}

		/// <summary>
		/// Same guard as the voice bank handler; the selected item is turned into a style through
		/// the view model.
		/// </summary>
		private void OnStyleComboBoxSelectionChanged(object? sender, SelectionChangedEventArgs e)
		{
			// 楽曲再生中に前後ボイスボタンを押すと、UpdateStyleComboBox によって選択番号が変更されて
			// おかしな音色に変更される問題を回避するための分岐です。
			if (isStyleComboBoxSelectionProgramaticallyChanging)
			{
				return;
			}
			if (xStyleComboBox.SelectedItem is StyleComboBoxItem item)
			{
				var style = _vm.GetStyleFromItem(item);
				this.SetStyleToPart(style);		// nullは想定しない	
			}
		}

		private void OnRobotVoiceComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// 楽曲再生中に前後ボイスボタンを押すと、UpdateRobotVoiceComboBox によって選択番号が変更されて
			// おかしな音色に変更される問題を回避するための分岐です。
			if (this.isRobotVoiceComboBoxSelectionProgramaticallyChanging)
			{
				return;
			}
			if (xRobotVoiceComboBox.SelectedItem is not RobotVoiceComboBoxItem robotVoiceComboBoxItem)
			{
				return;
			}
			// Only the mode of the chosen item is applied.
			this.SetRobotVoiceToPart(robotVoiceComboBoxItem.Mode);
		}

		private void OnBreathComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// 楽曲再生中に前後ボイスボタンを押すと、UpdateBreathComboBox によって選択番号が変更されて
			// おかしな音色に変更される問題を回避するための分岐です。
			if (this.isBreathComboBoxSelectionProgramaticallyChanging)
			{
				return;
			}
			if (xBreathComboBox.SelectedItem is not BreathComboBoxItem breathComboBoxItem)
			{
				return;
			}
			// Breath carries both a mode and an optional type. A null type changes only the mode.
			this.SetBreathToPart(breathComboBoxItem.Mode, breathComboBoxItem.Type);
		}

	#region Take
		/// <summary>
		/// Moves the selection back one item when it is above the first one, and applies the
		/// selected item's lane to the part.
		/// </summary>
		private void OnClickTakePrev(object sender, RoutedEventArgs e)
		{
			if (xTakeComboBox.SelectedIndex > 0)
			{
				xTakeComboBox.SelectedIndex -= 1;
				if (xTakeComboBox.SelectedItem is not TakeComboBoxItem takeComboBoxItem)
				{
					return;
				}
				this.SetTakeToPart(takeComboBoxItem.Lane);
			}
		}

		/// <summary>
		/// Moves the selection forward one item and applies the selected item's lane to the part.
		/// </summary>
		private void OnClickTakeNext(object sender, RoutedEventArgs e)
		{
			if (xTakeComboBox.SelectedIndex < xTakeComboBox.Items.Count)
			{
				xTakeComboBox.SelectedIndex += 1;
				if (xTakeComboBox.SelectedItem is not TakeComboBoxItem takeComboBoxItem)
				{
					return;
				}
				this.SetTakeToPart(takeComboBoxItem.Lane);
			}
		}
		/// <summary>
		/// The flag stops selections made by UpdateTakeComboBoxSelectedItem from writing back to
		/// the part.
		/// </summary>
		private void OnTakeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// UpdateTakeComboBox によって選択番号が変更されていたら、
			// UI操作によりトラックに変更をもたらす SetTakeToPart を呼び出してはいけないわけです。
			if (this.isTakeComboBoxSelectionProgramaticallyChanging)
			{
				return;
			}
			if (!(xTakeComboBox.SelectedItem is TakeComboBoxItem takeComboBoxItem))
			{
				return;
			}
			this.SetTakeToPart(takeComboBoxItem.Lane);
		}
		#endregion Take

		#region SetEffect
		/// <summary>
		/// Puts voiceBank on the active Midi part inside one transaction and may replace the style
		/// with the bank's default. It returns without change for a null bank, no active
		/// WIVSMMidiPart, no default style, or a bank whose CompID is already in use. The ID
		/// compared is AiVoiceBankID or VoiceBankID, depending on the part. A bank that is too old
		/// or too new only shows an error message; the change still goes on.
		/// </summary>
		private void SetVoiceBankToPart(Ralleria.VOCALOID.VDM.VoiceBank voiceBank)
		{
			if (voiceBank is null ||
				_vm.Sequence?.ActivePart as WIVSMMidiPart is not {} activePart ||
				activePart.EffectManager?.GetVoiceDefaultStyle(voiceBank) is not Ralleria.VOCALOID.VSStyle.Style style)
			{
				return;
			}

			if ((activePart.IsAi ? activePart.AiVoiceBankID : activePart.VoiceBankID) == voiceBank.CompID)
			{
				return;     // 既に同じ音色(ボイスバンク)が設定されているので変更する必要は無い
			}

			// 古いバージョンの音源を選択できるのは、ユーザ音源フォルダに配置された場合のみです。
			if (voiceBank.IsVersionTooOld)
			{
				MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Wave_OldVoiceBank_Error ?? "");
			}
			else if (voiceBank.IsVersionTooNew)
			{
				MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Wave_OldEditor_Error ?? "");
			}

			Sequence activeSequence = _vm.Sequence;
			using (var tran = new Transaction(activeSequence))
			{
				// Captured before SetVoiceBank, so the check reflects the style state the part had
				// with the previous bank.
				bool isDefaultStyleBeforeChange = !activePart.IsChangedStyle();   // 変更前にデフォルトスタイルなら変更後にもすげ替える
				tran.Result = activePart.SetVoiceBank(voiceBank);
				if (tran.Result)
				{
					// The style is left alone when the part already uses that preset ID and the
					// style has no edits. Returning inside the using block still disposes the
					// transaction.
					if (activePart.StylePresetID == style.Id && !activePart.IsDirtyStyle())
					{
						return;
					}

					if (!this.ShouldReplacingDefaultStyle(isDefaultStyleBeforeChange))
					{
						return;
					}

					// A failed style change sets the whole transaction's Result to false, even
					// though SetVoiceBank succeeded.
					if (!activePart.SetStyle(style, true))
					{
						tran.Result = false;
					}
				}
			}
		}

		/// <summary>
		/// Replaces the style only when the setting is Confirm ("check"); "keep" never replaces. A
		/// style that was still the default is replaced silently; otherwise the user is asked and the
		/// answer is sent to analytics.
		/// </summary>
		private bool ShouldReplacingDefaultStyle(bool isDefaultStyleBeforeChange)
		{
			if (UserSettings.Instance.StylePresetChangeMode != StylePresetChangeMode.Confirm)
			{
				return false;
			}

			if (isDefaultStyleBeforeChange)
			{
				return true;
			}

			// Only a Yes result counts as consent to change the style; any other MessageBoxResult
			// keeps it.
			var result = MessageBoxDeliverer.CustomQuestion(
				Properties.Resources.MsgBox_StylePresetChange_Confirm ?? "",
				Properties.Resources.MsgBox_ChangeStyleButton ?? "",
				Properties.Resources.MsgBox_KeepStyleButton ?? "",
				MessageBoxImage.Question) == MessageBoxResult.Yes;

			AnalyticsController.Instance.SendConfirmStylePresetReplacement(result);
			return result;
		}

		/// <summary>
		/// Applies style to the active Midi part inside a transaction while a tracker guard records
		/// ChangeStylePreset events. The analytics event is sent afterwards, only if at least one
		/// such event was recorded and the part's voice bank has a name. Setting the style the part
		/// already has may therefore send nothing.
		/// </summary>
		private void SetStyleToPart(Ralleria.VOCALOID.VSStyle.Style style)
		{
			if (style is null ||
				_vm.Sequence?.ActivePart as WIVSMMidiPart is not {} activePart)
			{
				return;
			}

			using (new ScopedEventTrackerGuard(ScopedEventTracker.Instance, [TrackedEventKind.ChangeStylePreset]))
			{
				using (var tran = new Transaction(_vm.Sequence))
				{
					tran.Result = activePart.SetStyle(style, true);
				}
			}

			if (ScopedEventTracker.Instance.Events(TrackedEventKind.ChangeStylePreset).Count > 0)
			{
				if (activePart.VoiceBank()?.Name is string voiceBankName)
				{
					AnalyticsController.Instance.SendChangeStylePreset(
						AnalyticsEventLocation.MusicalEditor,
						voiceBankName,
						style.Name);
				}
			}
		}

		/// <summary>
		/// Applies the robot voice mode to the active Midi part in a transaction, with Result
		/// holding the outcome.
		/// </summary>
		private void SetRobotVoiceToPart(VSMRobotVoiceMode robotVoiceMode)
		{
			Sequence activeSequence = _vm.Sequence;
			if (_vm.Sequence?.ActivePart as WIVSMMidiPart is not {} activePart)
			{
				return;
			}

			using (var tran = new Transaction(activeSequence))
			{
				tran.Result = activePart.SetRobotVoiceMode(robotVoiceMode);
			}
		}

		/// <summary>
		/// Sets the breath mode first and stops if that fails, so the type is set only after a
		/// successful mode change and only when a type was given.
		/// </summary>
		private void SetBreathToPart(VSMBreathMode breathMode, VSMBreathType? breathType)
		{
			Sequence activeSequence = _vm.Sequence;
			if (_vm.Sequence?.ActivePart as WIVSMMidiPart is not {} activePart)
			{
				return;
			}

			using (var tran = new Transaction(activeSequence))
			{
				tran.Result = activePart.SetBreathMode(breathMode);
				if (!tran.Result)
				{
					return;
				}

				if (breathType is { } type)
				{
					tran.Result = activePart.SetBreathType(type);
				}
			}
		}

		/// <summary>
		/// Switches the active Midi part to the take on the given lane, inside a transaction.
		/// </summary>
		private void SetTakeToPart(int lane)
		{
			Sequence activeSequence = _vm.Sequence;
			if (_vm.Sequence?.ActivePart as WIVSMMidiPart is not {} activePart)
			{
				return;
			}

			using (var tran = new Transaction(activeSequence))
			{
				tran.Result = activePart.SetTake(lane);
			}
		}
		#endregion SetEffect
		#region Update Methods
		/// <summary>
		/// Reflects the view model's guide-sound setting; OnLoaded calls it because the setting can
		/// change in another editor.
		/// </summary>
		public void UpdatePlaybackGuideSoundToggleButton()
		{
			xPlaybackGuideSoundToggleButton.IsChecked = _vm.IsPlaybackGuideSoundEnabled;
		}

		/// <summary>
		/// Selects the list entry whose CompID matches the active part's voice bank. Previous is
		/// disabled at index 0 and Next at the last index. Without an active part, or without a
		/// matching entry, the selection is cleared and all three controls are disabled.
		/// </summary>
		public void UpdateVoiceBankComboBox()
		{
			if (_vm.ActivePart?.VoiceBank() is {} voiceBank && _vm.PartInfoVoiceBanks.FirstOrDefault(voice => voice.CompID == voiceBank.CompID) is {} selectedVoiceBank)
			{
				this.UpdateVoiceBankComboBoxSelectedItem(selectedVoiceBank);

				this.xPrevVoiceButton.IsEnabled = this.xVoiceBankComboBox.SelectedIndex != 0;
				this.xNextVoiceButton.IsEnabled = this.xVoiceBankComboBox.SelectedIndex != this.xVoiceBankComboBox.Items.Count - 1;
				this.xVoiceBankComboBox.IsEnabled = true;
			}
			else
			{
				this.UpdateVoiceBankComboBoxSelectedItem(null);
				this.xPrevVoiceButton.IsEnabled = false;
				this.xNextVoiceButton.IsEnabled = false;
				this.xVoiceBankComboBox.IsEnabled = false;
			}
		}

		/// <summary>
		/// Unlike the other Update methods, this one does not pick the selection. It enables the
		/// controls only when isEnabled is true and an item is already selected, with Previous and
		/// Next disabled at the first and last index.
		/// </summary>
		public void UpdateStyleComboBox(bool isEnabled)
		{
			if (isEnabled && xStyleComboBox.SelectedItem is StyleComboBoxItem)
			{
				this.xPrevStyleButton.IsEnabled = xStyleComboBox.SelectedIndex != 0;
				this.xNextStyleButton.IsEnabled = xStyleComboBox.SelectedIndex != xStyleComboBox.Items.Count - 1;
				this.xStyleComboBox.IsEnabled = true;
			}
			else
			{
				this.xStyleComboBox.IsEnabled = false;
				this.xPrevStyleButton.IsEnabled = false;
				this.xNextStyleButton.IsEnabled = false;
			}
		}

		/// <summary>
		/// The toggle shows the effect as on when it is not bypassed. Without a matching mode
		/// entry, the selection is cleared and the toggle is disabled and unchecked.
		/// </summary>
		public void UpdateRobotVoiceComboBox()
		{
			if (_vm.ActivePart?.RobotVoiceEffect is {} robotVoiceEffect &&
				_vm.PartInfoRobotVoices.FirstOrDefault(item => item.Mode == robotVoiceEffect.RobotVoiceMode) is {} selectedRobotVoiceComboBoxItem)
			{
				this.UpdateRobotVoiceComboBoxSelectedItem(selectedRobotVoiceComboBoxItem);

				this.xRobotVoiceToggleButton.IsEnabled = true;
				this.xRobotVoiceToggleButton.IsChecked = !robotVoiceEffect.IsBypassed;
			}
			else
			{
				this.UpdateRobotVoiceComboBoxSelectedItem(null);
				this.xRobotVoiceToggleButton.IsEnabled = false;
				this.xRobotVoiceToggleButton.IsChecked = false;
			}
		}

		/// <summary>
		/// Selects the breath entry matching the part's effect. AI parts match by mode only, other
		/// parts by both mode and type. Without a match, or without an active part or breath
		/// effect, the selection is cleared and the toggle is disabled and unchecked.
		/// </summary>
		public void UpdateBreathComboBox()
		{
			if (_vm.ActivePart?.BreathEffect is not { } breathEffect || _vm.ActivePart is not {} activePart)
			{
				this.UpdateBreathComboBoxSelectedItem(null);
				this.xBreathToggleButton.IsEnabled = false;
				this.xBreathToggleButton.IsChecked = false;
				return;
			}

			if (activePart.IsAi){
				// AI はブレスの種類を区別しない
				if (_vm.PartInfoBreaths.FirstOrDefault(item => item.Mode == breathEffect.BreathMode) is { } selectedBreathComboBoxItem) {
					this.UpdateBreathComboBoxSelectedItem(selectedBreathComboBoxItem);
					this.xBreathToggleButton.IsEnabled = true;
					this.xBreathToggleButton.IsChecked = !breathEffect.IsBypassed;
				}
				else {
					this.UpdateBreathComboBoxSelectedItem(null);
					this.xBreathToggleButton.IsEnabled = false;
					this.xBreathToggleButton.IsChecked = false;
				}
			} else {
				// 非AI
				if (_vm.PartInfoBreaths.FirstOrDefault(item => item.Mode == breathEffect.BreathMode &&
				               item.Type == breathEffect.BreathType) is { } selectedBreathComboBoxItem) {
					this.UpdateBreathComboBoxSelectedItem(selectedBreathComboBoxItem);
					this.xBreathToggleButton.IsEnabled = true;
					this.xBreathToggleButton.IsChecked = !breathEffect.IsBypassed;
				}
				else {
					this.UpdateBreathComboBoxSelectedItem(null);
					this.xBreathToggleButton.IsEnabled = false;
					this.xBreathToggleButton.IsChecked = false;
				}
			}
		}

		/// <summary>
		/// Selects the take entry on the part's current lane, and disables Previous at the first
		/// entry and Next at the last. Without a take effect or a matching lane, everything is
		/// disabled.
		/// </summary>
		public void UpdateTakeComboBox()
		{
			if (_vm.ActivePart?.TakeEffect is {} takeEffect &&
				_vm.PartInfoTakes.FirstOrDefault(take => take.Lane == takeEffect.Lane) is {} selectedTakeComboBoxItem)
			{
				this.UpdateTakeComboBoxSelectedItem(selectedTakeComboBoxItem);

				this.xPrevTakeButton.IsEnabled = this.xTakeComboBox.SelectedIndex != 0;
				this.xNextTakeButton.IsEnabled = this.xTakeComboBox.SelectedIndex != this.xTakeComboBox.Items.Count - 1;
				this.xTakeComboBox.IsEnabled = true;
			}
			else
			{
				this.UpdateTakeComboBoxSelectedItem(null);
				this.xPrevTakeButton.IsEnabled = false;
				this.xNextTakeButton.IsEnabled = false;
				this.xTakeComboBox.IsEnabled = false;
			}
		}

		/// <summary>
		/// SelectedItem raises SelectionChanged during the assignment itself, so the flag is true
		/// exactly while the handler runs and the handler returns early. The four methods below
		/// follow the same pattern.
		/// </summary>
		private void UpdateVoiceBankComboBoxSelectedItem(Ralleria.VOCALOID.VDM.VoiceBank voiceBank)
		{
			this.isVoiceBankComboBoxSelectionProgramaticallyChanging = true;
			this.xVoiceBankComboBox.SelectedItem = voiceBank;
			this.isVoiceBankComboBoxSelectionProgramaticallyChanging = false;
		}

		public void UpdateStyleComboBoxSelectedItem(StyleComboBoxItem styleComboBoxItem)
		{
			this.isStyleComboBoxSelectionProgramaticallyChanging = true;
			this.xStyleComboBox.SelectedItem = styleComboBoxItem;
			this.isStyleComboBoxSelectionProgramaticallyChanging = false;
		}

		private void UpdateRobotVoiceComboBoxSelectedItem(RobotVoiceComboBoxItem robotVoiceComboBoxItem)
		{
			this.isRobotVoiceComboBoxSelectionProgramaticallyChanging = true;
			this.xRobotVoiceComboBox.SelectedItem = robotVoiceComboBoxItem;
			this.isRobotVoiceComboBoxSelectionProgramaticallyChanging = false;
		}

		private void UpdateBreathComboBoxSelectedItem(BreathComboBoxItem breathComboBoxItem)
		{
			this.isBreathComboBoxSelectionProgramaticallyChanging = true;
			this.xBreathComboBox.SelectedItem = breathComboBoxItem;
			this.isBreathComboBoxSelectionProgramaticallyChanging = false;
		}

		private void UpdateTakeComboBoxSelectedItem(TakeComboBoxItem takeComboBoxItem)
		{
			this.isTakeComboBoxSelectionProgramaticallyChanging = true;
			this.xTakeComboBox.SelectedItem = takeComboBoxItem;
			this.isTakeComboBoxSelectionProgramaticallyChanging = false;
		}

		#endregion Update Methods

		#endregion Quick Menu Controller
		#region Change tool

		/// <summary>
		/// Clicking the pencil button while pencil is already the active mode toggles the paint
		/// list, opening it right under the button. When pencil is not active the method returns,
		/// and the click only selects the tool. The four handlers below do the same for their own
		/// buttons and lists.
		/// </summary>
		private void PencilToolButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (_vm.EditorMode.Mode != EditModeME.Pencil)
			{
				return;
			}
			if (xPencilToolGroupList.Visibility == Visibility.Visible)
			{
				this.xPencilToolGroupList.Visibility = Visibility.Collapsed;
			}
			else
			{
				var offset = xPencilToolButton.TransformToAncestor(this).Transform(new Point(0, 0));
				var size = new Thickness(
					offset.X,
					offset.Y + (xPencilToolButton.Height),
					0,
					0);

				xPencilToolGroupList.Margin = size;
				xPencilToolGroupList.Visibility = Visibility.Visible;
			}
		}
		private void LineToolButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (_vm.EditorMode.Mode != EditModeME.Line)
			{
				return;
			}
			if (xPencilToolGroupList.Visibility == Visibility.Visible)
			{
				this.xPencilToolGroupList.Visibility = Visibility.Collapsed;
			}
			else
			{
				var offset = xLineToolButton.TransformToAncestor(this).Transform(new Point(0, 0));
				var size = new Thickness(
					offset.X,
					offset.Y + (xLineToolButton.Height),
					0,
					0);

				xPencilToolGroupList.Margin = size;
				xPencilToolGroupList.Visibility = Visibility.Visible;
			}
		}
		private void PitchToolButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (_vm.EditorMode.Mode != EditModeME.Pitch)
			{
				return;
			}
			if (xPitchToolGroupList.Visibility == Visibility.Visible)
			{
				xPitchToolGroupList.Visibility = Visibility.Collapsed;
			}
			else
			{
				var offset = xPitchToolButton.TransformToAncestor(this).Transform(new Point(0, 0));
				var size = new Thickness(
					offset.X,
					offset.Y + (xPitchToolButton.Height),
					0,
					0);

				xPitchToolGroupList.Margin = size;
				xPitchToolGroupList.Visibility = Visibility.Visible;
			}
		}
		private void PitchPencilToolButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (_vm.EditorMode.Mode != EditModeME.PitchPencil)
			{
				return;
			}
			if (xPitchToolGroupList.Visibility == Visibility.Visible)
			{
				xPitchToolGroupList.Visibility = Visibility.Collapsed;
			}
			else
			{
				var offset = xPitchPencilToolButton.TransformToAncestor(this).Transform(new Point(0, 0));
				var size = new Thickness(
					offset.X,
					offset.Y + (xPitchPencilToolButton.Height),
					0,
					0);

				xPitchToolGroupList.Margin = size;
				xPitchToolGroupList.Visibility = Visibility.Visible;
			}
		}
		private void PitchEraserToolButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (_vm.EditorMode.Mode != EditModeME.PitchEraser)
			{
				return;
			}
			if (xPitchToolGroupList.Visibility == Visibility.Visible)
			{
				xPitchToolGroupList.Visibility = Visibility.Collapsed;
			}
			else
			{
				var offset = xPitchEraserToolButton.TransformToAncestor(this).Transform(new Point(0, 0));
				var size = new Thickness(
					offset.X,
					offset.Y + (xPitchEraserToolButton.Height),
					0,
					0);

				xPitchToolGroupList.Margin = size;
				xPitchToolGroupList.Visibility = Visibility.Visible;
			}
		}

		#region select item methods
		/// <summary>
		/// Choosing the pencil item switches the mode and swaps the visible group button to pencil,
		/// unless pencil is already active. The list closes in both cases. The four item handlers
		/// below follow the same pattern for their own modes.
		/// </summary>
		private void PencilModeItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (_vm.EditorMode.Mode != EditModeME.Pencil)
			{
				_vm.SetPencilMode();
				this.xPencilToolButton.Width = pencilToolGroupButtonWidth;
				this.xPencilToolButton.Margin = this.pencilToolGroupButtonMargin;
				this.xPencilToolButton.Visibility = Visibility.Visible;
				this.xLineToolButton.Width = pencilToolGroupButtonHiddenWidth;
				this.xLineToolButton.Margin = this.pencilToolGroupButtonHiddenMargin;
				this.xLineToolButton.Visibility = Visibility.Collapsed;
			}
			xPencilToolGroupList.Visibility = Visibility.Collapsed;
		}

		private void LineModeItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (_vm.EditorMode.Mode != EditModeME.Line)
			{
				_vm.SetLineMode();
				this.xPencilToolButton.Width = pencilToolGroupButtonHiddenWidth;
				this.xPencilToolButton.Margin = this.pencilToolGroupButtonHiddenMargin;
				this.xPencilToolButton.Visibility = Visibility.Collapsed;
				this.xLineToolButton.Width = pencilToolGroupButtonWidth;
				this.xLineToolButton.Margin = this.pencilToolGroupButtonMargin;
				this.xLineToolButton.Visibility = Visibility.Visible;
			}
			xPencilToolGroupList.Visibility = Visibility.Collapsed;
		}

		private void PitchModeItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (_vm.EditorMode.Mode != EditModeME.Pitch)
			{
				_vm.SetPitchMode();
				this.xPitchToolButton.Width = pencilToolGroupButtonWidth;
				this.xPitchToolButton.Margin = this.pencilToolGroupButtonMargin;
				this.xPitchToolButton.Visibility = Visibility.Visible;
				this.xPitchPencilToolButton.Width = pencilToolGroupButtonHiddenWidth;
				this.xPitchPencilToolButton.Margin = this.pencilToolGroupButtonHiddenMargin;
				this.xPitchPencilToolButton.Visibility = Visibility.Collapsed;
				this.xPitchEraserToolButton.Width = pencilToolGroupButtonHiddenWidth;
				this.xPitchEraserToolButton.Margin = this.pencilToolGroupButtonHiddenMargin;
				this.xPitchEraserToolButton.Visibility = Visibility.Collapsed;
			}
			xPitchToolGroupList.Visibility = Visibility.Collapsed;
		}

		private void PitchPencilModeItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (_vm.EditorMode.Mode != EditModeME.PitchPencil)
			{
				_vm.SetPitchPencilMode();
				xPitchToolButton.Width = pencilToolGroupButtonHiddenWidth;
				xPitchToolButton.Margin = pencilToolGroupButtonHiddenMargin;
				xPitchToolButton.Visibility = Visibility.Collapsed;
				xPitchPencilToolButton.Width = pencilToolGroupButtonWidth;
				xPitchPencilToolButton.Margin = pencilToolGroupButtonMargin;
				xPitchPencilToolButton.Visibility = Visibility.Visible;
				xPitchEraserToolButton.Width = pencilToolGroupButtonHiddenWidth;
				xPitchEraserToolButton.Margin = pencilToolGroupButtonHiddenMargin;
				xPitchEraserToolButton.Visibility = Visibility.Collapsed;
			}
			xPitchToolGroupList.Visibility = Visibility.Collapsed;
		}

		private void PitchEraserModeItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (_vm.EditorMode.Mode != EditModeME.PitchEraser)
			{
				_vm.SetPitchEraserMode();
				this.xPitchToolButton.Width = pencilToolGroupButtonHiddenWidth;
				this.xPitchToolButton.Margin = this.pencilToolGroupButtonHiddenMargin;
				this.xPitchToolButton.Visibility = Visibility.Collapsed;
				this.xPitchPencilToolButton.Width = pencilToolGroupButtonHiddenWidth;
				this.xPitchPencilToolButton.Margin = this.pencilToolGroupButtonHiddenMargin;
				this.xPitchPencilToolButton.Visibility = Visibility.Collapsed;
				this.xPitchEraserToolButton.Width = pencilToolGroupButtonWidth;
				this.xPitchEraserToolButton.Margin = this.pencilToolGroupButtonMargin;
				this.xPitchEraserToolButton.Visibility = Visibility.Visible;
			}
			xPitchToolGroupList.Visibility = Visibility.Collapsed;
		}
		#endregion

		#region show item methods
		/// <summary>
		/// Shows the pencil button and hides the line button. It returns early if pencil is already
		/// visible, so calling it repeatedly is harmless. Example: with line shown, pencil becomes
		/// width 38 with margin 1, and line becomes width 0 and collapsed.
		/// </summary>
		private void ShowPencilToolButton()
		{
			if (this.xPencilToolButton.Visibility == Visibility.Visible) return;

			this.xPencilToolButton.Width = pencilToolGroupButtonWidth;
			this.xPencilToolButton.Margin = this.pencilToolGroupButtonMargin;
			this.xPencilToolButton.Visibility = Visibility.Visible;
			this.xLineToolButton.Width = pencilToolGroupButtonHiddenWidth;
			this.xLineToolButton.Margin = this.pencilToolGroupButtonHiddenMargin;
			this.xLineToolButton.Visibility = Visibility.Collapsed;
		}

		private void ShowLineToolButton()
		{
			if (this.xLineToolButton.Visibility == Visibility.Visible) return;

			this.xPencilToolButton.Width = pencilToolGroupButtonHiddenWidth;
			this.xPencilToolButton.Margin = this.pencilToolGroupButtonHiddenMargin;
			this.xPencilToolButton.Visibility = Visibility.Collapsed;
			this.xLineToolButton.Width = pencilToolGroupButtonWidth;
			this.xLineToolButton.Margin = this.pencilToolGroupButtonMargin;
			this.xLineToolButton.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// The pitch group has three buttons; the chosen one gets the shown width and margin, and
		/// the other two are collapsed to width 0. The two methods below do the same for pitch
		/// pencil and pitch eraser.
		/// </summary>
		private void ShowPitchToolButton()
		{
			if (this.xPitchToolButton.Visibility == Visibility.Visible) return;

			this.xPitchToolButton.Width = pencilToolGroupButtonWidth;
			this.xPitchToolButton.Margin = this.pencilToolGroupButtonMargin;
			this.xPitchToolButton.Visibility = Visibility.Visible;
			this.xPitchPencilToolButton.Width = pencilToolGroupButtonHiddenWidth;
			this.xPitchPencilToolButton.Margin = this.pencilToolGroupButtonHiddenMargin;
			this.xPitchPencilToolButton.Visibility = Visibility.Collapsed;
			this.xPitchEraserToolButton.Width = pencilToolGroupButtonHiddenWidth;
			this.xPitchEraserToolButton.Margin = this.pencilToolGroupButtonHiddenMargin;
			this.xPitchEraserToolButton.Visibility = Visibility.Collapsed;
		}

		private void ShowPitchPencilToolButton()
		{
			if (this.xPitchPencilToolButton.Visibility == Visibility.Visible) return;

			this.xPitchToolButton.Width = pencilToolGroupButtonHiddenWidth;
			this.xPitchToolButton.Margin = this.pencilToolGroupButtonHiddenMargin;
			this.xPitchToolButton.Visibility = Visibility.Collapsed;
			this.xPitchPencilToolButton.Width = pencilToolGroupButtonWidth;
			this.xPitchPencilToolButton.Margin = this.pencilToolGroupButtonMargin;
			this.xPitchPencilToolButton.Visibility = Visibility.Visible;
			this.xPitchEraserToolButton.Width = pencilToolGroupButtonHiddenWidth;
			this.xPitchEraserToolButton.Margin = this.pencilToolGroupButtonHiddenMargin;
			this.xPitchEraserToolButton.Visibility = Visibility.Collapsed;
		}

		private void ShowPitchEraserToolButton()
		{
			if (this.xPitchEraserToolButton.Visibility == Visibility.Visible) return;

			this.xPitchToolButton.Width = pencilToolGroupButtonHiddenWidth;
			this.xPitchToolButton.Margin = this.pencilToolGroupButtonHiddenMargin;
			this.xPitchToolButton.Visibility = Visibility.Collapsed;
			this.xPitchPencilToolButton.Width = pencilToolGroupButtonHiddenWidth;
			this.xPitchPencilToolButton.Margin = this.pencilToolGroupButtonHiddenMargin;
			this.xPitchPencilToolButton.Visibility = Visibility.Collapsed;
			this.xPitchEraserToolButton.Width = pencilToolGroupButtonWidth;
			this.xPitchEraserToolButton.Margin = this.pencilToolGroupButtonMargin;
			this.xPitchEraserToolButton.Visibility = Visibility.Visible;
		}
		#endregion

		#region utilities
		/// <summary>
		/// Public form of the Enter-key branch of OnPreviewKeyDown. It begins lyric or phoneme
		/// editing for a single selected note, or focuses the value text box when only bars or
		/// break points are selected. It returns at once when the main window cannot be resolved.
		/// </summary>
		public void BeginEditingSelectedMidiEvent()
		{
			var mainWindow = MusicalEditorDivision.MainWindow;
			if (mainWindow == null)
			{
				return;
			}
			var hasSelectedNote = this._vm.ActiveTrack?.HasSelectedNote ?? false;
			var hasSelectedBar = this._vm.HasSelectedBar();
			var hasSelectedBreakPoint = this._vm.HasSelectedBreakPoint();
			var activePart = this._vm.ActivePart;
			if (hasSelectedNote && !hasSelectedBar && !hasSelectedBreakPoint && activePart != null)
			{
				if (activePart.NumSelectedNotes == 1)
				{
					var selectedNote = activePart.FirstSelectedNote;

					if (selectedNote != null)
					{
						if (_vm.LyricInputMode == LyricInputModeEnum.Letter)
						{
							this.xPianorollView.BeginLyricEdit(selectedNote);
						}
						else
						{
							this.xPianorollView.BeginPhonemeEdit(selectedNote);
						}
					}

					if (mainWindow.DataContext is MainViewModel vm)
					{
						var player = App.AudioPlayer;
						if (player is { IsPlaying: true } && !vm.IsRecording && _vm.AutoScrollMode == AutoScrollMode.On)
						{
							vm.AutoScrollMode = AutoScrollMode.TemporaryOff;
						}
					}
				}
			}
			else if (!hasSelectedNote && (hasSelectedBar || hasSelectedBreakPoint))
			{
				this.xParameterHeaderView?.xParameterHeaderControl?.xControlParameterValueTextBox?.Focus();
			}
		}
		#endregion

		#endregion Change tool

		// ツールバーが収まりきらない場合は左寄せ、収まる場合は中央寄せにする
		private void Toolbar_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Example: a base 800 wide with a panel 820 wide does not fit, so the panel is
			// left-aligned to keep its start visible; a base 900 wide centers it.
			if (xToolbarBase.ActualWidth <= xToolbarPanel.ActualWidth) {
				xToolbarPanel.HorizontalAlignment = HorizontalAlignment.Left;
			}
			else {
				xToolbarPanel.HorizontalAlignment = HorizontalAlignment.Center;
			}
		}

		/// <summary>
		/// Only width changes matter, since the horizontal zoom minimum depends on the visible
		/// width of the piano roll.
		/// </summary>
		private void OnPianorollViewerSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// ピアノロールの横幅が変わったときに、ズーム度の最小値を更新する
			if (e.WidthChanged && this.xPianorollView != null)
			{
				// xPianorollViewがnullになっている場合は、ズーム度の調整の必要なしと判断する
				this.xPianorollView.OptimizeHorizontalZoomIndexMinimum();
			}
		}
	} // end public partial class
	// end MusicalEditorDivision.xaml.cs
} // end namespace
