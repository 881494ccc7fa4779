/*
 * Defines one handler delegate and one argument class for each renderer observer event: start,
 * block rendering, progress, complete and cancel. Each argument class takes its data through its
 * constructor, and most members are get-only. The progress and complete classes have two
 * constructors, one for per-part rendering and one for the offline renderer. Each constructor
 * fills only its own members and leaves the others at their default values. Handlers should
 * therefore know which source raised the event before they read a member.
 */
namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// RendererObserverブロックレンダリング時のイベントハンドラ
    /// </summary>
    /// <param name="args">データ</param>
    public delegate void RendererObserverBlockRenderingEventHandler(RendererObserverBlockRenderingEventArgs args);

    /// <summary>
    /// RendererObserverキャンセルのイベントハンドラ
    /// </summary>
    /// <param name="args">データ</param>
    public delegate void RendererObserverCancelEventHandler(RendererObserverCancelEventArgs args);

    /// <summary>
    /// RendererObserver完了のイベントハンドラ
    /// </summary>
    /// <param name="args">データ</param>
    public delegate void RendererObserverCompleteEventHandler(RendererObserverCompleteEventArgs args);

    /// <summary>
    /// RendererObserver進捗のイベントハンドラ
    /// </summary>
    /// <param name="args">データ</param>
    public delegate void RendererObserverProgressEventHandler(RendererObserverProgressEventArgs args);

    /// <summary>
    /// RendererObserver開始のイベントハンドラ
    /// </summary>
    /// <param name="args">データ</param>
    public delegate void RendererObserverStartEventHandler(RendererObserverStartEventArgs args);

    /// <summary>
    /// レンダリング開始。対象のパートを持つ。
    /// </summary>
    public class RendererObserverStartEventArgs : EventArgs
    {
        /// <summary>
        /// Get-only, so it is fixed by the constructor, as are the other get-only members in these
        /// classes.
        /// </summary>
        public WIVSMMidiPart MidiPart { get; }

        public RendererObserverStartEventArgs(WIVSMMidiPart midiPart)
        {
            MidiPart = midiPart;
        }
    }

    /// <summary>
    /// ブロックレンダリングで 1 ブロック分の波形ができた。
    /// </summary>
    public class RendererObserverBlockRenderingEventArgs : EventArgs
    {
        public WIVSMMidiPart MidiPart { get; }
        public VSMRendererProgress RendererProgress { get; }
        public WIVSMAudioBufferList AudioBufferList { get; }

        public RendererObserverBlockRenderingEventArgs(WIVSMMidiPart midiPart, VSMRendererProgress rendererProgress, WIVSMAudioBufferList audioBufferList)
        {
            MidiPart = midiPart;
            RendererProgress = rendererProgress;
            AudioBufferList = audioBufferList;
        }
    }

    /// <summary>
    /// 進捗。パートのレンダリング(VSM)では MidiPart と RendererProgress、
    /// オフラインレンダラ(WOR)では Progress に値が入る。
    /// </summary>
    public class RendererObserverProgressEventArgs : EventArgs
    {
        public WIVSMMidiPart MidiPart { get; }
        public VSMRendererProgress RendererProgress { get; }
        /// <summary>
        /// Unlike the part members it is settable after construction; with the part constructor it
        /// stays 0.
        /// </summary>
        public float Progress { get; set; }

        public RendererObserverProgressEventArgs(WIVSMMidiPart midiPart, VSMRendererProgress rendererProgress)
        {
            MidiPart = midiPart;
            RendererProgress = rendererProgress;
        }

        /// <summary>
        /// Leaves MidiPart and RendererProgress at their defaults, so part-based handlers must not
        /// rely on them for offline progress.
        /// </summary>
        public RendererObserverProgressEventArgs(float progress)
        {
            Progress = progress;
        }
    }

    /// <summary>
    /// 完了。パートのレンダリング(VSM)では MidiPart と RendererProgress、
    /// オフラインレンダラ(WOR)では Status に値が入る。
    /// </summary>
    public class RendererObserverCompleteEventArgs : EventArgs
    {
        public WIVSMMidiPart MidiPart { get; }
        public VSMRendererProgress RendererProgress { get; }
        /// <summary>
        /// Settable after construction; the part constructor leaves it at its default value.
        /// </summary>
        public WOR.WORError Status { get; set; }

        public RendererObserverCompleteEventArgs(WIVSMMidiPart midiPart, VSMRendererProgress rendererProgress)
        {
            MidiPart = midiPart;
            RendererProgress = rendererProgress;
        }

        /// <summary>
        /// Leaves MidiPart and RendererProgress at their defaults, matching the offline progress
        /// form.
        /// </summary>
        public RendererObserverCompleteEventArgs(WOR.WORError status)
        {
            Status = status;
        }
    }

    /// <summary>
    /// レンダリングが止まった。理由は CancelReason(Paused も含む)。
    /// </summary>
    public class RendererObserverCancelEventArgs : EventArgs
    {
        public WIVSMMidiPart MidiPart { get; }
        public VSMRenderCancelReason CancelReason { get; }

        public RendererObserverCancelEventArgs(WIVSMMidiPart midiPart, VSMRenderCancelReason cancelReason)
        {
            MidiPart = midiPart;
            CancelReason = cancelReason;
        }
    }
}
