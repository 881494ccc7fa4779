/*
 * Event payloads for RendererObserver. One carries the progress float from the native progress
 * callback, and the other carries the WORError status from the completion callback.
 */
using System;

namespace Ralleria.VOCALOID.WOR
{
    public class RendererObserverProgressEventArgs : EventArgs
    {
        public float Progress { get; set; }

        public RendererObserverProgressEventArgs(float progress)
        {
            Progress = progress;
        }
    }

    public class RendererObserverCompleteEventArgs : EventArgs
    {
        public WORError Status { get; set; }

        public RendererObserverCompleteEventArgs(WORError status)
        {
            Status = status;
        }
    }
}
