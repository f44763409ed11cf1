/*
 * Sizes and positions the standalone player window on Awake, outside the editor only.
 * Screen.SetResolution applies w by h in windowed mode, then the Win32 calls move the window whose
 * title matches the product name to left and top and give it focus. The cursor visibility is then
 * set from hideCursor.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

namespace XdeStereo {
    [AddComponentMenu("XDE/Stereo/Window Control")]
    public class XdeWindowControl : MonoBehaviour {

        /// <summary>
        /// Window width
        /// </summary>
        public int w=800;

        /// <summary>
        /// Window height
        /// </summary>
        public int h=600;

        /// <summary>
        /// Window left corner
        /// </summary>
        public int left;

        /// <summary>
        /// Window top corner
        /// </summary>
        public int top;

        /// <summary>
        /// Remove cursor
        /// </summary>
        public bool hideCursor = false;

        [DllImport ("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos (IntPtr hwnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);

        [DllImport ("user32.dll", EntryPoint = "SetFocus")]
        private static extern IntPtr SetFocus (IntPtr hwnd);

        [DllImport ("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow (string className, string windowName);

        /// <summary>
        /// Sets the window position.
        /// </summary>
        public static void SetPosition (string title, int x, int y, int resX = 0, int resY = 0) {

            // FindWindow with a null class name matches on the window title alone.
            IntPtr hwnd = FindWindow (null, title);

            // When resX or resY is zero, the flag value 1, SWP_NOSIZE, keeps the current size;
            // UpdateWindow passes 0 and 0, so only the position changes and the size comes from
            // SetResolution.
            SetWindowPos (hwnd, 0, x, y, resX, resY, resX * resY != 0 ? 0 : 1);
            SetFocus (hwnd);
        }

        void Awake () {
            UpdateWindow ();
        }

        public void UpdateWindow () {

            if (!Application.isEditor) {
                
                Screen.SetResolution (w, h, false);

                Debug.LogError ("updating window");
				SetPosition (Application.productName, left, top, 0, 0);

                Cursor.visible = !hideCursor;
            }
        }
    }
}
