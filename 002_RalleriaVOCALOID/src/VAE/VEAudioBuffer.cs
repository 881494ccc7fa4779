/*
 * Describes a native audio buffer by its handle, a pointer to its samples and the sample count;
 * the buffer counts as valid only when both pointers are nonzero and the count is above zero.
 */
using System;

namespace Ralleria.VOCALOID.VAE
{
    public struct VEAudioBuffer
    {
        public nint AudioBufferHandle { get; set; }
        public nint Samples { get; set; }
        public ulong NumSamples { get; set; }

        public bool IsValid
        {
            get
            {
                return (AudioBufferHandle != IntPtr.Zero) && (Samples != IntPtr.Zero) && (NumSamples != 0);
            }
        }

        public static readonly VEAudioBuffer Zero = new VEAudioBuffer()
        {
            AudioBufferHandle = IntPtr.Zero,
            Samples = IntPtr.Zero,
            NumSamples = 0,
        };
    }
}
