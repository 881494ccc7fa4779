/*
 * Declares the VLC result codes, numbered in declaration order from NoError at 0.
 */
namespace Ralleria.VOCALOID.VLC
{
    [System.CLSCompliant(false)]
    public enum VLCResult
    {
        NoError,
        OutOfMemory,
        InvalidArgument,
        FailedToCreateEditCommand,
        ObjectNotFound,
        ParentNotFound,
        FailedToLoadVLC,
        FailedToCreateLuaState,
        InvalidScript,
        ErrorOccurredInExecuting,
        /// <summary>
        /// NumVLCResult takes 10, which is the count of the codes before it.
        /// </summary>
        NumVLCResult
    }
}
