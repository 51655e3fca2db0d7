// Stand-in for the tax-return file reader, which cannot be had: it reads a plain text file, one
// value a line: field id, owner (Taxpayer or Spouse), tax year and value, separated by tabs.
using System;
using System.Collections.Generic;
using System.IO;

namespace TurboTaxImport
{
    public class TurboTaxImportManager
    {
        private const string NameFieldId = "151";

        private readonly string file;

        private List<TurboTaxImportedData> data = new List<TurboTaxImportedData>();

        /// <summary>
        /// The export definition file names what the real reader exports; this stand-in exports
        /// every line.
        /// </summary>
        public TurboTaxImportManager(string file, string ttaxExpDatFile)
        {
            this.file = file;
        }

        /// <summary>
        /// Reads the file: 0 when it was read, 1 when it is missing or a line is malformed.
        /// </summary>
        public int Initialize()
        {
            try
            {
                var read = new List<TurboTaxImportedData>();
                foreach (var line in File.ReadAllLines(file))
                {
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }

                    var fields = line.Split(new[] { '\t' }, 4);
                    read.Add(new TurboTaxImportedData
                    {
                        FieldID = fields[0],
                        Owner = (Owner)Enum.Parse(typeof(Owner), fields[1], true),
                        Year = int.Parse(fields[2]),
                        Value = fields[3]
                    });
                }
                data = read;
                return 0;
            }
            catch (Exception ex) when (ex is IOException || ex is FormatException || ex is ArgumentException ||
                                       ex is IndexOutOfRangeException || ex is UnauthorizedAccessException)
            {
                return 1;
            }
        }

        public List<TurboTaxImportedData> GetTaxPayersName()
        {
            return data.FindAll(x => x.FieldID == NameFieldId);
        }

        public List<TurboTaxImportedData> ImportData()
        {
            return new List<TurboTaxImportedData>(data);
        }
    }
}
