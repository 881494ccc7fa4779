/*
 * Draws the auto-pan LFO as a vertical trace inside a border: time runs from top to bottom, and
 * the pan position swings left and right around the centre line. OnRender samples 240 points of a
 * sine or square wave and scales them by the depth. The number of cycles comes either from the
 * tempo value or from the hertz value. The samples are stroked as one open polyline. Each Gph
 * property invalidates the visual on change, so setting any of them triggers a fresh render.
 */
using System.Windows;
using System.Windows.Media;

namespace Ralleria.SYVENIX.AudioEffect
{
  /// <summary>
  /// AutoPan特有のグラフを描画するためのクラスです。
  /// </summary>
  public class AutoPanGraph : System.Windows.Controls.Border
  {
    /// <summary>
    /// Samples per render. The curve starts at sample 0, and the remaining count - 1 samples fill
    /// points.
    /// </summary>
    private const int count = 240;
    
    /// <summary>
    /// Buffers allocated once and overwritten on every render. X holds the pan offset, within -1..1
    /// for a depth up to 127; Y holds 1 - phase.
    /// </summary>
    private readonly double[] graphDataX = new double[count];
    private readonly double[] graphDataY = new double[count];
    private readonly Point[] points = new Point[ count - 1 ];
    /// <summary>
    /// Stroke colour of the curve; OnRender builds its pen from this brush.
    /// </summary>
    private readonly SolidColorBrush sbrush = new SolidColorBrush( Color.FromArgb( 255, 41, 171, 226 ) );

    public static readonly DependencyProperty LineBrushProperty =
      DependencyProperty.Register( "LineBrush",
                                   typeof( SolidColorBrush ),
                                   typeof( AutoPanGraph ),
                                   new PropertyMetadata( new SolidColorBrush( (Color)ColorConverter.ConvertFromString( "#6c6e6f" ) ) ) );

    public SolidColorBrush LineBrush
    {
      get { return (SolidColorBrush)GetValue( LineBrushProperty ); }
      set { SetValue( LineBrushProperty, value ); }
    }

    public static readonly DependencyProperty GphDepthProperty =
      DependencyProperty.Register( "GphDepth",
                                   typeof( double ),
                                   typeof( AutoPanGraph ),
                                   new PropertyMetadata( 0.0,
                                                         ( d, e ) =>
                                                         {
                                                           AutoPanGraph v = d as AutoPanGraph;
                                                           if ( v != null )
                                                             v.InvalidateVisual( );
                                                         } ) );
    public double GphDepth
    {
      get { return (double)GetValue( GphDepthProperty ); }
      set { SetValue( GphDepthProperty, value ); }
    }

    public static readonly DependencyProperty GphRateHzProperty =
      DependencyProperty.Register( "GphRateHz",
                                   typeof( double ),
                                   typeof( AutoPanGraph ),
                                   new PropertyMetadata( 0.0,
                                                         ( d, e ) =>
                                                         {
                                                           AutoPanGraph v = d as AutoPanGraph;
                                                           if ( v != null )
                                                             v.InvalidateVisual( );
                                                         } ) );
    public double GphRateHz
    {
      get { return (double)GetValue( GphRateHzProperty ); }
      set { SetValue( GphRateHzProperty, value ); }
    }

    public static readonly DependencyProperty GphRateTempoProperty =
      DependencyProperty.Register( "GphRateTempo",
                                   typeof( double ),
                                   typeof( AutoPanGraph ),
                                   new PropertyMetadata( 0.0,
                                                         ( d, e ) =>
                                                         {
                                                           AutoPanGraph v = d as AutoPanGraph;
                                                           if ( v != null )
                                                             v.InvalidateVisual( );
                                                         } ) );
    public double GphRateTempo
    {
      get { return (double)GetValue( GphRateTempoProperty ); }
      set { SetValue( GphRateTempoProperty, value ); }
    }

    public static readonly DependencyProperty GphTypeSquareProperty =
      DependencyProperty.Register( "GphTypeSquare",
                                   typeof( bool ),
                                   typeof( AutoPanGraph ),
                                   new PropertyMetadata( false,
                                                         ( d, e ) =>
                                                         {
                                                           AutoPanGraph v = d as AutoPanGraph;
                                                           if ( v != null )
                                                             v.InvalidateVisual( );
                                                         } ) );
    public bool GphTypeSquare
    {
      get { return (bool)GetValue( GphTypeSquareProperty ); }
      set { SetValue( GphTypeSquareProperty, value ); }
    }

    /// <summary>
    /// Defaults to true, so GphRateTempo sets the cycle count until this is set to false and
    /// GphRateHz takes over.
    /// </summary>
    public static readonly DependencyProperty GphIsTempoProperty =
      DependencyProperty.Register( "GphIsTempo",
                                   typeof( bool ),
                                   typeof( AutoPanGraph ),
                                   new PropertyMetadata( true,
                                                         ( d, e ) =>
                                                         {
                                                           AutoPanGraph v = d as AutoPanGraph;
                                                           if ( v != null )
                                                             v.InvalidateVisual( );
                                                         } ) );
    public bool GphIsTempo
    {
      get { return (bool)GetValue( GphIsTempoProperty ); }
      set { SetValue( GphIsTempoProperty, value ); }
    }

    public AutoPanGraph( ) : base( )
    {
    }

    protected override void OnRender( DrawingContext dc )
    {
      base.OnRender( dc );

      if ( dc == null )
        return;

      // rate_hz is the number of wave cycles drawn over the full height, since phase runs from 0
      // to just under 1.
      double rate_hz = 0.0;
      if ( this.GphIsTempo == true )
      {
        // NOTE: テンポの時はRateHzをテンポに合わせるように計算し直す。
        double tempo = this.GphRateTempo;
        // A tempo value of 0 would divide by zero, so in that case only the border is drawn.
        if ( tempo == 0 )
          return;
        // For example, GphRateTempo 480 gives 960 / 480 = 2, so two full cycles fit between top
        // and bottom; 1920 gives half a cycle.
        rate_hz = 960.0 / tempo;
      }
      else
      {
        rate_hz = this.GphRateHz;
      }

      double phase, pos;
      for ( int i = 0; i < count; i++ )
      {
        // phase steps from 0 to 239/240 in 240 equal steps.
        phase = (double)i / count;
        pos = 0.0;
        if ( this.GphTypeSquare )
        {
          // The square wave takes the sign of the sine. Where the sine is exactly 0, as at phase
          // 0, it falls to the negative side, so sample 0 is -depth/127.
          if ( System.Math.Sin( 2.0 * System.Math.PI * phase * rate_hz ) > 0.0 )
            pos = this.GphDepth / 127.0;
          else
            pos = -this.GphDepth / 127.0;
        }
        else
        {
          // Depth is divided by 127, so a depth of 127 swings the full half-width and a depth of
          // 63.5 swings half of it.
          pos = this.GphDepth * System.Math.Sin( 2.0 * System.Math.PI * phase * rate_hz ) / 127.0;
        }

        this.graphDataX[ i ] = pos;
        this.graphDataY[ i ] = 1.0 - phase;
      }

      Pen pen = new Pen( );
      pen.Thickness = 2;
      pen.Brush = this.sbrush;
      pen.Freeze( );

      // This works out to ActualHeight - (1 - phase) * ActualHeight = phase * ActualHeight, so
      // sample 0 sits at the top edge.
      double drawX = this.ActualHeight - this.graphDataY[ 0 ] * this.ActualHeight;
      // The starting point is placed at the horizontal centre, not at sample 0's computed offset.
      var ptF = new Point( this.ActualWidth / 2.0, drawX );
      var image = new StreamGeometry( );
      using ( var context = image.Open( ) )
      {
        // The figure is neither filled nor closed, so only the open line is stroked.
        context.BeginFigure( ptF, false, false );

        // LineTo.
        for ( int i = 0; i < ( count - 1 ); i++ )
        {
          // Offset -1 maps to the left edge, 0 to the centre and 1 to the right edge. For example,
          // 0.5 on a 200-wide graph gives 100 + 100 * 0.5 = 150.
          points[ i ].X = ( this.ActualWidth / 2.0 ) + ( this.ActualWidth / 2.0 ) * this.graphDataX[ i + 1 ];
          points[ i ].Y = this.ActualHeight - this.graphDataY[ i + 1 ] * this.ActualHeight;
        }

        context.PolyLineTo( points, true, true );
      }
      // Frozen geometry and pens are read-only, so WPF draws them without change tracking.
      // DrawGeometry with a null brush strokes the line only.
      image.Freeze( );
      dc.DrawGeometry( null, pen, image );
    }
  }
}
