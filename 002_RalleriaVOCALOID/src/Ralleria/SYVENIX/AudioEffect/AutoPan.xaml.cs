/*
 * Shows and edits an auto-pan effect: pan depth, LFO rate either in hertz or as a tempo-synced
 * note, and a sine or square wave. Initialize binds a VSM effect and registers the parameter
 * indices. It then replays every stored value through OnUpdateAudioEffectValue to set the buttons,
 * sliders and graph, and subscribes to the update observer; Terminate reverses this. Each slider
 * value has a Preview property, which sends changes straight to the effect block for audition, and
 * a committed property, which writes the VSM value through CommitVsmValue. Text typed into a
 * slider box is parsed on lost focus and routed into the committed property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralleria.SYVENIX.AudioEffect;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.AudioEffect;

namespace Ralleria.SYVENIX.AudioEffect
{
  /// <summary>
  /// Interaction logic for AutoPan.xaml
  /// </summary>
  public partial class AutoPan : EffectBase
  {
    /// <summary>
    /// The numbers are the parameter indices passed to AddParameterDictionary,
    /// NormalizedParamToPlain, DefaultParamNormalized and the other base-class calls, so they have
    /// to match the effect's own parameter numbering.
    /// </summary>
    public enum ParamIndex  // Do not change
    {
      LFOFreq = 0,
      LRDepth = 1,
      TempoSyncSw = 16,
      SyncNote = 17,
      ShapeType = 18,
    }

    /// <summary>
    /// Plain values of the wave-shape parameter: Sine is 0 and Square is 1. The same two numbers
    /// also serve as the plain values of TempoSyncSw, where 0 selects the hertz rate and 1 the
    /// tempo rate.
    /// </summary>
    public enum ShapeType   // Do not change
    {
      Sine,
      Square,
    }

    private const WEffectController.Type effectType = WEffectController.Type.AUTOPAN;
    public override WEffectController.Type EffectType
    {
      get { return WEffectController.Type.AUTOPAN; }
    }

    /// <summary>
    /// Resolved once per instance. Every EffectBlock.SetParameterValue call in the preview handlers
    /// uses it as the effect key.
    /// </summary>
    private readonly string effectGuid = WEffectController.GetGuid( WEffectController.Type.AUTOPAN );
    public override string EffectGuid
    {
      get { return this.effectGuid; }
    }

    /// <summary>
    /// Preview of the normalized depth. A change goes to the effect block for audition only, with
    /// no VSM commit.
    /// </summary>
    public static readonly DependencyProperty DepthValuePreviewProperty =
      DependencyProperty.Register( "DepthValuePreview",
                                   typeof( double ),
                                   typeof( AutoPan ),
                                   new PropertyMetadata( 0.0,
                                                         ( d, e ) =>
                                                         {
                                                           AutoPan v = d as AutoPan;
                                                           if (v != null)
                                                              v.DepthValuePreviewPropertyChanged(e);
                                                         } ) );
    public double DepthValuePreview
    {
      get { return (double)GetValue( DepthValuePreviewProperty ); }
      set { SetValue( DepthValuePreviewProperty, value ); }
    }

    /// <summary>
    /// Committed normalized depth. A change that differs from the stored VSM value is committed and
    /// the graph is redrawn.
    /// </summary>
    public static readonly DependencyProperty DepthValueProperty =
      DependencyProperty.Register( "DepthValue",
                                   typeof( double ),
                                   typeof( AutoPan ),
                                   new PropertyMetadata( 0.0,
                                                         ( d, e ) =>
                                                         {
                                                           AutoPan v = d as AutoPan;
                                                           if( v != null )
                                                             v.DepthValuePropertyChanged( e );
                                                         } ) );
    public double DepthValue
    {
      get { return (double)GetValue( DepthValueProperty ); }
      set { SetValue( DepthValueProperty, value ); }
    }

    /// <summary>
    /// Preview of the normalized hertz rate, handled the same way as DepthValuePreview.
    /// </summary>
    public static readonly DependencyProperty RateValuePreviewProperty =
      DependencyProperty.Register( "RateValuePreview",
                                   typeof( double ),
                                   typeof( AutoPan ),
                                   new PropertyMetadata( 0.0,
                                                         ( d, e ) =>
                                                         {
                                                           AutoPan v = d as AutoPan;
                                                           if ( v != null )
                                                             v.RateValuePreviewPropertyChanged( e );
                                                         } ) );
    public double RateValuePreview
    {
      get { return (double)GetValue( RateValuePreviewProperty ); }
      set { SetValue( RateValuePreviewProperty, value ); }
    }

    /// <summary>
    /// Committed normalized hertz rate, handled the same way as DepthValue.
    /// </summary>
    public static readonly DependencyProperty RateValueProperty =
      DependencyProperty.Register( "RateValue",
                                   typeof( double ),
                                   typeof( AutoPan ),
                                   new PropertyMetadata( 0.0,
                                                         ( d, e ) =>
                                                         {
                                                           AutoPan v = d as AutoPan;
                                                           if ( v != null )
                                                             v.RateValuePropertyChanged( e );
                                                         } ) );
    public double RateValue
    {
      get { return (double)GetValue( RateValueProperty ); }
      set { SetValue( RateValueProperty, value ); }
    }

    /// <summary>
    /// Preview of the normalized tempo-sync note. The graph reads a tick value computed from this
    /// preview value.
    /// </summary>
    public static readonly DependencyProperty SyncNoteValuePreviewProperty =
      DependencyProperty.Register( "SyncNoteValuePreview",
                                   typeof( double ),
                                   typeof( AutoPan ),
                                   new PropertyMetadata( 0.0,
                                                         ( d, e ) =>
                                                         {
                                                           AutoPan v = d as AutoPan;
                                                           if ( v != null )
                                                             v.SyncNoteValuePreviewPropertyChanged( e );
                                                         } ) );
    public double SyncNoteValuePreview
    {
      get { return (double)GetValue( SyncNoteValuePreviewProperty ); }
      set { SetValue( SyncNoteValuePreviewProperty, value ); }
    }

    /// <summary>
    /// Committed normalized tempo-sync note, handled the same way as DepthValue.
    /// </summary>
    public static readonly DependencyProperty SyncNoteValueProperty =
      DependencyProperty.Register( "SyncNoteValue",
                                   typeof( double ),
                                   typeof( AutoPan ),
                                   new PropertyMetadata( 0.0,
                                                         ( d, e ) =>
                                                         {
                                                           AutoPan v = d as AutoPan;
                                                           if ( v != null )
                                                             v.SyncNoteValuePropertyChanged( e );
                                                         } ) );
    public double SyncNoteValue
    {
      get { return (double)GetValue( SyncNoteValueProperty ); }
      set { SetValue( SyncNoteValueProperty, value ); }
    }

    /// <summary>
    /// Selected preset row, starting at -1; every change is forwarded to
    /// PresetSelectedIndexDidChange. There is no CLR wrapper, so it is set only through SetValue or
    /// a binding.
    /// </summary>
    public static readonly DependencyProperty PresetSelectedIndexProperty =
      DependencyProperty.Register( "PresetSelectedIndex",
                                   typeof( int ),
                                   typeof( AutoPan ),
                                   new PropertyMetadata( -1,
                                                         ( d, e ) =>
                                                         {
                                                           AutoPan v = d as AutoPan;
                                                           if ( v != null )
                                                             v.PresetSelectedIndexPropertyChanged( e );
                                                         } ) );

    public AutoPan( )
    {
      this.InitializeComponent( );

      // All three slider text boxes share one handler, which tells them apart by asking each
      // slider whether the box is its own.
      this.xDepthSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
      this.xRateHzSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
      this.xRateTempoSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
    }

    public override void Initialize( WIVSMAudioEffect vsmEffect )
    {
      // The effect, the expander and the preset box are assigned before the parameterless base
      // Initialize call.
      this.AudioEffect = vsmEffect;

      this.Expander = this.xAutoPanExpander;
      this.PresetComboBox = this.xPresetPullDown;

      Initialize( );

      // Registers the five parameter indices; Terminate clears them again with
      // ClearParameterDictionary.
      AddParameterDictionary( (int)AutoPan.ParamIndex.ShapeType );
      AddParameterDictionary( (int)AutoPan.ParamIndex.LRDepth );
      AddParameterDictionary( (int)AutoPan.ParamIndex.LFOFreq );
      AddParameterDictionary( (int)AutoPan.ParamIndex.SyncNote );
      AddParameterDictionary( (int)AutoPan.ParamIndex.TempoSyncSw );

      // Each slider gets a text converter tied to its own parameter index. When an effect
      // controller exists, it also gets that parameter's normalized default as its reset value.
      this.xDepthSlider.ValueTextboxConverter = new EffectParameterValueConverter( this, (int)AutoPan.ParamIndex.LRDepth );
      if ( this.EffectController != null )
        this.xDepthSlider.ControlDefaultValue = this.EffectController.DefaultParamNormalized( (uint)AutoPan.ParamIndex.LRDepth );

      this.xRateHzSlider.ValueTextboxConverter = new EffectParameterValueConverter( this, (int)AutoPan.ParamIndex.LFOFreq );
      if ( this.EffectController != null )
        this.xRateHzSlider.ControlDefaultValue = this.EffectController.DefaultParamNormalized( (uint)AutoPan.ParamIndex.LFOFreq );

      this.xRateTempoSlider.ValueTextboxConverter = new EffectParameterValueConverter( this, (int)AutoPan.ParamIndex.SyncNote );
      if ( this.EffectController != null )
        this.xRateTempoSlider.ControlDefaultValue = this.EffectController.DefaultParamNormalized( (uint)AutoPan.ParamIndex.SyncNote );

      // Enum.GetValues returns the members in value order: LFOFreq, LRDepth, TempoSyncSw,
      // SyncNote, ShapeType. Each stored value is replayed so that the buttons, slider visibility
      // and graph match the effect before any user input.
      foreach( int index in Enum.GetValues( typeof( AutoPan.ParamIndex ) ) )
      {
        OnUpdateAudioEffectValue( index, GetVsmNormalizedValue( index ) );
      }
      if ( UpdateObserver != null )
      {
        // Subscribed last, after the control already shows the current values.
        UpdateObserver.Notified += OnUpdateObserverNotified;
      }
    }

    protected override void Terminate( )
    {
      // Runs in the reverse order of Initialize: the observer handler is removed before the
      // parameter dictionary and the converters are dropped.
      if ( UpdateObserver != null )
      {
        UpdateObserver.Notified -= OnUpdateObserverNotified;
      }
      ClearParameterDictionary( );

      this.xDepthSlider.ValueTextboxConverter = null;
      this.xRateHzSlider.ValueTextboxConverter = null;
      this.xRateTempoSlider.ValueTextboxConverter = null;
    }

    /// <summary>
    /// Mirrors one parameter value into the UI. index must be one of the ParamIndex numbers; any
    /// other index matches no case and is ignored.
    /// </summary>
    protected override void OnUpdateAudioEffectValue( int index, float valueNormalized )
    {
      switch ( (ParamIndex)index )
      {
        case ParamIndex.ShapeType:
          {
            // Without an effect controller the plain value cannot be computed, so the method
            // returns and leaves the buttons as they are.
            if ( this.EffectController == null )
              return;

            int value = this.EffectController.NormalizedParamToPlain( (ulong)index, valueNormalized );
            // Plain 0 checks the sine button; any other plain value checks the square button.
            if ( value == (int)ShapeType.Sine )
              this.xTypeBtnSine.IsChecked = true;
            else
              this.xTypeBtnSquare.IsChecked = true;
          }
          break;

        case ParamIndex.LRDepth:
          {
            // Setting DepthValue runs DepthValuePropertyChanged, which commits only when the value
            // differs from the stored VSM value, so replaying the stored value commits nothing.
            // The explicit redraw keeps the graph current either way.
            this.DepthValue = valueNormalized;
            RedrawGraph( index, valueNormalized );
          }
          break;

        case ParamIndex.TempoSyncSw:
          {
            if ( this.EffectController == null )
              return;

            int value = this.EffectController.NormalizedParamToPlain( (ulong)index, valueNormalized );
            // Plain 0, the number shared with ShapeType.Sine, selects hertz mode: the hertz slider
            // is shown and the tempo slider collapsed. Any other value does the reverse.
            if ( value == (int)ShapeType.Sine )
            {
              this.xBtnHz.IsChecked = true;
              this.xRateHzSlider.Visibility = Visibility.Visible;
              this.xRateTempoSlider.Visibility = Visibility.Collapsed;
            }
            else
            {
              this.xBtnTempo.IsChecked = true;
              this.xRateHzSlider.Visibility = Visibility.Collapsed;
              this.xRateTempoSlider.Visibility = Visibility.Visible;
            }
          }
          break;

        case ParamIndex.LFOFreq:
          {
            // Same path as the depth case: the property callback commits only on a difference, and
            // the graph is redrawn here in any case.
            this.RateValue = valueNormalized;
            RedrawGraph( index, valueNormalized );
          }
          break;

        case ParamIndex.SyncNote:
          {
            this.SyncNoteValue = valueNormalized;
            // The SyncNote branch of RedrawGraph reads the tick value on its own, so the 0 passed
            // here is not used.
            RedrawGraph( index, 0.0f );
          }
          break;
      }
    }

    private void OnLostFocusTextBox( object sender, RoutedEventArgs e )
    {
      System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
      if ( textBox == null )
        return;

      // Only the three slider parameters are resolved here; a box that belongs to none of the
      // sliders is ignored.
      int index = 0;
      if ( this.xDepthSlider.LostFocusTextBoxEquals( textBox ) )
      {
        index = (int)AutoPan.ParamIndex.LRDepth;
      }
      else if ( this.xRateHzSlider.LostFocusTextBoxEquals( textBox ) )
      {
        index = (int)AutoPan.ParamIndex.LFOFreq;
      }
      else if ( this.xRateTempoSlider.LostFocusTextBoxEquals( textBox ) )
      {
        index = (int)AutoPan.ParamIndex.SyncNote;
      }
      else
      {
        return;
      }

      string text = textBox.Text;
      float normalized;
      // LostFocusTextBox turns the text into a normalized value and reports whether that
      // succeeded.
      bool ret = LostFocusTextBox( index, text, out normalized );
      if ( ret )
      {
        switch ( (ParamIndex)index )
        {
          case ParamIndex.ShapeType:
          case ParamIndex.TempoSyncSw:
            break;

          case ParamIndex.LRDepth:
            // Through its change callback, assigning the committed property commits to VSM and
            // redraws when the value differs.
            this.DepthValue = normalized;
            break;

          case ParamIndex.LFOFreq:
            this.RateValue = normalized;
            break;

          case ParamIndex.SyncNote:
            this.SyncNoteValue = normalized;
            break;
        }
      }
      else
      {
        // On a parse failure the box is reset to the text of the stored parameter value, so the
        // typed input is discarded.
        textBox.Text = GetParameterString( index );
      }
    }

    private void OnCheckedShapeTypeBtn( object sender, RoutedEventArgs e )
    {
      int value = -1;
      if ( this.xTypeBtnSine.Equals( sender ) )
      {
        value = (int)AutoPan.ShapeType.Sine;
      }
      else if ( this.xTypeBtnSquare.Equals( sender ) )
      {
        value = (int)AutoPan.ShapeType.Square;
      }
      else
      {
        return;
      }

      // Because the choice is compared with the stored plain value, a Checked event raised while
      // the UI mirrors the VSM value commits nothing. Only a real change is written.
      int plain = GetVsmPlainValue( (int)AutoPan.ParamIndex.ShapeType );
      if ( plain != value )
      {
        CommitVsmValue( (int)AutoPan.ParamIndex.ShapeType, value );
      }
    }

    /// <summary>
    /// Switches the rate between hertz and tempo sync from the two mode buttons, showing the
    /// matching slider.
    /// </summary>
    private void OnCheckedBtnHzTempo( object sender, RoutedEventArgs e )
    {
      int value = -1;
      Visibility visibleHz = Visibility.Collapsed, visibleTempo = Visibility.Collapsed;
      if ( this.xBtnHz.Equals( sender ) )
      {
        // The hertz button writes plain 0 and the tempo button plain 1 to TempoSyncSw, reusing the
        // ShapeType numbers.
        value = (int)AutoPan.ShapeType.Sine;
        visibleHz = Visibility.Visible;
        visibleTempo = Visibility.Collapsed;
      }
      else if ( this.xBtnTempo.Equals( sender ) )
      {
        value = (int)AutoPan.ShapeType.Square;
        visibleHz = Visibility.Collapsed;
        visibleTempo = Visibility.Visible;
      }
      else
      {
        return;
      }

      int plain = GetVsmPlainValue( (int)AutoPan.ParamIndex.TempoSyncSw );
      if ( plain != value )
      {
        CommitVsmValue( (int)AutoPan.ParamIndex.TempoSyncSw, value );

        // Visibility changes here only together with a commit; when the value already matched,
        // OnUpdateAudioEffectValue has already set it.
        this.xRateHzSlider.Visibility = visibleHz;
        this.xRateTempoSlider.Visibility = visibleTempo;
      }
    }

    /// <summary>
    /// Pushes one parameter into the graph. Depth and hertz rate are converted from normalized to
    /// real values. The tempo rate is read as a tick value for the stored SyncNote, so value is
    /// ignored for it.
    /// </summary>
    private void RedrawGraph( int index, float value )
    {
      float realvalue;

      switch ( (ParamIndex)index )
      {
        case ParamIndex.LFOFreq:
          realvalue = ParamNormalizedToRealValue( index, value );
          this.xAutoPanGraph.GphRateHz = realvalue;
          break;

        case ParamIndex.LRDepth:
          realvalue = ParamNormalizedToRealValue( index, value );
          this.xAutoPanGraph.GphDepth = realvalue;
          break;

        case ParamIndex.SyncNote:
          this.xAutoPanGraph.GphRateTempo = GetTickValue( index );
          break;

        case ParamIndex.TempoSyncSw:
        case ParamIndex.ShapeType:
          break;
      }
    }

    private void DepthValuePreviewPropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      float oldValue = (float)(double)e.OldValue;
      float newValue = (float)(double)e.NewValue;
      // The old and new values are compared as floats, narrowed from the doubles the property
      // stores.
      if( oldValue != newValue )
      {
        int index = (int)AutoPan.ParamIndex.LRDepth;
        // With an effect block and a known parameter name, the value goes straight to the block by
        // name, bypassing VSM. If the block rejects it, the graph is left as it was. Without a
        // block or a name, the graph is still redrawn.
        if( this.EffectBlock != null )
        {
          string paramName = GetParameterName( index );
          if( paramName != null )
          {
            if( this.EffectBlock.SetParameterValue( this.EffectGuid, paramName, newValue ) == false )
              return;
          }
        }

        RedrawGraph( index, newValue );
      }
    }

    private void DepthValuePropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      float newValue = (float)(double)e.NewValue;
      int index = (int)AutoPan.ParamIndex.LRDepth;
      // A commit happens only when the new value differs from the stored VSM value, so values that
      // came from VSM are not written back.
      if( GetVsmNormalizedValue( index ) != newValue )
      {
        CommitVsmValue( index, newValue );
        RedrawGraph( index, newValue );
      }
    }

    private void RateValuePreviewPropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      float oldValue = (float)(double)e.OldValue;
      float newValue = (float)(double)e.NewValue;
      if( oldValue != newValue )
      {
        int index = (int)AutoPan.ParamIndex.LFOFreq;
        // Same audition path as the depth preview, here for the hertz rate.
        if( this.EffectBlock != null )
        {
          string paramName = GetParameterName( index );
          if( paramName != null )
          {
            if( this.EffectBlock.SetParameterValue( this.EffectGuid, paramName, newValue ) == false )
              return;
          }
        }

        RedrawGraph( index, newValue );
      }
    }

    private void RateValuePropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      float newValue = (float)(double)e.NewValue;
      int index = (int)AutoPan.ParamIndex.LFOFreq;
      // Same commit rule as DepthValuePropertyChanged, for the hertz rate.
      if ( GetVsmNormalizedValue( index ) != newValue )
      {
        CommitVsmValue( index, newValue );
        RedrawGraph( index, newValue );
      }
    }

    private void SyncNoteValuePreviewPropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      float oldValue = (float)(double)e.OldValue;
      float newValue = (float)(double)e.NewValue;
      if( oldValue != newValue )
      {
        int index = (int)AutoPan.ParamIndex.SyncNote;
        if( this.EffectBlock != null )
        {
          string paramName = GetParameterName( index );
          if( paramName != null )
          {
            if( this.EffectBlock.SetParameterValue( this.EffectGuid, paramName, newValue ) == false )
              return;
          }
        }

        // The preview value is not in VSM yet, so the tick value is computed from newValue
        // directly instead of through RedrawGraph, which reads the stored value.
        this.xAutoPanGraph.GphRateTempo = GetTickValue( index, newValue );
      }
    }

    private void SyncNoteValuePropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      float newValue = (float)(double)e.NewValue;
      int index = (int)AutoPan.ParamIndex.SyncNote;
      if( GetVsmNormalizedValue( index ) != newValue )
      {
        CommitVsmValue( index, newValue );
        // After the commit the stored value is current, so RedrawGraph can read the tick value
        // from it.
        RedrawGraph( index, 0.0f );
      }
    }
    
    private void PresetSelectedIndexPropertyChanged( DependencyPropertyChangedEventArgs e )
    {
      int oldValue = (int)e.OldValue;
      int newValue = (int)e.NewValue;
      if( oldValue != newValue )
      {
        // Reached only when the index really changed.
        PresetSelectedIndexDidChange( newValue );
      }
    }
  }
}
