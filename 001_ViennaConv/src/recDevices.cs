using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ViennaConv
{
    /// <summary>
    /// recDevices lists the names of the audio capture devices, as the winmm wave-in API reports
    /// them.
    /// </summary>
    public class recDevices
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct WAVEINCAPS
        {
            public short wMid;
            public short wPid;
            public int vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public uint dwFormats;
            public short wChannels;
            public short wReserved1;
        }

        [DllImport("winmm.dll")]
        private static extern int waveInGetNumDevs();

        [DllImport("winmm.dll", CharSet = CharSet.Auto)]
        private static extern int waveInGetDevCaps(IntPtr uDeviceID, ref WAVEINCAPS pwic, int cbwic);

        private readonly List<string> names = new List<string>();

        public recDevices()
        {
            int count = waveInGetNumDevs();
            for (int index = 0; index < count; index++)
            {
                WAVEINCAPS caps = new WAVEINCAPS();
                // 0 is MMSYSERR_NOERROR. A device that does not answer is left out.
                if (waveInGetDevCaps((IntPtr)index, ref caps, Marshal.SizeOf(typeof(WAVEINCAPS))) == 0)
                {
                    names.Add(caps.szPname);
                }
            }
        }

        public int Count
        {
            get { return names.Count; }
        }

        public string this[int index]
        {
            get { return names[index]; }
        }
    }
}
