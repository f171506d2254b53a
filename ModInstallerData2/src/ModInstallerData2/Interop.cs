/*
 * Declares the Win32 and COM shapes that MainClass uses for taskbar progress and window flashing.
 * The enum values are passed as the state argument of ITaskbarList4.SetProgressState. FLASHWINFO
 * is filled and passed by reference to FlashWindowEx. CTaskbarList is the COM class whose instance
 * is cast to ITaskbarList4.
 */
using System;
using System.Runtime.InteropServices;

namespace ModInstallerData2
{
    /// <summary>
    /// The values are bit flags that the taskbar interface takes as its state argument. NoProgress
    /// clears any bar, and Paused and Error change the colour of a bar that is already filled.
    /// </summary>
    public enum TaskbarProgressBarStatus
    {
        NoProgress = 0,
        Indeterminate = 0x1,
        Normal = 0x2,
        Error = 0x4,
        Paused = 0x8
    }

    /// <summary>
    /// Sequential layout keeps the fields in native order. cbSize must hold the marshalled size of
    /// the struct, or the call rejects it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FLASHWINFO
    {
        /// <summary>
        /// Flash sets this field from Marshal.SizeOf of this type.
        /// </summary>
        public uint cbSize;
        public IntPtr hwnd;
        public uint dwFlags;
        public uint uCount;
        public uint dwTimeout;
    }

    /// <summary>The shell's taskbar list (ITaskbarList → 2 → 3 → 4, in vtable order).</summary>
    [ComImport]
    [Guid("c43dc798-95d1-4bea-9030-bb99e2983a1a")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITaskbarList4
    {
        // ITaskbarList
        [PreserveSig] void HrInit();
        /// <summary>
        /// COM calls these methods by vtable slot, not by name, so every declaration in this
        /// interface must keep its position, including the ones that are never called.
        /// </summary>
        [PreserveSig] void AddTab(IntPtr hwnd);
        [PreserveSig] void DeleteTab(IntPtr hwnd);
        [PreserveSig] void ActivateTab(IntPtr hwnd);
        [PreserveSig] void SetActiveAlt(IntPtr hwnd);

        // ITaskbarList2
        [PreserveSig] void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool fFullscreen);

        // ITaskbarList3
        [PreserveSig] void SetProgressValue(IntPtr hwnd, ulong ullCompleted, ulong ullTotal);
        /// <summary>
        /// PreserveSig with a void return discards the HRESULT, so a failing call does not throw.
        /// Only an exception from marshalling reaches the try block in TaskbarStatus.
        /// </summary>
        [PreserveSig] void SetProgressState(IntPtr hwnd, TaskbarProgressBarStatus tbpFlags);
        [PreserveSig] void RegisterTab(IntPtr hwndTab, IntPtr hwndMDI);
        [PreserveSig] void UnregisterTab(IntPtr hwndTab);
        [PreserveSig] void SetTabOrder(IntPtr hwndTab, IntPtr hwndInsertBefore);
        [PreserveSig] void SetTabActive(IntPtr hwndTab, IntPtr hwndInsertBefore, uint dwReserved);
        /// <summary>
        /// These two members return the raw HRESULT as an int instead of discarding it.
        /// </summary>
        [PreserveSig] int ThumbBarAddButtons(IntPtr hwnd, uint cButtons, IntPtr pButtons);
        [PreserveSig] int ThumbBarUpdateButtons(IntPtr hwnd, uint cButtons, IntPtr pButtons);
        [PreserveSig] void ThumbBarSetImageList(IntPtr hwnd, IntPtr himl);
        /// <summary>
        /// The strings are marshalled as null-terminated UTF-16.
        /// </summary>
        [PreserveSig] void SetOverlayIcon(IntPtr hwnd, IntPtr hIcon, [MarshalAs(UnmanagedType.LPWStr)] string pszDescription);
        [PreserveSig] void SetThumbnailTooltip(IntPtr hwnd, [MarshalAs(UnmanagedType.LPWStr)] string pszTip);
        [PreserveSig] void SetThumbnailClip(IntPtr hwnd, IntPtr prcClip);

        // ITaskbarList4
        [PreserveSig] void SetTabProperties(IntPtr hwndTab, uint stpFlags);
    }

    /// <summary>The shell's TaskbarList coclass.</summary>
    [ComImport]
    [Guid("56FDF344-FD6D-11d0-958A-006097C9A090")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CTaskbarList
    {
    }
}
