namespace Ralleria.VOCALOID
{
    public class TimeTool
    {
        /// <summary>
        /// msec から秒 (sec) を生成します。
        /// </summary>
        public static double SecFromMsec(double msec)
        {
            return msec / 1000.0;
        }

        /// <summary>
        /// 秒 (sec) から msec を生成します。
        /// </summary>
        public static double MsecFromSec(double time)
        {
            return time * 1000.0;
        }
    }
}
