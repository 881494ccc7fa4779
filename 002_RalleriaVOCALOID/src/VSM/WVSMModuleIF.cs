/*
 * Wraps the native "vsm" library's sequence-manager functions and keeps one native manager handle
 * per app ID in a static dictionary. CreateManager wraps a stored handle with false when the app
 * ID is already known. Otherwise it asks the native side for a new handle, stores it and wraps it
 * with true. RemoveManager drops an entry by matching the wrapper's converted pointer, so a later
 * CreateManager for that ID creates a fresh handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
	public static class WVSMModuleIF
	{
		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_VSM_WVSMModuleIF_createManager([MarshalAs(UnmanagedType.LPWStr), In] string appId, [MarshalAs(UnmanagedType.LPWStr), In] string appVersion);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool VIS_VSM_WVSMModuleIF_hasManager(IntPtr pSequenceManager);

		[DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
		private static extern VSMResult VIS_VSM_WVSMModuleIF_lastError();

		/// <summary>
		/// Entries are added only for non-zero handles returned by the native create call.
		/// </summary>
		private static readonly Dictionary<string, IntPtr> managers = new Dictionary<string, IntPtr>();

		public static WIVSMSequenceManager CreateManager(string appID, string appVersion)
		{
			if (string.IsNullOrEmpty(appID))
			{
				return null;
			}

			// A known ID returns its stored handle whatever appVersion is passed.
			if (managers.ContainsKey(appID))
			{
				return new WIVSMSequenceManager(managers[appID], false);
			}

			var _ = VIS_VSM_WVSMModuleIF_createManager(appID, appVersion);
			if (_ != IntPtr.Zero)
			{
				managers.Add(appID, _);
				return new WIVSMSequenceManager(_, true);
			}
			// A zero handle from the native call stores nothing and returns null.
			return null;
		}

		public static bool HasManager(IntPtr sequenceManager)
		{
			// A zero handle is answered without calling into the native library.
			if (sequenceManager == IntPtr.Zero)
			{
				return false;
			}
			return VIS_VSM_WVSMModuleIF_hasManager(sequenceManager);
		}

		public static VSMResult LastError()
		{
			return VIS_VSM_WVSMModuleIF_lastError();
		}

		internal static void RemoveManager(WIVSMSequenceManager sequenceMgr)
		{
			foreach (KeyValuePair<string, IntPtr> item in managers)
			{
				if (item.Value == (IntPtr)sequenceMgr)
				{
					// Returning right after Remove stops enumeration before the modified
					// dictionary would throw on the next step.
					managers.Remove(item.Key);
					return;
				}
			}
		}
	}
}
