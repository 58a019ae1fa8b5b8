using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.VisualBasic.FileIO;

namespace Manager.Models
{
    /// <summary>
    /// The production database: a CSV file, its first line a header, one row per Mainstream Unique Identifier (MUI). <br/>
    /// Columns: 0 MUI, 2 hardware serial number, 3 hardware manufacture date, 4 hardware (PCB) version, 5 unit serial number,
    /// 6 unit manufacture date, 8 firmware version, 9 device locale, 10 encryption key, 11 initialisation vector,
    /// 12 unencrypted password (10 to 12 in hex), 14 state (-1 unusable, 0 to program, 1 verified). <br/>
    /// </summary>
    public class Database
    {
        private const int COLUMNS = 15;
        private const string DATE_FORMAT = "dd/MM/yyyy";
        private string _path;
        private string[] _header;

        /// <summary>
        /// The rows by MUI: MUI and state as int, the dates as DateTime, the other columns as text.
        /// </summary>
        public Dictionary<int, dynamic[]> product_db = new Dictionary<int, dynamic[]>();

        /// <summary>
        /// Reads the database from <paramref name="a_path"/>.
        /// </summary>
        /// <returns>0 when loaded, 1 when the file is missing, 2 when it cannot be read; product_db is empty then.</returns>
        public int Load(string a_path)
        {
            product_db = new Dictionary<int, dynamic[]>();

            if (!System.IO.File.Exists(a_path))
            {
                return 1;
            }

            try
            {
                using (TextFieldParser parser = new TextFieldParser(a_path))
                {
                    parser.SetDelimiters(",");
                    _header = parser.ReadFields();
                    while (!parser.EndOfData)
                    {
                        string[] fields = parser.ReadFields();
                        dynamic[] row = new dynamic[COLUMNS];
                        for (int i = 0; i < COLUMNS; i++)
                        {
                            string field = i < fields.Length ? fields[i] : "";
                            row[i] = i switch
                            {
                                0 or 14 => int.Parse(field),
                                3 or 6 when field != "" => DateTime.ParseExact(field, DATE_FORMAT, CultureInfo.InvariantCulture),
                                _ => field
                            };
                        }
                        product_db[(int)row[0]] = row;
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is MalformedLineException || e is System.IO.IOException)
            {
                product_db = new Dictionary<int, dynamic[]>();
                return 2;
            }

            _path = a_path;
            return 0;
        }

        /// <summary>
        /// Writes the header and rows back to the file they were loaded from, in the same format.
        /// </summary>
        public bool Write()
        {
            try
            {
                List<string> lines = new List<string> { string.Join(",", _header) };
                foreach (dynamic[] row in product_db.Values)
                {
                    lines.Add(string.Join(",", row.Select(a_field => a_field is DateTime date
                        ? date.ToString(DATE_FORMAT, CultureInfo.InvariantCulture)
                        : Convert.ToString(a_field, CultureInfo.InvariantCulture))));
                }
                System.IO.File.WriteAllLines(_path, lines);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Exception: {0}", e));
                return false;
            }
            return true;
        }
    }
}
