/*
 * Writes a fixed production CSV to a new temporary file and returns its path.
 */
using System.IO;

namespace Manager.Tests
{
    /// <summary>
    /// A small production database CSV in a temporary file: MUI 1001 to program, 1002 verified, 1003 unusable, 1004 to program.
    /// </summary>
    public static class ProductionDatabase
    {
        public const string KEY = "00112233445566778899AABBCCDDEEFF00112233445566778899AABBCCDDEEFF";
        public const string IV = "0102030405060708090A0B0C0D0E0F10";

        public static string Write()
        {
            // A random file name keeps each call's file apart from those of earlier calls.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv");
            // One header and four rows of 15 columns; only the 1002 row fills unit serial, unit
            // date, firmware and locale, and State holds 0, 1 or -1 in the last column.
            File.WriteAllLines(path, new[]
            {
                "MUI,Batch,Hardware Serial,Hardware Date,PCB Version,Unit Serial,Unit Date,Notes,Firmware,Locale,Key,IV,Password,Customer,State",
                $"1001,B7,HW-1001,03/06/2024,1.02,,,,,,{KEY},{IV},{IV},ACME,0",
                $"1002,B7,HW-1002,04/06/2024,1.02,MP01002,17/06/2024,,3.24,0,{KEY},{IV},{IV},ACME,1",
                $"1003,B7,HW-1003,05/06/2024,1.02,,,,,,{KEY},{IV},{IV},ACME,-1",
                $"1004,B8,HW-1004,06/06/2024,1.03,,,,,,{KEY},{IV},{IV},ACME,0"
            });
            return path;
        }
    }
}
