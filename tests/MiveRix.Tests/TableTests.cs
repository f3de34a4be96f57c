using System.IO;
using Grasshopper.Kernel;
using PluginTest.Utils;
using Xunit;

namespace MiveRix.Tests
{
    public class TableTests
    {
        [Fact]
        public void CsvImport_LoadsOnClick_IntoTablePreview()
        {
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "name,area", "park,120", "school,80" });
            var doc = new GH_Document();
            var import = doc.Add<CSV_Import>();
            var preview = doc.Add<Table_Preview>();
            import.Set("File", file);
            preview.Wire("Head", import, "Head");
            preview.Wire("Data", import, "Data");

            doc.NewSolution(false);
            Assert.Equal(new object[] { "Click Import button to import CSV" }, import.Items("Head"));

            import.Click();
            Assert.Equal(new object[] { "name", "area" }, import.Items("Head"));
            Assert.Equal(3, import.Out("Data").VolatileData.PathCount);
            var nl = System.Environment.NewLine;
            Assert.Equal("name    area  " + nl + "______________" + nl + "park    120   " + nl + "school  80    " + nl,
                preview.Items<string>("Prev")[0]);
        }
    }
}
