/*
 * Reports whether each call comes under 20 ms after the previous one; for example, calls 15 ms
 * apart give true. The first call measures from DateTime.MinValue and gives false.
 */
namespace Ralleria.VOCALOID.VST;

public class VSTKeyDownController
{
    // 以下の限界時間以下で通知が来た場合、
    // ホストアプリケーションが不具合を起こしている可能性がある
    // （ホスト → プラグインへのビジーループない通知）
    const double infiniteLoopThresholdSec = 0.020; // 20ms

    private DateTime previousDate;

    public VSTKeyDownController() { }

    public bool IsInfiniteLoop()        // 不具合時 true を返す
    {
        DateTime now = System.DateTime.Now;
        TimeSpan timeSpan = now.Subtract(previousDate);
        bool b = (timeSpan < TimeSpan.FromSeconds(infiniteLoopThresholdSec));
        previousDate = now;
        return b;
    }
}
