using System.IO;

namespace RensaLix
{
    /// <summary>
    /// Tells from a DLL's or exe's PE header whether it is built for 64-bit (x64 or IA-64), so
    /// that Updates installs the matching build.
    /// </summary>
    static class architecture
    {
        public static bool UnmanagedDllIs64Bit(string dllPath)
        {
            using (BinaryReader reader = new BinaryReader(new FileStream(dllPath, FileMode.Open, FileAccess.Read)))
            {
                reader.BaseStream.Seek(0x3C, SeekOrigin.Begin);
                reader.BaseStream.Seek(reader.ReadInt32() + 4, SeekOrigin.Begin);
                ushort machine = reader.ReadUInt16();
                return machine == 0x8664 || machine == 0x200;
            }
        }
    }
}
