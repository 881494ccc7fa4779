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
}
