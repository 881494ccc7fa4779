/*
 * Provides a focusable stack panel that holds the audio-effect controls and can report which
 * effect control lies under a given point. FindEffectControl runs a WPF hit test that starts at
 * the panel itself. It records its findings in the filter callback, not the result callback. A
 * mouse press on the panel moves keyboard focus to it. The horizontal drag-scroll value is
 * FlatScrollViewer's own dependency property, with this type added as a second owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.AudioEffect;

namespace Ralleria.SYVENIX.AudioEffect
{
  public class AudioEffectStackPanel : StackPanel
  {
    /// <summary>
    /// Result of FindEffectControl. EffectControl stays null when no recognised effect control was
    /// reached. IsInsideStackPanel tells whether the filter visited a visual of exactly this panel
    /// type.
    /// </summary>
    public struct FindEffectControlArgs
    {
      public EffectBase EffectControl { get; set; }
      public bool IsInsideStackPanel { get; set; }

      public FindEffectControlArgs( EffectBase effectControl, bool isInsideStackPanel )
      {
        this.EffectControl = effectControl;
        this.IsInsideStackPanel = isInsideStackPanel;
      }
    }

    /// <summary>
    /// AddOwner reuses FlatScrollViewer's property instead of registering a new one, so both types
    /// share one identifier and its default metadata.
    /// </summary>
    public static readonly DependencyProperty HorizontalDragScrollProperty =
      FlatScrollViewer.HorizontalDragScrollProperty.AddOwner( typeof( AudioEffectStackPanel ) );

    public double HorizontalDragScroll
    {
      get { return (double)this.GetValue( HorizontalDragScrollProperty ); }
      set { this.SetValue( HorizontalDragScrollProperty, value ); }
    }

    public AudioEffectStackPanel()
    {
      // The panel has to be focusable; otherwise the Focus call in the mouse-down handler fails
      // and the press is never marked handled.
      this.Focusable = true;
      this.MouseDown += OnAudioEffectStackPanelMouseDown;
    }

    public FindEffectControlArgs FindEffectControl( Point pt )
    {
      // args is a struct captured by the lambda below. C# captures the variable itself, so the
      // filter's writes show up in the value returned at the end.
      FindEffectControlArgs args = new FindEffectControlArgs( null, false );
      PointHitTestParameters hitTestParameters = new PointHitTestParameters( pt );
      VisualTreeHelper.HitTest( this,
                                new HitTestFilterCallback( ( o ) =>
                                                           {
                                                             // Types are compared exactly, so a subclass of the
                                                             // panel or of an effect control is not recognised.
                                                             Type type = o.GetType( );
                                                             if ( type == typeof( AudioEffectStackPanel ) )
                                                             {
                                                               args.IsInsideStackPanel = true;
                                                               // Skipping only the panel itself lets the hit test
                                                               // go on into the panel's children.
                                                               return HitTestFilterBehavior.ContinueSkipSelf;
                                                             }
                                                             else if ( type == typeof( AutoPan )
                                                                    || type == typeof( Chorus )
                                                                    || type == typeof( Compressor )
                                                                    || type == typeof( DeEsser )
                                                                    || type == typeof( Delay )
                                                                    || type == typeof( Distortion )
                                                                    || type == typeof( Equalizer )
                                                                    || type == typeof( Gain )
                                                                    || type == typeof( Phaser )
                                                                    || type == typeof( Reverb )
                                                                    || type == typeof( Tremolo ) )
                                                             {
                                                               args.EffectControl = o as EffectBase;
                                                               // Skipping the control and its children keeps the
                                                               // hit test out of the control's inner parts. The
                                                               // match is recorded here in the filter, not through
                                                               // the result callback.
                                                               return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                                                             }
                                                             // Any other visual is pruned together with its
                                                             // subtree, so an effect control nested under some
                                                             // other visual is never reached.
                                                             return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                                                           } ),
                                ( r ) =>
                                {
                                  // The first real hit ends the test. The answer is whatever the
                                  // filter recorded before that point.
                                  return HitTestResultBehavior.Stop;
                                },
                                hitTestParameters );
      return args;
    }

    private void OnAudioEffectStackPanelMouseDown( object sender, MouseButtonEventArgs e )
    {
      // The press is marked handled only when the panel actually took focus.
      if ( this.Focus( ) )
        e.Handled = true;
    }
  }
}
