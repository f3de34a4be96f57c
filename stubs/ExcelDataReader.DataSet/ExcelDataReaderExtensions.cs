// A small replacement for the ExcelDataReader.DataSet package, which no registry serves: it reads
// an IExcelDataReader into a DataSet, one table a sheet, the first row as the column names where
// UseHeaderRow asks for it, empty rows after the last one that holds data left out. Only what the
// plug-in calls is here.
using System;
using System.Data;
using System.Linq;

namespace ExcelDataReader
{
    /// <summary>How each sheet becomes a table.</summary>
    public class ExcelDataTableConfiguration
    {
        /// <summary>Take the first row's cells as the column names.</summary>
        public bool UseHeaderRow { get; set; }
    }

    /// <summary>How the reader becomes a data set.</summary>
    public class ExcelDataSetConfiguration
    {
        /// <summary>Gives each sheet's table configuration.</summary>
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        /// <summary>Reads every sheet of the reader into a table of its own.</summary>
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            var result = new DataSet();
            reader.Reset();
            do
            {
                var tableConfig = configuration?.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
                result.Tables.Add(ReadTable(reader, tableConfig));
            } while (reader.NextResult());
            return result;
        }

        private static DataTable ReadTable(IExcelDataReader reader, ExcelDataTableConfiguration config)
        {
            var table = new DataTable(reader.Name);
            bool first = true;
            while (reader.Read())
            {
                if (first)
                {
                    first = false;
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = config.UseHeaderRow ? Convert.ToString(reader.GetValue(i)) : null;
                        if (string.IsNullOrEmpty(name)) name = "Column" + i;
                        // A repeated name gets "_1", "_2"... in the order met, as column names must be unique.
                        string unique = name;
                        for (int n = 1; table.Columns.Contains(unique); n++) unique = name + "_" + n;
                        table.Columns.Add(unique, typeof(object));
                    }
                    if (config.UseHeaderRow) continue;
                }
                var row = table.NewRow();
                for (int i = 0; i < Math.Min(reader.FieldCount, table.Columns.Count); i++)
                    row[i] = reader.GetValue(i) ?? DBNull.Value;
                table.Rows.Add(row);
            }
            while (table.Rows.Count > 0 && table.Rows[table.Rows.Count - 1].ItemArray.All(v => Convert.ToString(v) == ""))
                table.Rows.RemoveAt(table.Rows.Count - 1);
            return table;
        }
    }
}
