/*
 * Two preset progress values, one with nothing done and one with the second range at 100, both
 * unpaused and without block rendering.
 */
namespace Ralleria.VOCALOID.VSM;

public static class VSMRendererProgressExtension
{
    public static readonly VSMRendererProgress ZeroProgress    = new() { FirstEnd = 0,   SecondBegin = 0,   SecondEnd = 0,   BlockRenderingEnabled = false, IsPaused = false };
    public static readonly VSMRendererProgress FullProgress    = new() { FirstEnd = 0,   SecondBegin = 0,   SecondEnd = 100, BlockRenderingEnabled = false, IsPaused = false };
}
