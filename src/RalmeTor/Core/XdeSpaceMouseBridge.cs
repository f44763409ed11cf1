/*
 * Wraps the native space mouse library through P/Invoke. Static members check that the library can
 * be found and query how many devices exist and their info strings. Initialize creates a native
 * handle, caching the button count and type string it reports; every other instance call returns
 * defaults or does nothing while the handle is zero. Dispose releases the handle and has to be
 * called once the device is no longer used, as no finalizer here frees it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using RalmeTor.Core.Utils;

namespace RalmeTor.Core
{
    public class XdeSpaceMouseBridge
    {
        const string dllName = "dio-hw-spacemouse";

        #region dll import

        /// <summary>
        /// Shared by every instance and passed by reference to spacemouse_new, which can write back
        /// to it; Dispose decrements it.
        /// </summary>
        static int numSpacemouse = 0;

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "get_spacemouse_count")]
        private static extern int SpacemouseCountInternal();

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "get_spacemouse_info")]
        private static extern bool GetSpacemouseInfo(int spacemouse_index, StringBuilder str, int len);

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "spacemouse_new")]
        private static extern IntPtr CreateSpacemouse(ref int spacemouse_number, StringBuilder str, int len);

        [DllImport(dllName, EntryPoint = "spacemouse_destroy")]
        private static extern int DestroySpacemouse(IntPtr ptr);

        [DllImport(dllName, EntryPoint = "get_twist")]
        private static extern void GetTwist(System.IntPtr ptr, ref double vx, ref double vy, ref double vz, ref double ax, ref double ay, ref double az);

        [DllImport(dllName, EntryPoint = "get_num_buttons")]
        private static extern int GetNumButtons(System.IntPtr ptr);

        [DllImport(dllName, EntryPoint = "get_buttons")]
        private static extern int GetButtons(System.IntPtr ptr);

        [DllImport(dllName, EntryPoint = "set_dominating_mode_on")]
        private static extern void SetDominatingModeOn(System.IntPtr ptr, bool value);

        [DllImport(dllName, EntryPoint = "set_translation_on")]
        private static extern void SetTranslationOn(System.IntPtr ptr, bool value);

        [DllImport(dllName, EntryPoint = "set_rotation_on")]
        private static extern void SetRotationOn(System.IntPtr ptr, bool value);

        private IntPtr spacemouse = IntPtr.Zero;

        private string smType = "";

        #endregion

        /// <summary>
        /// True once spacemouse_new returned a non-zero handle, and until Dispose clears it.
        /// </summary>
        public bool Initialized { get { return spacemouse != IntPtr.Zero; } }

        #region static methods

        public static bool HasBridge
        {
            get { return Plugins.CheckDll(dllName); } 
        }

        public static int SpacemouseCount()
        {
            // Logs and reports zero devices instead of calling into the missing library.
            if (!HasBridge)
            {
                UnityEngine.Debug.LogError("Missing dll :" + dllName);
                return 0;
            }

            return SpacemouseCountInternal();
        }

        public static String GetSpacemouseInfo(int index)
        {
            if (!HasBridge)
                return "";

            // The native side gets the builder's capacity, 100 characters, as the buffer length; a
            // missing library or a false return gives the empty string.
            StringBuilder str = new StringBuilder(100);
            if (!GetSpacemouseInfo(index, str, str.Capacity))
                return "";

            return str.ToString();
        }
        #endregion

        #region methods

        public bool Initialize()
        {
            if (!HasBridge)
            {
                UnityEngine.Debug.LogError("Missing dll :" + dllName);
                return false;
            }

            StringBuilder str = new StringBuilder(100);
            // On success the button count and type string are cached for later getters; on failure
            // both are reset so values from an earlier handle do not remain.
            spacemouse = CreateSpacemouse(ref numSpacemouse, str, str.Capacity);
            if (Initialized)
            {
                numButtons = GetNumButtons(spacemouse);
                smType = str.ToString();
            }
            else
            {
                numButtons = 0;
                smType = "";
            }
            return Initialized;
        }

        public xde.unity.math.Twist GetTwist()
        {
            xde.unity.math.Twist twist = new xde.unity.math.Twist();
            // Without a handle the freshly built twist is returned unchanged; the native doubles
            // are narrowed to float for the Unity vectors.
            if (spacemouse != IntPtr.Zero)
            {
                double v1 = 0.0;
                double v2 = 0.0;
                double v3 = 0.0;
                double w1 = 0.0;
                double w2 = 0.0;
                double w3 = 0.0;
                GetTwist(spacemouse, ref v1, ref v2, ref v3, ref w1, ref w2, ref w3);
                twist.linearVelocity = new UnityEngine.Vector3((float)v1, (float)v2, (float)v3);
                twist.angularVelocity = new UnityEngine.Vector3((float)w1, (float)w2, (float)w3);
            }
            return twist;
        }

        public String GetSpacemouseType()
        {
            return smType;
        }

        private int numButtons = 0;

        public int GetNumButtons()
        {
            return numButtons;
        }

        public bool[] GetButtons()
        {
            // The capacity is only a presize; without a handle the result is an empty array.
            System.Collections.Generic.List<bool> buttonsState = new System.Collections.Generic.List<bool>(8 * sizeof(int) - 1);
            if (spacemouse != IntPtr.Zero)
            {
                // Bit i of the native mask becomes entry i. For mask 5, bits is "101", read from
                // its end to give true, false, true; with numButtons 4 a trailing false pads it to
                // four entries. Bits above numButtons are kept rather than cut off, and a negative
                // mask yields all 32 bits.
                string bits = Convert.ToString(GetButtons(spacemouse), 2);
                int l = bits.Length;
                for (int i = 0; i < l; ++i)
                    buttonsState.Add(bits[l - i - 1] == '1');
                for (int i = l; i < numButtons; ++i)
                    buttonsState.Add(false);
            }
            return buttonsState.ToArray();
        }

        /// <summary>
        /// The setters reach the native library only while a handle exists; the Obsolete variants
        /// just call them.
        /// </summary>
        public void EnableDominatingMode(bool value)
        {
            if (spacemouse != IntPtr.Zero)
            {
                SetDominatingModeOn(spacemouse, value);
            }
        }

        [Obsolete("Use EnableDominatingMode instead")]
        public void SetDominatingModeOn(bool value)
        {
            EnableDominatingMode(value);
        }

        public void EnableTranslation(bool value)
        {
            if (spacemouse != IntPtr.Zero)
            {
                SetTranslationOn(spacemouse, value);
            }
        }

        [Obsolete("Use EnableTranslation instead")]
        public void SetTranslationOn(bool value)
        {
            EnableTranslation(value);
        }

        public void EnableRotation(bool value)
        {
            if (spacemouse != IntPtr.Zero)
            {
                SetRotationOn(spacemouse, value);
            }
        }

        [Obsolete("Use EnableRotation instead")]
        public void SetRotationOn(bool value)
        {
            EnableRotation(value);
        }

        /// <summary>
        /// Clearing the handle makes repeated calls do nothing and lets the shared counter drop
        /// only once per handle.
        /// </summary>
        public void Dispose()
        {
            if (spacemouse != IntPtr.Zero)
            {
                DestroySpacemouse(spacemouse);
                --numSpacemouse;
                spacemouse = IntPtr.Zero;
            }
        }

        #endregion
    }
}
