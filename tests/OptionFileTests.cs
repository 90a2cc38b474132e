/*
 * Checks OptionFile against fixed data: GetChecksum must equal the zlib CRC32 of the bytes from
 * 0x100 (0x180 with pes2010) onward with the four bytes at 0x108 (0x188) zeroed, and SaveOF must
 * write that value there or show an error and return false.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace checksum
{
    public class OptionFileTests
    {
        // 0x400 bytes, byte i = i * 31 + 7
        static byte[] MakeData()
        {
            byte[] data = new byte[0x400];
            // The cast keeps the low byte, so i = 9 gives 286, stored as 30, matching the & 0xFF
            // in the Python expression.
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i * 31 + 7);
            return data;
        }

        // Expected values from python3:
        //   d = bytearray((i*31+7) & 0xFF for i in range(0x400)); d[field:field+4] = bytes(4)
        //   zlib.crc32(bytes(d[start:]))  with (field, start) = (0x108, 0x100) and (0x188, 0x180)
        [Theory]
        [InlineData(false, 0x108, 0x68B7150Fu)]
        [InlineData(true, 0x188, 0x5604103Au)]
        public void GetChecksumIsCrc32OfTheSummedRangeWithTheFieldZeroed(bool pes2010, int field, uint expected)
        {
            byte[] data = MakeData();
            // GetBytes uses machine byte order, so the expected uint is compared as the same four
            // bytes the checksum holds.
            Assert.Equal(BitConverter.GetBytes(expected), new OptionFile().GetChecksum(ref data, pes2010));

            // bytes before the summed range and an old value in the field do not count
            data = MakeData();
            data[0] ^= 0xFF;
            data[field] ^= 0xFF;
            Assert.Equal(BitConverter.GetBytes(expected), new OptionFile().GetChecksum(ref data, pes2010));
        }

        [Theory]
        [InlineData(false, 0x108, 0x68B7150Fu)]
        [InlineData(true, 0x188, 0x5604103Au)]
        public void SaveOFWritesTheFileWithTheChecksumInItsField(bool pes2010, int field, uint expected)
        {
            string path = Path.GetTempFileName();
            byte[] data = MakeData();
            Assert.True(new OptionFile().SaveOF(ref data, path, pes2010));

            byte[] wanted = MakeData();
            Buffer.BlockCopy(BitConverter.GetBytes(expected), 0, wanted, field, 4);
            Assert.Equal(wanted, File.ReadAllBytes(path));
            File.Delete(path);
        }

        [Fact]
        public void SaveOFToAMissingFolderShowsTheErrorBoxAndReturnsFalse()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "out.bin");
            string shown = null;
            // A Forms timer ticks only while a message loop runs, such as a modal dialog's, so
            // each tick can record and close the open forms and let SaveOF return.
            Timer timer = new Timer { Interval = 500 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    shown += form.Text;
                    form.Close();
                }
            };
            timer.Start();

            byte[] data = MakeData();
            Assert.False(new OptionFile().SaveOF(ref data, path, false));
            timer.Stop();
            // The titles of all closed forms are concatenated, so exactly one form with this title
            // must appear.
            Assert.Equal(" Error writing the file!", shown);
        }
    }
}
