/*
 * Reads the input file, prints its checksum as eight hex digits, then saves it to the output path;
 * exit code 0 means the save succeeded.
 */
using System;
using System.IO;

namespace checksum
{
    class Program
    {
        // example.exe IN OUT [pes2010]
        static int Main(string[] args)
        {
            bool pes2010 = args.Length > 2 && args[2] == "pes2010";
            byte[] data = File.ReadAllBytes(args[0]);
            OptionFile optionFile = new OptionFile();

            Console.WriteLine("Checksum: 0x" + BitConverter.ToUInt32(optionFile.GetChecksum(ref data, pes2010), 0).ToString("X8"));
            return optionFile.SaveOF(ref data, args[1], pes2010) ? 0 : 1;
        }
    }
}
