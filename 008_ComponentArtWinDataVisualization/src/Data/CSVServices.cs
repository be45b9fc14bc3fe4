/*
 * Static helpers that turn CSV text into typed rows in three steps. ReadRawCSVData splits the
 * header and data lines into string arrays, DetectTypesInCSV picks double, DateTime, bool or
 * string for each column by majority, and CreateTableRows converts every cell to its column's
 * type, using a per-type default where a cell is empty or fails to parse. Line splitting uses a
 * regular expression that ignores commas inside double quotes and then strips one pair of
 * enclosing quotes. Numbers, dates and booleans are recognized with the framework's TryParse
 * methods under the current culture.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    
    /// <summary>
    /// A helper class containing services that relate to handling comma-separated-value information.
    /// </summary>
    public static class CSVServices 
    {    
        /// <summary>
        /// Reads header row and data rows from a CSV TextReader instance.
        /// <para> 
        /// It reads the first row and strips structural characters such as comma, trim, and quotation.
        /// It reads the remaining rows. 
        /// </para>
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static Tuple<string[],List<string[]>> ReadRawCSVData(TextReader reader) 
        {
            /* 1. Read header row (header row must be the first row)
             * - Header row must specify the column headers (field names)
             * - Header must be separated by comma with optional whitespace ("," or ", " or " ," or " , " or ..). 
             *   Whitespaces are stripped and quatations are removed.
             */
            string headerRow = reader.ReadLine();
            // An empty reader gives a null header line, which the regular expression split rejects
            // with an exception.
            var fieldNames = GetFieldNamesFromFirstLine(headerRow);
                 
            /* 2. Read remaining rows 
             */
            List<string[]> rawRows = new List<string[]>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Blank lines and lines made only of commas come back as null and are skipped.
                string[] values = CSVServices.SplitCSVLine(line.Trim());
                // With a three-field header, the line "1,2" is dropped while "1,2,3,4" is kept;
                // later steps read only the first three values of each row.
                if (values != null && values.Length >= fieldNames.Length) // must have at least as many values as specified in the header row                        
                {
                    rawRows.Add(values);
                }
            } 

            return new Tuple<string[], List<string[]>>(fieldNames, rawRows);
        }

        /// <summary>
        /// Detects types of values in each column of the given raw rows of data.
        /// </summary>
        /// <param name="rawData">Collection of string[] values.</param>
        /// <param name="fieldCount">The number of columns in the raw data.</param>
        /// <returns>Types of values of each column.</returns>
        public static Type[] DetectTypesInCSV(List<string[]> rawData, int fieldCount)
        {
            // A type wins only when more than 80% of a column's non-empty cells parse as it;
            // exactly 80% is not enough.
            double reqiredConfidenceLevel=0.8;            
            Type[] types = new Type[fieldCount];

            // count the occurances of different values for each 
            Type[] detectableTypes = new Type[] { typeof(double), typeof(DateTime), typeof(bool) };
            // The first index follows the order of detectableTypes, the second the column.
            int[,] valueCounts = new int[detectableTypes.Length, fieldCount];

            // count the occurances of non-empty string values
            int[] valueCountsInAString = new int[fieldCount];
            for (int i = 0; i < fieldCount; i++)
                valueCountsInAString[i] = 0;
                        
            foreach (var row in rawData)
            {
                for (int i = 0; i < fieldCount; i++)
                {
                    // Indexing is in range because ReadRawCSVData keeps only rows with at least
                    // fieldCount values; other callers must keep that precondition.
                    var value = row[i];
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Empty cells count toward neither the total nor any type, so they do not
                        // lower a column's confidence.
                        valueCountsInAString[i]++;

                        // increase counts where it can be successfully converted 
                        if (double.TryParse(value, out _))
                            valueCounts[0, i]++;
                        // The three checks are independent, so one cell may count toward more than
                        // one type.
                        if (DateTime.TryParse(value, out _))
                            valueCounts[1, i]++;
                        if (bool.TryParse(value, out _))
                            valueCounts[2,i]++;
                    }
                }
            }

            // detect types
            for (int i = 0; i < fieldCount; i++)
            {
                int max = 0;
                
                Type bestType= null;
                // The comparison is strict, so on equal counts the earlier type wins: double
                // before DateTime before bool.
                for (int j = 0; j < detectableTypes.Length; j++)
                {
                    if (valueCounts[j,i] > max) 
                    {
                        max = valueCounts[j, i];
                        bestType = detectableTypes[j];
                    }
                }

                // With 10 non-empty cells, 9 doubles give 0.9 and the column becomes double, while
                // 8 give exactly 0.8 and it stays string; a column with no non-empty cells is
                // always string.
                if (valueCountsInAString[i] > 0 && (max / (double)valueCountsInAString[i] ) > reqiredConfidenceLevel)
                {
                   types[i] = bestType;                   
                }
                else
                {
                   types[i] = typeof(string);
                }
            }

            return types;
            
        }
        
        /// <summary>
        /// Creates .NET objects from raw data by converting according to given .NET types information.
        /// </summary>
        /// <param name="rawData">The collection of rows where each row is an array of strings.</param>
        /// <param name="types">An array of types where <see cref="types.Length"/> provides the column count of the table.</param>
        /// <returns></returns>
        public static Collection<object[]> CreateTableRows(List<string[]> rawData, Type[] types)
        {
            var table = new Collection<object[]>();

            /* Create default values */
            object[] defaultValues = new object[types.Length];
              for (int i = 0; i < types.Length;i++)
                {
                    // These defaults fill empty cells and cells that fail to parse; for DateTime
                    // the default is DateTime.MinValue.
                    if (types[i] == typeof(double))
                        defaultValues[i] = 0.0;
                    else if (types[i] == typeof(DateTime))
                        defaultValues[i] = default(DateTime);
                    else if (types[i] == typeof(bool))
                        defaultValues[i] = false;
                    else if (types[i] == typeof(string))
                        defaultValues[i] = string.Empty;
                    else 
                        defaultValues[i] = null;
                }
              
            /* Create: fill the values inside table
            */
            foreach (var rawRow in rawData)
            {
                // The row length follows the type count, not the raw row, so any extra raw values
                // are dropped.
                var row = new Object[types.Length];

                for (int i = 0; i < types.Length; i++)
                {
                    var value = rawRow[i];

                    // the first check 
                    if (string.IsNullOrEmpty(value))
                    {
                        // An empty cell takes the column default, e.g. an empty cell in a bool
                        // column becomes false.
                        row[i] = defaultValues[i];
                    }
                    // try  double, date, bool, and string types respectively.
                    else if (    (types[i] == typeof(double)) 
                              && (double.TryParse(value, out double parsedDoubleValue))
                        )
                    {
                        row[i] = parsedDoubleValue;
                    }
                    else if(    (types[i] == typeof(DateTime))
                             && (DateTime.TryParse(value, out DateTime parsedDateValue))
                        )
                    {
                        row[i] = parsedDateValue;
                    }
                    else if ( (types[i] == typeof(bool)) 
                             && (bool.TryParse(value, out bool parsedBoolValue))
                        )
                    {
                        row[i] = parsedBoolValue;
                    }
                    else if (types[i] == typeof(string))
                    {
                        // A string column keeps the cell text as it was after quote stripping.
                        row[i] = value; // use the string value as is!
                    }
                    else
                    {
                        // Reached when a non-empty cell does not parse as its column's type, e.g.
                        // "n/a" in a double column; the detection threshold allows up to 20% of
                        // such cells.
                        row[i] = defaultValues[i];
                    }
                }

                table.Add(row);
            }

            return table;
        }

        #region Private Methods

        /// <summary>
        /// Splits to array and strip tags, whitespaces, and quotation symbols.
        /// </summary>
        private static string[] GetFieldNamesFromFirstLine(string firstLine)
        {
            // A header whose cells are all empty makes SplitCSVLine return null, and the loop
            // below then throws.
            var fieldNames = SplitCSVLine(firstLine);
                        
            // E.g. the header "Price ($)" becomes "Price  _" once the replacements and the trim
            // are applied.
            for (int i = 0; i < fieldNames.Length; i++)
                fieldNames[i] = fieldNames[i].Replace('$', '_').Replace("(", " ").Replace(")", " ").Replace(".", "_").Trim();
         
            return fieldNames;
        }
                        
        /// <summary> 
        /// Split a CSV line into its values.
        /// </summary>
        /// <param name="line"> String containing a CSV line.</param>
        /// <returns> String array containing the values.</returns>
        /// <remarks> 
        /// LimitationSplit using Regex: ignore commas embedded within quotes.
        /// If quotes are placed inside a quoted string they must be placed in pairs (i.e., double-double-qoutes, '""').
        /// </remarks>
        private static string[] SplitCSVLine(string line)
        {
            //split the items by the comma but not commas within " "    
            var values = Regex.Split(line, @"(?x)            # enable comments and ignore spaces
\s*,\s*                 # match a comma possibly enclosed by spaces
(?=                     # start positive look ahead
(?:[^""]*""[^""]*"")*   #  match an even number of double quotes with zero or more non-quotes before, or in between
[^""]*                  #  match zero or more non-quotes
$                       #  match the end of the line
)                       # stop positive look ahead", RegexOptions.Singleline);

            // remove quotes
            for (int i = 0; i < values.Length; i++)
            {
                // The split above cuts at a comma, with any surrounding whitespace, only when an
                // even number of quotes follows it, meaning the comma is outside a quoted section;
                // e.g. a, "b,c" ,d gives a, "b,c" and d.
                if (!string.IsNullOrEmpty(values[i]))
                {
                    var strippedString = values[i].Trim();
                    // The length check keeps a lone quote character from being treated as both
                    // opening and closing quote; doubled quotes inside the value are left as they
                    // are.
                    if (strippedString.StartsWith("\"") && strippedString.EndsWith("\"") && strippedString.Length > 1)
                    {
                        //remove 
                        strippedString = strippedString.Substring(1, strippedString.Length - 2);
                        values[i] = strippedString;
                    }
                }
            }

            // if there are not values, return null.
            foreach (var v in values)
            {
                // The caller treats null as a line with no data.
                if (!string.IsNullOrEmpty(v))
                {
                    return values;
                }
            }

            return null;
        }
        #endregion

    }
}
