using System;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace checksum
{
    public class OptionFile
    {
        // Create a look-up table 
        // Indexes[index].value
        // 256 possible values
        // 8 bits per indexed value
        uint[] Indexes;

        public OptionFile()
        {
            // Static declarations use:
            // Polynomial: 0x04c11db7
            // Shift: 1
            uint poly = 0xEDB88320;
            Indexes = new uint[256];

            uint memory = 0;

            // Each entry is the CRC-32 remainder of byte value i after eight bit shifts.
            // 0xEDB88320 is the bit-reversed form of 0x04C11DB7, so bits are processed least
            // significant first.
            for (int i = 0; i < Indexes.Length; ++i)
            {
                memory = (uint)i;

                for (int j = 8; j > 0; --j)
                    if ((memory & 1) == 1)
                        memory = (memory >> 1) ^ poly;
                    else
                        memory >>= 1;
                Indexes[i] = memory;
            }
        }

        private uint GetCRCValue(byte[] Buffer, int start)
        {
            // Standard CRC-32 runs from an all-ones start value to a final inversion at the
            // return. If start is at or past the end, the loop is skipped and the result is 0.
            uint value = 0xFFFFFFFF;
            for (int i = start; i < Buffer.Length; i++)
            {
                // The low byte of the running value, XORed with the next input byte, selects the
                // table entry.
                byte index = (byte)((value & 0xFF) ^ Buffer[i]);
                value = (value >> 8) ^ Indexes[index];
            }
            //clear memory
            Buffer = null;
            return ~value;
        }

        // Descrutor
        ~OptionFile()
        {
            Indexes = null;
            System.GC.Collect(System.GC.MaxGeneration);
        }

        /// <summary>
        /// Calculates the checksum of an Option File.
        /// </summary>
        /// <param name="data">Option File in byte format.</param>
        /// <param name="pes2010">Forces update space for PES2010</param>
        /// <returns>Byte[] CRC checksum from BitConverter.GetBytes</returns>
        public byte[] GetChecksum(ref byte[] data, bool pes2010)
        {
            byte[] buffer = new byte[4];

            //set the number at CRC area to 0x00000000 for calculation
            if (pes2010)    // For PES 2010
            {
                // The stored CRC field lies 8 bytes inside the checksummed range, so it is zeroed
                // first to make the result independent of its old value. This changes the caller's
                // array, and data must be at least 0x18C bytes long.
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, data, 0x188, Marshal.SizeOf(typeof(int)));
                Buffer.BlockCopy(BitConverter.GetBytes(this.GetCRCValue(data, 0x180)), 0, buffer, 0, buffer.Length);
            }
            else // For PES 2008 and 2009
            {
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, data, 0x108, Marshal.SizeOf(typeof(int)));
                Buffer.BlockCopy(BitConverter.GetBytes(this.GetCRCValue(data, 0x100)), 0, buffer, 0, buffer.Length);
            }
            return buffer;
        }

        /// <summary>
        /// Saves the checksum to the Option File.
        /// </summary>
        /// <param name="data">Option File in byte format.</param>
        /// <param name="path">Valid path (including file) where save the Option File</param>
        /// <param name="pes2010">Forces update space for PES2010</param>
        public bool SaveOF(ref byte[] data, string path, bool pes2010)
        {
            try
            {
                // FileMode.Create truncates any existing file at path.
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    //set the number at CRC area to 0x00000000 for calculation
                    if (pes2010)    // For PES 2010
                    {
                        Buffer.BlockCopy(BitConverter.GetBytes(0), 0, data, 0x188, Marshal.SizeOf(typeof(int)));
                        // Zeroing, computing and writing back must happen in this order. The bytes
                        // are written in machine byte order.
                        Buffer.BlockCopy(BitConverter.GetBytes(this.GetCRCValue(data, 0x180)), 0, data, 0x188, Marshal.SizeOf(typeof(int)));
                    }
                    else // For PES 2008 and 2009
                    {
                        Buffer.BlockCopy(BitConverter.GetBytes(0), 0, data, 0x108, Marshal.SizeOf(typeof(int)));
                        Buffer.BlockCopy(BitConverter.GetBytes(this.GetCRCValue(data, 0x100)), 0, data, 0x108, Marshal.SizeOf(typeof(int)));
                    }

                    // using the OutputStream
                    using (BinaryWriter writer = new BinaryWriter(fs))
                    {
                        writer.Write(data, 0, data.Length);
                        writer.Flush();
                        writer.BaseStream.Dispose();
                        writer.Close();
                    }
                    fs.Dispose();
                    data = null;
                    path = null;
                }

                return true;
            }
            catch (IOException)
            {
                // Only IOException is caught here; other exceptions reach the caller.
                MessageBox.Show("File IO Exception thrown.\n"
                    + "This problem is mostly caused by an opened file.\n"
                    + "Make sure that the file " + path.Substring(path.LastIndexOf('\\') + 1) + " is not opened\n"
                    + "by any other application.", " Error writing the file!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
    }
}
