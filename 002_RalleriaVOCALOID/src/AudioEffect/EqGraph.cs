/*
 * Draws the combined magnitude response of a five-stage equalizer (high-pass, low shelf, low-mid
 * and high-mid peaking bands, high shelf) as a line across a WPF Border. On each render, every
 * stage in turn writes its biquad coefficients into the shared cof array. GetPower then evaluates
 * that one filter at 128 log-spaced frequencies and adds its dB response into graphDataY. The
 * summed curve is mapped onto a ±20 dB vertical scale and stroked as a polyline. Because cof holds
 * one stage at a time, each SetCoef call must come right before its own GetPower loop.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.AudioEffect
{
    public class EQGraph : Border
    {
        /// <summary>
        /// Sample rate in Hz, used for every bilinear frequency warp tan(π·f/FS) and for the
        /// angular frequency ω in GetPower.
        /// </summary>
        private const double FS = 44100.0;
        private const double QFMIN = 0.1;                       /* qf min */
        private const double QFTH2K = 2000.0;                   /* qf 2kHz threshold */
        /// <summary>
        /// Equals 1/ln 2, so multiplying a natural log by it gives a base-2 log, as in the Q
        /// reduction of SetCoefPEQ_C.
        /// </summary>
        private const double CHSTRIP_M_LN2_P = 1.4426950408889634; /* (1.0/M_LN2) */
        /// <summary>
        /// Floor that ToDB2 returns for a zero or negative power, and the one input that ToMAG maps
        /// to a linear gain of 0.
        /// </summary>
        private const double SMALL_MAG = -100;
        /// <summary>
        /// Corner frequency of the high-pass stage while the low-cut button is checked.
        /// </summary>
        private const double fHPFOnFreq = 80.0;
        /// <summary>
        /// Exponent that splits the shelf warp scaling between the shelf gain and the reference
        /// level, as seen in the prop lines of the shelf methods.
        /// </summary>
        private const double fLSHOption = 0.32;
        /// <summary>
        /// Exponent applied to the gain-dependent bandwidth scaling in SetCoefPEQ_C.
        /// </summary>
        private const double fLMPropQ = 0.7;
        private const double fHMPropQ = 0.7;
        private const double fHSHOption = 0.32;
        /// <summary>
        /// Reference level in dB for each band; a peaking band's bandwidth term is unscaled when
        /// |gain| equals it.
        /// </summary>
        private const double fLSHLvRef = 18.0;
        private const double fLMLvRef = 18.0;
        private const double fHMLvRef = 18.0;
        private const double fHSHLvRef = 18.0;

        /// <summary>
        /// Plotted range: 20 Hz to 20 kHz on a log scale horizontally, -20 to +20 dB vertically.
        /// Values past the dB limits are not clamped and fall outside the control's bounds.
        /// </summary>
        private const double freqMax = 20000;
        private const double freqMin = 20;
        private const double dbMax = 20;
        private const double dbMin = -20;
        private const int numGraphPoint = 128;
        /// <summary>
        /// Holds every curve point after the first, which goes to BeginFigure on its own, so it has
        /// numGraphPoint - 1 entries.
        /// </summary>
        private readonly Point[] tmpPoints = new Point[127];
        private readonly SolidColorBrush sbrush = new SolidColorBrush(Color.FromArgb(255, 41, 171, 226));
        private readonly double logFreqMax = Math.Log10(freqMax);
        private readonly double logFreqMin = Math.Log10(freqMin);
        private const double M_PI = 3.14159265358979323846;

        /// <summary>
        /// Set on each render: FS when low-cut is off, which makes the high-pass stage effectively
        /// transparent, otherwise fHPFOnFreq.
        /// </summary>
        private double fHPFFreq = FS;

        /// <summary>
        /// graphDataX holds the fixed frequencies and graphDataY the summed dB response at each;
        /// OnRender rebuilds graphDataY every time.
        /// </summary>
        private readonly double[] graphDataX = new double[numGraphPoint];
        private readonly double[] graphDataY = new double[numGraphPoint];
        /// <summary>
        /// Biquad coefficients of the stage being evaluated. cof[0..2] are the numerator b0, b1,
        /// b2, and cof[3] and cof[4] are feedback terms for a denominator of 1 - cof[3]·z⁻¹ -
        /// cof[4]·z⁻². Every SetCoef method overwrites all five, and GetPower reads them.
        /// </summary>
        private readonly double[] cof = new double[5];

        #region Dependency Properties
        
        public static readonly DependencyProperty LineBrushProperty =
            DependencyProperty.Register(nameof(LineBrush), typeof(SolidColorBrush), typeof(EQGraph),
                new PropertyMetadata(
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6c6e6f"))));

        public SolidColorBrush LineBrush
        {
            get => (SolidColorBrush)GetValue(LineBrushProperty);
            set => SetValue(LineBrushProperty, value);
        }

        /// <summary>
        /// Each band property below follows one pattern: a double defaulting to 0.0 whose change
        /// callback only invalidates the visual, so OnRender recomputes the whole curve from the
        /// current values.
        /// </summary>
        public static readonly DependencyProperty LowFreqValueProperty =
            DependencyProperty.Register(nameof(LowFreqValue), typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) =>
                    {
                        if (d is EQGraph eqGraph)
                        {
                            eqGraph.InvalidateVisual();
                        }
                    }));

        public double LowFreqValue
        {
            get => (double)GetValue(LowFreqValueProperty);
            set => SetValue(LowFreqValueProperty, value);
        }

        public static readonly DependencyProperty LowGainValueProperty =
            DependencyProperty.Register(nameof(LowGainValue), typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    if (d is EQGraph eqGraph)
                    {
                        eqGraph.InvalidateVisual();
                    }
                }));

        public double LowGainValue
        {
            get => (double)GetValue(LowGainValueProperty);
            set => SetValue(LowGainValueProperty, value);
        }

        public static readonly DependencyProperty LowMidFreqValueProperty =
            DependencyProperty.Register(nameof(LowMidFreqValue), typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    if (d is EQGraph eqGraph)
                    {
                        eqGraph.InvalidateVisual();
                    }
                }));

        public double LowMidFreqValue
        {
            get => (double)GetValue(LowMidFreqValueProperty);
            set => SetValue(LowMidFreqValueProperty, value);
        }

        public static readonly DependencyProperty LowMidGainValueProperty =
            DependencyProperty.Register(nameof(LowMidGainValue), typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    if (d is EQGraph eqGraph)
                    {
                        eqGraph.InvalidateVisual();
                    }
                }));

        public double LowMidGainValue
        {
            get => (double)GetValue(LowMidGainValueProperty);
            set => SetValue(LowMidGainValueProperty, value);
        }

        public static readonly DependencyProperty LowMidQValueProperty =
            DependencyProperty.Register(nameof(LowMidQValue), typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    if (d is EQGraph eqGraph) 
                    { 
                        eqGraph.InvalidateVisual(); 
                    } 
                }));

        public double LowMidQValue
        {
            get => (double)GetValue(LowMidQValueProperty);
            set => SetValue(LowMidQValueProperty, value);
        }

        public static readonly DependencyProperty HighMidFreqValueProperty =
            DependencyProperty.Register(nameof(HighMidFreqValue), typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    if (d is EQGraph eqGraph) { eqGraph.InvalidateVisual(); } 
                }));

        public double HighMidFreqValue
        {
            get => (double)GetValue(HighMidFreqValueProperty);
            set => SetValue(HighMidFreqValueProperty, value);
        }

        public static readonly DependencyProperty HighMidGainValueProperty =
            DependencyProperty.Register(nameof(HighMidGainValue), typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) =>
                { 
                    if (d is EQGraph eqGraph) 
                    { 
                        eqGraph.InvalidateVisual(); 
                    } 
                }));

        public double HighMidGainValue
        {
            get => (double)GetValue(HighMidGainValueProperty);
            set => SetValue(HighMidGainValueProperty, value);
        }

        public static readonly DependencyProperty HighMidQValueProperty =
            DependencyProperty.Register(nameof(HighMidQValue), typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) =>
                { 
                    if (d is EQGraph eqGraph) 
                    { 
                        eqGraph.InvalidateVisual(); 
                    } 
                }));

        public double HighMidQValue
        {
            get => (double)GetValue(HighMidQValueProperty);
            set => SetValue(HighMidQValueProperty, value);
        }

        public static readonly DependencyProperty HighFreqValueProperty =
            DependencyProperty.Register(nameof(HighFreqValue), typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) =>
                { 
                    if (d is EQGraph eqGraph) 
                    { 
                        eqGraph.InvalidateVisual(); 
                    } 
                }));

        public double HighFreqValue
        {
            get => (double)GetValue(HighFreqValueProperty);
            set => SetValue(HighFreqValueProperty, value);
        }

        public static readonly DependencyProperty HighGainValueProperty =
            DependencyProperty.Register(nameof(HighGainValue), typeof(double), typeof(EQGraph),
                new PropertyMetadata(0.0, (d, e) =>
                { 
                    if (d is EQGraph eqGraph) 
                    { 
                        eqGraph.InvalidateVisual(); 
                    } 
                }));

        public double HighGainValue
        {
            get => (double)GetValue(HighGainValueProperty);
            set => SetValue(HighGainValueProperty, value);
        }

        /// <summary>
        /// Switches the high-pass stage between pass-through and the 80 Hz low cut.
        /// </summary>
        public static readonly DependencyProperty LowCutBtnIsCheckedProperty =
            DependencyProperty.Register(nameof(LowCutBtnIsChecked), typeof(bool), typeof(EQGraph),
                new PropertyMetadata(false, (d, e) =>
                { 
                    if (d is EQGraph eqGraph) 
                    { 
                        eqGraph.InvalidateVisual(); 
                    } 
                }));

        public bool LowCutBtnIsChecked
        {
            get => (bool)GetValue(LowCutBtnIsCheckedProperty);
            set => SetValue(LowCutBtnIsCheckedProperty, value);
        }

        #endregion

        public EQGraph()
        {
            for (int i = 0; i < numGraphPoint; i++)
            {
                // Log-spaced frequencies: i = 0 gives 20 Hz and i = 127 gives 20 kHz. Each step
                // multiplies the previous value by 1000^(1/127), about 1.056.
                double x = Math.Pow(10, (i / (numGraphPoint - 1.0)) * (logFreqMax - logFreqMin) + logFreqMin);
                graphDataX[i] = x;
                graphDataY[i] = 0.0;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (dc is null) { return; }

            /* HighPassFilter */
            fHPFFreq = !LowCutBtnIsChecked ? FS : fHPFOnFreq;
            SetCoefHPF(fHPFFreq);
            for (int i = 0; i < numGraphPoint; i++)
            {
                // The first stage assigns rather than adds, which discards the sum left by the
                // previous render.
                graphDataY[i] = GetPower(graphDataX[i]);
            }

            /* LowShelf */
            SetCoefLowShelf_C(LowFreqValue, LowGainValue, fLSHOption, fLSHLvRef);
            // Each later stage adds its own dB response, since cascaded filters multiply in linear
            // gain and so add in decibels.
            for (int i = 0; i < numGraphPoint; i++)
            {
                graphDataY[i] += GetPower(graphDataX[i]);
            }

            /* Low-middle parametric */
            SetCoefPEQ_C(LowMidFreqValue, LowMidGainValue, LowMidQValue, fLMPropQ, fLMLvRef);
            for (int i = 0; i < numGraphPoint; i++)
            {
                graphDataY[i] += GetPower(graphDataX[i]);
            }

            /* High-middle parametric */
            SetCoefPEQ_C(HighMidFreqValue, HighMidGainValue, HighMidQValue, fHMPropQ, fHMLvRef);
            for (int i = 0; i < numGraphPoint; i++)
            {
                graphDataY[i] += GetPower(graphDataX[i]);
            }

            /* HighShelf */
            SetCoefHiShelf_C(HighFreqValue, HighGainValue, fHSHOption, fHSHLvRef);
            for (int i = 0; i < numGraphPoint; i++)
            {
                graphDataY[i] += GetPower(graphDataX[i]);
            }

            Pen pen = new()
            {
                Thickness = 2,
                Brush = sbrush
            };
            pen.Freeze();
            // A dB value maps to y = ActualHeight - (dB + 20)/40 · ActualHeight, so 0 dB sits at
            // mid-height and +20 dB at the top. For example, +10 dB in a 200-pixel-high control
            // gives y = 200 - 0.75·200 = 50.
            double gy = ActualHeight - ((graphDataY[0] - dbMin) / (dbMax - dbMin) * ActualHeight);
            Point start = new(0, gy);
            StreamGeometry streamGeometry = new();
            using (StreamGeometryContext geometryContext = streamGeometry.Open())
            {
                geometryContext.BeginFigure(start, false, false);
                for (int i = 0; i < numGraphPoint - 1; i++)
                {
                    // Point i+1 goes at x = ActualWidth/128·(i+1), so at a 256-pixel width the
                    // samples are 2 pixels apart, following the first point at x = 0.
                    tmpPoints[i].X = ActualWidth / numGraphPoint * (i + 1);
                    tmpPoints[i].Y = ActualHeight - (((graphDataY[i + 1] - dbMin) / (dbMax - dbMin)) * ActualHeight);
                }

                geometryContext.PolyLineTo(tmpPoints, true, true);
            }
            // Freezing makes the pen and the geometry unmodifiable, so WPF does not track changes
            // to them.
            streamGeometry.Freeze();
            dc.DrawGeometry(null, pen, streamGeometry);
        }

        private double GetPower(double fq)
        {
            // Evaluates the current cof filter at fq with z⁻¹ = cos ω - j·sin ω and ω = 2π·fq/FS.
            // It returns |H|² through ToDB2, which equals 20·log10|H|. The coefficients [1, -2, 1,
            // 2, -1] make numerator and denominator identical and give 0 dB.
            double omg = 2 * Math.PI * fq / FS;
            double c1 = Math.Cos(omg);
            double s1 = -Math.Sin(omg);
            double c2 = Math.Cos(2 * omg);
            double s2 = -Math.Sin(2 * omg);
            double re = cof[0] + cof[1] * c1 + cof[2] * c2;
            double im = cof[1] * s1 + cof[2] * s2;
            double re2 = 1 - cof[3] * c1 - cof[4] * c2;
            double im2 = -cof[3] * s1 - cof[4] * s2;
            double denom = re2 * re2 + im2 * im2;
            // Complex division (re + j·im)/(re2 + j·im2) by multiplying with the conjugate; tmp
            // and im3 are the real and imaginary parts of H.
            double tmp = (re * re2 + im * im2) / denom;
            double im3 = (im * re2 - re * im2) / denom;

            return ToDB2(tmp * tmp + im3 * im3);
        }

        private void SetCoefHiShelf_C(double dFq, double dGain, double dOp, double dLvRef)
        {
            // High shelf with unity gain at DC and Gmax at Nyquist. In the boost branch, z = 1
            // gives 2·Gmax·prop/gi over 2·Gmax·prop/gi, and z = -1 gives 2·Gmax/gi over 2/gi. Gmax
            // uses the signed gain, so -6 dB gives about 0.501, which the cut branch reaches at
            // Nyquist. At 0 dB, Gmax is 1 and the curve is flat.
            double Gmax = ToMAG(dGain);
            double Gref = ToMAG(dLvRef);

            // Bilinear prewarp of the corner; for example, 1 kHz gives tan(π·1000/44100) ≈ 0.0714.
            double Wd = Math.Tan(M_PI * dFq / FS);

            double prop;

            // prop is the warped corner scaled by Gref^-dOp, and by Gmax to the power -(1 - dOp)
            // when boosting or +(1 - dOp) when cutting, so the transition point shifts with the
            // gain.
            if (dGain >= 0.0)
            {
                prop = Math.Pow(Gmax, -(1.0 - dOp)) * Math.Tan(Math.Atan(Math.Pow((1.0 / Gref), dOp) * Wd));
            }
            else
            {
                prop = Math.Pow(Gmax, (1.0 - dOp)) * Math.Tan(Math.Atan(Math.Pow((1.0 / Gref), dOp) * Wd));
            }

            double gx = Gmax * prop;

            double gi;
            if (dGain >= 0.0)
            {
                gi = 1.0 + gx;
                cof[0] = Gmax * (1.0 + prop) / gi;
                cof[1] = -Gmax * (1.0 - prop) / gi;
                cof[2] = 0.0;
                cof[3] = (1.0 - gx) / gi;
                cof[4] = 0.0;
            }
            else
            {
                gi = 1.0 + prop;
                cof[0] = ((Gmax + prop) / gi);
                cof[1] = ((-Gmax + prop) / gi);
                cof[2] = (0.0);
                cof[3] = ((1.0 - prop) / gi);
                cof[4] = (0.0);
            }
        }

        private void SetCoefPEQ_C(double dFq, double dGain, double dQf, double dQPref, double dLvRef)
        {
            // Peaking band with gain 1 at DC and Nyquist. The centre gain is gmax when boosting
            // and 1/gmax when cutting, because the cut branch swaps gx and pw between numerator
            // and denominator. gmax always comes from |dGain|; the sign only selects the branch.
            double[] parLowQF = [1.25513, 3.01E-2, 4.817E-5];
            double vQf = dQf;
            double vFq = dFq;
            /* if frequency is greater than 2k hz then q factor is reduced */
            if (vFq > QFTH2K)
            {
                // Above 2 kHz, Q is scaled by 1.25513 - 0.0301·log2(Q) - 4.817e-5·f whenever that
                // factor is at most 1. For Q = 1 at 10 kHz the factor is 0.773, so Q becomes
                // 0.773; at 5 kHz it is about 1.014 and Q stays unchanged. Any result at or below
                // 0.1, even a negative one, is raised to QFMIN.
                double tmpval = parLowQF[0] - parLowQF[1] * Math.Log(vQf) * CHSTRIP_M_LN2_P - (parLowQF[2] * vFq);
                if (tmpval <= 1)
                {
                    vQf *= tmpval;
                    if (vQf <= QFMIN)
                    {
                        vQf = QFMIN;
                    }
                }
            }

            // The bandwidth term shrinks as gain rises. At |gain| = 18 dB the divisor is 1 and
            // prop = 1/Q; at 0 dB the divisor is 10^(-0.9·0.7) ≈ 0.234, making prop about 4.27/Q.
            double prop = 1.0 / vQf / Math.Pow(ToMAG(Math.Abs(dGain) - dLvRef), dQPref);
            double gmax = ToMAG(Math.Abs(dGain));
            double wd = Math.Tan(M_PI * dFq / FS);
            double pw = wd * prop;
            double gx = gmax * pw;
            double pw2 = 1.0 + (wd * wd);
            double gp;
            if (dGain >= 0.0)
            {
                // gp is the leading denominator term of the bilinear-transformed section. Dividing
                // every coefficient by it normalises that term to 1, the form GetPower expects.
                gp = 1.0 + wd * prop + wd * wd;
                cof[0] = (gx + pw2) / gp;
                cof[1] = 2.0 * (wd * wd - 1.0) / gp;
                cof[2] = (-gx + pw2) / gp;
                cof[3] = -2.0 * (wd * wd - 1.0) / gp;
                cof[4] = (pw - pw2) / gp;
            }
            else
            {
                gp = 1.0 + (gmax * wd * prop) + wd * wd;
                cof[0] = (pw + pw2) / gp;
                cof[1] = 2.0 * (wd * wd - 1.0) / gp;
                cof[2] = (-pw + pw2) / gp;
                cof[3] = -2.0 * (wd * wd - 1.0) / gp;
                cof[4] = (gx - pw2) / gp;
            }

        }

        /// <summary>
        /// Low shelf with Gmax at DC and unity at Nyquist. Gmax comes from |dGain|, so it is at
        /// least 1. At z = 1 the boost branch gives 2·Gmax·prop/gi over 2·prop/gi, which is Gmax.
        /// The cut branch, with gx = prop/Gmax, gives gx/prop = 1/Gmax there.
        /// </summary>
        private void SetCoefLowShelf_C(double dFq, double dGain, double dOp, double dLvRef)
        {
            double Gmax = ToMAG(Math.Abs(dGain));
            double Gref = ToMAG(dLvRef);

            double Wd = Math.Tan(M_PI * dFq / FS);

            // Unlike the high shelf, prop scales the warped corner by Gref^dOp and Gmax^(1 - dOp)
            // in both boost and cut.
            double prop = Math.Pow(Gmax, (1.0 - dOp)) * Math.Tan(Math.Atan(Math.Pow(Gref, dOp) * Wd));

            double gx = dGain >= 0.0 ? Gmax * prop : prop / Gmax;

            double gi;
            if (dGain >= 0.0)
            {
                gi = Gmax + prop;
                cof[0] = Gmax * (1.0 + prop) / gi;
                cof[1] = -Gmax * (1.0 - prop) / gi;
                cof[2] = 0.0;
                cof[3] = (Gmax - prop) / gi;
                cof[4] = 0.0;
            }
            else
            {
                gi = 1.0 + prop;
                cof[0] = (1.0 + gx) / gi;
                cof[1] = -(1.0 - gx) / gi;
                cof[2] = (0.0);
                cof[3] = (1.0 - prop) / gi;
                cof[4] = (0.0);
            }
        }

        /// <summary>
        /// Second-order high-pass with a double zero at DC (numerator 1, -2, 1). t = -cos(3π/4) =
        /// 1/√2, so 2·t·wd is √2·wd, the Butterworth damping term. At 80 Hz, wd ≈ 0.0057. With FS
        /// as the corner, wd is about zero, the coefficients approach [1, -2, 1, 2, -1], and the
        /// stage adds close to 0 dB.
        /// </summary>
        private void SetCoefHPF(double dFq)
        {
            double wd = Math.Tan(M_PI * dFq / FS);
            double t = -Math.Cos(Math.PI - Math.PI / 4);
            double twowd = 2.0 * t * wd;
            double wd2 = wd * wd;
            t = 1.0 + twowd + wd2;

            cof[0] = (1.0 / t);
            cof[1] = (-2.0 / t);
            cof[2] = (1.0 / t);
            cof[3] = (2.0 * (1.0 - wd2) / t);
            cof[4] = (-(1.0 - twowd + wd2) / t);
        }

        /// <summary>
        /// Converts a power ratio to dB with 10·log10. Zero or negative input returns -100 instead
        /// of -∞ or NaN.
        /// </summary>
        public static double ToDB2(double x)
        {
            return !(x <= 0.0) ? 10.0 * Math.Log10(x) : SMALL_MAG;
        }

        /// <summary>
        /// Converts dB to linear amplitude, for example 18 dB to 10^0.9 ≈ 7.94 and -6 dB to about
        /// 0.501. Exactly -100 maps to 0, matching ToDB2's floor.
        /// </summary>
        public static double ToMAG(double x)
        {
            return x != SMALL_MAG ? Math.Pow(10, x / 20.0) : 0.0;
        }
    }
}
