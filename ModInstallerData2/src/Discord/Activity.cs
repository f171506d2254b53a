/*
 * Defines a sequential value type whose three text fields marshal as fixed 128-character inline
 * buffers for native interop, plus an enum whose two action kinds start at 1, so Spectate is 2.
 */
using System;
using System.Runtime.InteropServices;

namespace Discord
{
	public struct Activity
	{
		public ActivityType Type;
		public Int64 ApplicationId;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string Name;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string State;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string Details;
		public ActivityTimestamps Timestamps;
		public ActivityAssets Assets;
		public ActivityParty Party;
		public ActivitySecrets Secrets;
		public bool Instance;
	}

	public enum ActivityActionType
	{
		Join = 1,
		Spectate,
	}
}
