namespace OutlookAddIn
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Xml.Serialization;

    using Microsoft.Office.Interop.Outlook;
    using Microsoft.Win32;

    using Autofac;
    using Autofac.Builder;
    using Autofac.Features.Metadata;

    using OutlookAddIn.Entity;
    using OutlookAddIn.Monitors;
    using OutlookAddIn.Processors;
    using OutlookAddIn.Settings;

    using Log;

    /// <summary>
    /// Contains all relevant spec elements
    /// </summary>
    public interface IAddin
    {
        /// <summary>
        /// Runs at add-in load; implementations are expected to build whatever the shutdown handler
        /// later releases, so the two stay paired.
        /// </summary>
        void AddIn_Startup();
        /// <summary>
        /// Matches the standard EventHandler shape so it can be hooked straight onto the host's
        /// shutdown event.
        /// </summary>
        void AddIn_Shutdown(object pSender, EventArgs pEventArgs);
    }

    /// <summary>
    /// Contains native methods.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/ms633496(v=vs.85).aspx"/>
        /// Retrieves a handle to the top-level window whose class name and window name match the specified strings. 
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowW")]
        internal static extern IntPtr FindWindowW(
            [In, MarshalAs(UnmanagedType.LPWStr)] string lpClassName, 
            [In, MarshalAs(UnmanagedType.LPWStr)] string lpWindowName);

        /// <summary>
        /// <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/ms633500(v=vs.85).aspx"/>
        /// Retrieves a handle to a window whose class name and window name match the specified strings. 
        /// The function searches child windows, beginning with the one following the specified child window. 
        /// This function does not perform a case-sensitive search.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowExW")]
        internal static extern IntPtr FindWindowExW(
            [In] IntPtr parentHandle,
            [In] IntPtr childAfter,
            [In, MarshalAs(UnmanagedType.LPWStr)] string lpClassName,
            [In, MarshalAs(UnmanagedType.LPWStr)] string lpWindowTitle);

        /// <summary>
        /// <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/ms633541(v=vs.85).aspx"/>
        /// Changes the parent window of the specified child window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetParent")]
        internal static extern IntPtr SetParent([In] IntPtr hWndChild, [In] IntPtr hWndNewParent);

        /// <summary>
        /// <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/ms633582(v=vs.85).aspx"/>
        /// Retrieves the name of the class to which the specified window belongs.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int GetClassName([In] IntPtr hWnd, [Out] StringBuilder lpClassName, [In] int nMaxCount);

        /// <summary>
        /// <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/ms633515(v=vs.85).aspx"/>
        /// Retrieves a handle to a window that has the specified relationship (Z order or owner) to the specified window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindow", SetLastError = true)]
        internal static extern IntPtr GetWindow([In] IntPtr hWnd, [In] GET_WINDOW_CMD uCmd);

        /// <summary>
        /// <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/ms724837(v=vs.85).aspx"/>
        /// Opens the specified registry key.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", SetLastError = true)]
        internal static extern int RegOpenKeyEx(
            [In] IntPtr hKey,
            [In] string subKey,
            [In] uint options,
            [In] int samDesired,
            out IntPtr phkResult);

        /// <summary>
        /// <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/ms724892(v=vs.85).aspx"/>
        /// Notifies the caller about changes to the attributes or contents of a specified registry key.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegNotifyChangeKeyValue", SetLastError = true)]
        internal static extern int RegNotifyChangeKeyValue(
            [In] IntPtr hKey,
            [In] Boolean bWatchSubtree,
            [In] Settings.RegChangeNotifyFilter dwNotifyFilter,
            [In] IntPtr hEvent,
            [In] Boolean fAsynchronous);

        /// <summary>
        /// <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/ms724837(v=vs.85).aspx"/>
        /// Closes a handle to the specified registry key.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
        internal static extern int RegCloseKey([In] IntPtr hKey);

        /// <summary>
        /// <see href="https://msdn.microsoft.com/en-us/library/windows/desktop/bb759827(v=vs.85).aspx"/>
        /// Causes a window to use a different set of visual style information than its class normally uses.
        /// </summary>
        [DllImport("uxtheme.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        internal static extern int SetWindowTheme(
            [In] IntPtr hWnd,
            [In] string pszSubAppName,
            [In] string pszSubIdList);

        /// <summary>
        /// Z order constants for GetWindow method
        /// </summary>
        public enum GET_WINDOW_CMD : int
        {
            /// <summary>
            /// The retrieved handle identifies the window of the same type that is highest in the 
            /// Z order.
            ///
            /// If the specified window is a topmost window, the handle identifies a topmost window.
            /// If the specified window is a top-level window, the handle identifies a top-level window.
            /// If the specified window is a child window, the handle identifies a sibling window.

            /// </summary>
            HWNDFIRST = 0,
            /// The retrieved handle identifies the window of the same type that is lowest in the 
            /// Z order.
            /// 
            /// If the specified window is a topmost window, the handle identifies a topmost window.
            /// If the specified window is a top-level window, the handle identifies a top-level window.
            /// If the specified window is a child window, the handle identifies a sibling window.
            HWNDLAST = 1,
            /// <summary>
            /// The retrieved handle identifies the window below the specified window in the Z order.
            /// 
            /// If the specified window is a topmost window, the handle identifies a topmost window.
            /// If the specified window is a top-level window, the handle identifies a top-level window.
            /// If the specified window is a child window, the handle identifies a sibling window.
            /// </summary>
            HWNDNEXT = 2,
            /// <summary>
            /// The retrieved handle identifies the window above the specified window in the Z order.
            /// 
            /// If the specified window is a topmost window, the handle identifies a topmost window.
            /// If the specified window is a top-level window, the handle identifies a top-level window.
            /// If the specified window is a child window, the handle identifies a sibling window.
            /// </summary>
            HWNDPREV = 3,
            /// <summary>
            /// The retrieved handle identifies the specified window's owner window, if any.
            /// </summary>
            OWNER = 4,
            /// <summary>
            /// The retrieved handle identifies the child window at the top of the Z order, 
            /// if the specified window is a parent window; otherwise, the retrieved handle is NULL.
            /// The function examines only child windows of the specified window. 
            /// It does not examine descendant windows.
            /// </summary>
            CHILD = 5,
            /// <summary>
            /// The retrieved handle identifies the enabled popup window owned by the specified window 
            /// (the search uses the first such window found using GW_HWNDNEXT); otherwise, 
            /// if there are no enabled popup windows, the retrieved handle identifies the specified window.
            /// 
            /// min (windows.h 9x/2k/XP) = 6
            /// </summary>
            ENABLEDPOPUP = 6,
        }
    }
}
