/*
 * Wraps a native VAE audio buffer list behind a managed handle. The constructor creates the list
 * and throws if the native call fails. Add passes valid buffers to the native list and keeps a
 * running total of their samples. Dispose or the finalizer destroys the native list once and
 * clears the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VAE {
    public class VEAudioBufferList : IDisposable {
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern VEAudioEngineError VAECreateAudioBufferList(out IntPtr audioBufferListHandle);

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern VEAudioEngineError VAEAddAudioBuffer(IntPtr audioBufferListHandle, VEAudioBuffer audioBuffer);

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern VEAudioEngineError VAEDestroyAudioBufferList(IntPtr audioBufferListHandle);

        /// <summary>
        /// Stops repeated Dispose calls from destroying the native list more than once.
        /// </summary>
        private bool disposed = false;

        public IntPtr Handle {get; private set;} = IntPtr.Zero;

        public ulong NumSamples {get; private set;}

        public bool IsValid {
            get {
                // A newly created list is not valid, because NumSamples only grows after a
                // successful Add.
                return Handle != IntPtr.Zero && NumSamples != 0;
            }
        }

        public VEAudioBufferList() {
            IntPtr handle;
            if(VAECreateAudioBufferList(out handle) != VEAudioEngineError.Success) {
                throw new ApplicationException("オーディオバッファリスト生成失敗");
            }
            Handle = handle;
        }

        ~VEAudioBufferList() {
            // Passing false still destroys the native list, so an undisposed instance is released
            // here.
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing) {
            if(disposed) {
                return;
            }

            if(Handle != IntPtr.Zero) {
                VAEDestroyAudioBufferList(Handle);
                // With a zero handle, any later Add returns false.
                Handle = IntPtr.Zero;
            }

            disposed = true;
        }

        public bool Add(VEAudioBuffer audioBuffer) {
            if(Handle == IntPtr.Zero) {
                return false;
            }

            if(!audioBuffer.IsValid) {
                return false;
            }

            if(VAEAddAudioBuffer(Handle, audioBuffer) != VEAudioEngineError.Success) {
                return false;
            }

            // Adding buffers of 480 and then 520 samples gives a total of 1000.
            NumSamples += audioBuffer.NumSamples;
            return true;
        }
    }
}
