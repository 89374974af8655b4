using System;
using System.IO;

namespace Intel.SSR.Formats.Csv
{
    /// <summary>
    /// Reads a comma separated file one record at a time; the whole file is read when the reader
    /// is created, so nothing is left open.
    /// </summary>
    public class CsvReader
    {
        #region Class data

        private readonly String[] lines;
        private int currentLine = -1;

        #endregion

        #region Constructors

        /// <summary>
        /// Reads all the lines of the given CSV file
        /// </summary>
        /// <param name="path">path of the .CSV file</param>
        public CsvReader(String path)
        {
            lines = File.ReadAllLines(path);
        }

        #endregion

        #region Properties

        // the fields of the current record
        public String[] Fields { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Moves to the next record and splits it on ','
        /// </summary>
        /// <returns>false after the last record</returns>
        public bool ReadNextRecord()
        {
            if (currentLine + 1 >= lines.Length)
            {
                return false;
            }
            ++currentLine;
            Fields = lines[currentLine].Split(',');
            return true;
        }

        #endregion
    }
}
