/*
 * Tests the table components: CSV and Excel import and export, the text preview, column removal
 * and addition, pivoting, list matching and interval classes. Tables travel as a header list plus
 * a data tree with one branch per row. The file components do nothing until Harness.Click presses
 * their button; the press serves the next solve alone, and a later full solve returns them to
 * their prompts. Tree renders an output tree as one string so a whole tree compares in one
 * assertion, and files go to the temp folder under unique names.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using PluginTest.Utility;
using PluginTest.Utils;
using Rhino.Geometry;
using Xunit;

namespace MiveRix.Tests
{
    public class TableTests
    {
        /// <summary>
        /// The preview ends each line with Environment.NewLine, so the expected text is built with
        /// it rather than a fixed line break.
        /// </summary>
        private static readonly string NL = Environment.NewLine;

        /// <summary>An output tree as "{path}:item,item|{path}:item".</summary>
        private static string Tree(GH_Component c, string nick)
        {
            var data = c.Out(nick).VolatileData;
            // Paths print in braces and items by ToString, so rows {0} and {1} holding 1,3 and 4,6
            // read "{0}:1,3|{1}:4,6"; an empty text item leaves nothing between its commas.
            return string.Join("|", data.Paths.Select(p => p + ":" + string.Join(",", data.get_Branch(p).Cast<object>())));
        }

        private static string TempCsv(params string[] lines)
        {
            // GetTempFileName creates an empty file with a unique name, which WriteAllLines then
            // overwrites.
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, lines);
            return file;
        }

        [Fact]
        public void CsvImport_LoadsOnClick_IntoTablePreview()
        {
            var file = TempCsv("name,area", "park,120", "school,80");
            var doc = new GH_Document();
            var import = doc.Add<CSV_Import>();
            var preview = doc.Add<Table_Preview>();
            import.Set("File", file);
            preview.Wire("Head", import, "Head");
            preview.Wire("Data", import, "Data");

            doc.NewSolution(false);
            // A solve alone reads nothing; Head carries only the prompt until the button is
            // pressed.
            Assert.Equal(new object[] { "Click Import button to import CSV" }, import.Items("Head"));

            import.Click();
            Assert.Equal(new object[] { "name", "area" }, import.Items("Head"));
            // The header row stays in Data as the first branch, so two data rows make three
            // branches.
            Assert.Equal(3, import.Out("Data").VolatileData.PathCount);
            // Each column is padded to its widest cell plus two spaces: "school" 6 + 2 = 8 and
            // "area" 4 + 2 = 6, so the underline spans 8 + 6 = 14; the header branch in Data is
            // not printed twice.
            Assert.Equal("name    area  " + NL + "______________" + NL + "park    120   " + NL + "school  80    " + NL,
                preview.Items<string>("Prev")[0]);
        }

        [Fact]
        public void CsvImport_FeedsColumnRemoveAndPivot_InOneDocument()
        {
            var file = TempCsv("parcel,use,area", "P1,park,120", "P2,school,80", "P3,park,45");
            var doc = new GH_Document();
            var import = doc.Add<CSV_Import>();
            var preview = doc.Add<Table_Preview>();
            var remove = doc.Add<Column_Remove>();
            var pivot = doc.Add<Pivot_by_Header>();
            import.Set("File", file);
            foreach (var c in new GH_Component[] { preview, remove })
            {
                c.Wire("Head", import, "Head");
                c.Wire("Data", import, "Data");
            }
            // Rh names the column to drop.
            remove.Set("Rh", "use");
            pivot.Wire("Data", import, "Data");
            pivot.Set("Pivot", "use");
            pivot.Set("Val", "area");
            pivot.Set("Head", true);

            doc.NewSolution(false);
            import.Click();

            // Dropping "use" leaves parcel and area, in their original order.
            Assert.Equal(new object[] { "parcel", "area" }, remove.Items("Uh"));
            // The header row in Data loses the column too, so it stays aligned with Uh.
            Assert.Equal("{0}:parcel,area|{1}:P1,120|{2}:P2,80|{3}:P3,45", Tree(remove, "Ud"));
            // Area values are grouped by use in first-seen order, park getting 120 and 45 and
            // school 80; Head = true leaves out the header row's own group.
            Assert.Equal("{0}:120,45|{1}:80", Tree(pivot, "Group"));
            // The preview still shows all three columns, since it is wired to the import, not to
            // the removal.
            Assert.StartsWith("parcel  use     area  " + NL, preview.Items<string>("Prev")[0]);
        }

        [Fact]
        public void CsvExport_WritesHeadersAndOneLinePerBranch_OnClick()
        {
            // A new GUID name, so no earlier file of that name is expected.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            var doc = new GH_Document();
            var export = doc.Add<CSV_Export>();
            export.Set("Head", "name", "area");
            export.SetTree("Data", (new GH_Path(0), new object[] { "park", 120.0 }), (new GH_Path(1), new object[] { "school", "80" }));
            export.Set("File", file);

            doc.NewSolution(false);
            Assert.Equal(new object[] { "Click Export button to generate CSV" }, export.Items("Stat"));
            // The solve alone writes nothing.
            Assert.False(File.Exists(file));

            export.Click();
            // 120.0 is written as 120, and each data branch becomes one line after the header
            // line.
            Assert.Equal(new[] { "name,area", "park,120", "school,80" }, File.ReadAllLines(file));
            Assert.Equal(new object[] { "CSV exported successfully to: " + file }, export.Items("Stat"));
        }

        [Fact]
        public void FileJobs_ReportBadPaths_AfterTheClick()
        {
            var doc = new GH_Document();
            var csvOut = doc.Add<CSV_Export>();
            var xlsOut = doc.Add<XLS_Export>();
            foreach (var c in new GH_Component[] { csvOut, xlsOut })
            {
                c.Set("Head", "a");
                c.Set("Data", "1");
                // An empty path for both exporters; the importers get names of files that are not
                // there.
                c.Set("File", "");
            }
            var csvIn = doc.Add<CSV_Import>();
            var xlsIn = doc.Add<XLS_Import>();
            csvIn.Set("File", "no such file.csv");
            xlsIn.Set("File", "no such file.xlsx");
            doc.NewSolution(false);

            csvOut.Click();
            xlsOut.Click();
            csvIn.Click();
            xlsIn.Click();
            // The messages differ by component, down to a trailing period, so each is checked
            // exactly.
            Assert.Equal(new[] { "Invalid file path" }, csvOut.Errors());
            Assert.Equal(new object[] { "Error: Invalid file path" }, csvOut.Items("Stat"));
            Assert.Equal(new[] { "Invalid file path" }, xlsOut.Errors());
            Assert.Equal(new[] { "Invalid file path." }, csvIn.Errors());
            Assert.Equal(new[] { "File path is invalid or file not found." }, xlsIn.Errors());
            // A failed import leaves Data with no items.
            Assert.Empty(csvIn.Items("Data"));
        }

        [Fact]
        public void XlsExport_WritesSheetExport_AppendingXlsx()
        {
            // No extension is given; the status and the file opened below show ".xlsx" appended.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var doc = new GH_Document();
            var export = doc.Add<XLS_Export>();
            export.Set("Head", "name", "area");
            export.SetTree("Data", (new GH_Path(0), new object[] { "park", "120" }), (new GH_Path(1), new object[] { "school", "80" }));
            export.Set("File", file);
            doc.NewSolution(false);
            export.Click();

            Assert.Equal(new object[] { "Excel exported successfully to: " + file + ".xlsx" }, export.Items("Stat"));
            using var book = new XLWorkbook(file + ".xlsx");
            var sheet = book.Worksheets.Single();
            // The single sheet is named Export.
            Assert.Equal("Export", sheet.Name);
            // Reads rows 1 to 3 of the first two columns as text, to compare with the CSV form.
            var cells = Enumerable.Range(1, 3).Select(r => sheet.Cell(r, 1).GetString() + "," + sheet.Cell(r, 2).GetString());
            Assert.Equal(new[] { "name,area", "park,120", "school,80" }, cells);
        }

        [Fact]
        public void XlsImport_ReadsFirstSheet_HeaderRowAsHeaders_EmptyCellsAsEmptyText_UpToTheLastRowOfData()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using (var book = new XLWorkbook())
            {
                var first = book.Worksheets.Add("Parcels");
                first.Cell(1, 1).Value = "name";
                first.Cell(1, 2).Value = "area";
                first.Cell(1, 3).Value = "use";
                first.Cell(1, 4).Value = "name";
                // Three columns titled name, to check how repeats are renamed.
                first.Cell(1, 5).Value = "name";
                first.Cell(2, 1).Value = "P1";
                first.Cell(2, 2).Value = 120;
                first.Cell(2, 3).Value = "park";
                first.Cell(3, 1).Value = "P2";
                first.Cell(3, 3).Value = "school";
                // Row 4 is left empty between rows of data.
                first.Cell(5, 1).Value = "P3";
                // Row 6 has only a fill colour and no value.
                first.Cell(6, 2).Style.Fill.BackgroundColor = XLColor.Yellow;
                // A second sheet, which the import ignores because it reads the first.
                book.Worksheets.Add("Other").Cell(1, 1).Value = "other";
                book.SaveAs(file);
            }
            var doc = new GH_Document();
            var import = doc.Add<XLS_Import>();
            import.Set("File", file);
            doc.NewSolution(false);
            Assert.Equal(new object[] { "Click Import button to import CSV" }, import.Items("Head"));

            import.Click();
            // The second and third "name" become name_1 and name_2; the other titles stay as they
            // are.
            Assert.Equal(new object[] { "name", "area", "use", "name_1", "name_2" }, import.Items("Head"));
            // The empty row between two rows of data stays; the formatted empty row after them does not.
            Assert.Equal("{0}:P1,120,park,,|{1}:P2,,school,,|{2}:,,,,|{3}:P3,,,,", Tree(import, "Data"));
        }

        [Fact]
        public void Click_IsConsumedByOneSolve_AndOnlyExpiredObjectsRun()
        {
            var doc = new GH_Document();
            var import = doc.Add<CSV_Import>();
            var preview = doc.Add<Table_Preview>();
            var export = doc.Add<CSV_Export>();
            import.Set("File", TempCsv("a,b", "1,2"));
            preview.Wire("Head", import, "Head");
            preview.Wire("Data", import, "Data");
            export.Set("Head", "x");
            export.Set("Data", "y");
            // A writable temp path, so the export succeeds when clicked.
            export.Set("File", Path.GetTempFileName());
            doc.NewSolution(false);

            import.Click(0, -40); // on the body, above the button: no click
            // A press outside the button area changes nothing.
            Assert.Equal(new object[] { "Click Import button to import CSV" }, import.Items("Head"));
            import.Click();
            Assert.Equal(new object[] { "a", "b" }, import.Items("Head"));

            doc.NewSolution(false); // nothing expired: nothing runs again
            export.Click();         // expires the export alone
            // The import keeps its loaded headers, showing it did not run again.
            Assert.Equal(new object[] { "a", "b" }, import.Items("Head"));
            Assert.StartsWith("CSV exported", export.Items<string>("Stat")[0]);

            doc.NewSolution(true); // every object runs: the click was used up
            Assert.Equal(new object[] { "Click Import button to import CSV" }, import.Items("Head"));
            Assert.Equal(new object[] { "Click Export button to generate CSV" }, export.Items("Stat"));
            // With the import back at its prompt, the preview yields no text.
            Assert.Empty(preview.Items("Prev"));
        }

        [Fact]
        public void TablePreview_SkipsTheFirstBranchOnlyWhenItIsTheHeaderRow()
        {
            var doc = new GH_Document();
            var preview = doc.Add<Table_Preview>();
            preview.Set("Head", "a", "bb");
            preview.SetTree("Data", (new GH_Path(0), new object[] { "x", "1" }), (new GH_Path(1), new object[] { "yyy", "22" }));
            doc.NewSolution(false);
            // Columns pad to the widest cell plus two: yyy 3 + 2 = 5, bb and 22 2 + 2 = 4, so the
            // underline is 9.
            var expected = "a    bb  " + NL + "_________" + NL + "x    1   " + NL + "yyy  22  " + NL;
            Assert.Equal(expected, preview.Items<string>("Prev")[0]);

            // Now Data starts with a branch equal to Head, which is dropped, giving the same text.
            preview.SetTree("Data", (new GH_Path(0), new object[] { "a", "bb" }), (new GH_Path(1), new object[] { "x", "1" }),
                (new GH_Path(2), new object[] { "yyy", "22" }));
            doc.NewSolution(false);
            Assert.Equal(expected, preview.Items<string>("Prev")[0]);
        }

        [Fact]
        public void TablePreview_SizesTheCellsPastTheLastHeader()
        {
            var doc = new GH_Document();
            var preview = doc.Add<Table_Preview>();
            preview.Set("Head", "a");
            preview.SetTree("Data", (new GH_Path(0), new object[] { "x", "1" }), (new GH_Path(1), new object[] { "yyy", "22" }));
            doc.NewSolution(false);
            // With one header, only its column appears in the header line and the underline, 5
            // wide; the second data column is still padded, 2 + 2 = 4.
            Assert.Equal("a    " + NL + "_____" + NL + "x    1   " + NL + "yyy  22  " + NL, preview.Items<string>("Prev")[0]);
        }

        [Theory]
        [InlineData("b", "a,c", "{0}:1,3|{1}:4,6")]
        [InlineData("a|c", "b", "{0}:2|{1}:5")]        // several columns, removed from the right
        [InlineData("x|c", "a,b", "{0}:1,2|{1}:4,5")]  // an unknown header is warned about, skipped
        [InlineData("c|c", "a,b", "{0}:1,2|{1}:4,5")]  // a header named twice is removed once
        public void ColumnRemove_RemovesNamedColumns(string remove, string headers, string data)
        {
            var doc = new GH_Document();
            var c = doc.Add<Column_Remove>();
            c.Set("Head", "a", "b", "c");
            c.SetTree("Data", (new GH_Path(0), new object[] { "1", "2", "3" }), (new GH_Path(1), new object[] { "4", "5", "6" }));
            // Split on | so one case can name several headers.
            c.Set("Rh", remove.Split('|'));
            doc.NewSolution(false);

            Assert.Equal(headers, string.Join(",", c.Items("Uh")));
            Assert.Equal(data, Tree(c, "Ud"));
            // Only the case naming x warns, and with that single message.
            Assert.Equal(remove.StartsWith("x") ? new[] { "Header 'x not found" } : new string[0], c.Warnings());
        }

        [Fact]
        public void ColumnAdd_PairsBranchesByPosition_PaddingMissingRows()
        {
            var doc = new GH_Document();
            var c = doc.Add<Column_Add>();
            c.Set("Bh", "parcel");
            c.SetTree("Bd", (new GH_Path(0), new object[] { "P1" }), (new GH_Path(1), new object[] { "P2" }), (new GH_Path(2), new object[] { "P3" }));
            c.Set("Nh", "zone");
            // Nd's paths {0;1} and {0;2} differ from Bd's {0}, {1} and {2}; rows pair by branch
            // position, and the third row, with no partner, gets an empty cell.
            c.SetTree("Nd", (new GH_Path(0, 1), new object[] { "Z1" }), (new GH_Path(0, 2), new object[] { "Z2" }));
            doc.NewSolution(false);

            Assert.Equal(new object[] { "parcel", "zone" }, c.Items("Uh"));
            Assert.Equal("{0}:P1,Z1|{1}:P2,Z2|{2}:P3,", Tree(c, "Ud"));

            // Names the new column like an existing one.
            c.Set("Nh", "parcel"); // a header in both lists is kept for each column
            doc.NewSolution(false);
            Assert.Equal(new object[] { "parcel", "parcel" }, c.Items("Uh"));
        }

        [Theory]
        [InlineData(false, false, "{0}:parcel|{1}:P1,P3,P3|{2}:P2")] // the header row is a group too
        [InlineData(true, false, "{0}:P1,P3,P3|{1}:P2")]
        [InlineData(true, true, "{0}:P1,P3|{1}:P2")]
        public void PivotByHeader_GroupsByFirstSeenValue(bool removeHeader, bool removeDuplicates, string expected)
        {
            var doc = new GH_Document();
            var pivot = doc.Add<Pivot_by_Header>();
            // A header row, then P1 park, P2 school and P3 park twice; parcel values are grouped
            // by use.
            pivot.SetTree("Data", (new GH_Path(0), new object[] { "parcel", "use" }), (new GH_Path(1), new object[] { "P1", "park" }),
                (new GH_Path(2), new object[] { "P2", "school" }), (new GH_Path(3), new object[] { "P3", "park" }),
                (new GH_Path(4), new object[] { "P3", "park" }));
            pivot.Set("Pivot", "use");
            pivot.Set("Val", "parcel");
            pivot.Set("Head", removeHeader);
            pivot.Set("Dups", removeDuplicates);
            doc.NewSolution(false);

            // Groups keep the order in which their use first appears; without Head the header row
            // forms its own group holding parcel, and Dups drops the second P3.
            Assert.Equal(expected, Tree(pivot, "Group"));
        }

        [Fact]
        public void MatchList_FiltersText_OrPullsFromMatches()
        {
            var doc = new GH_Document();
            var c = doc.Add<Match_List>();
            c.SetTree("Text", (new GH_Path(0), new object[] { "park", "school" }), (new GH_Path(1), new object[] { "park" }));
            c.Set("Mask", "park", "road");
            doc.NewSolution(false);
            // Bool marks each text item found in Mask, branch by branch.
            Assert.Equal("{0}:True,False|{1}:True", Tree(c, "Bool"));
            // With no M the matched text itself is passed on, and an empty item takes the place of
            // each non-match.
            Assert.Equal("{0}:park,|{1}:park", Tree(c, "Matched Values"));

            // Given M, the items at the matching positions of M are passed instead: P1 for park,
            // nothing for school.
            c.SetTree("M", (new GH_Path(0), new object[] { "P1", "P2" }), (new GH_Path(1), new object[] { "P3" }));
            doc.NewSolution(false);
            Assert.Equal("{0}:P1,|{1}:P3", Tree(c, "Matched Values"));
        }

        [Fact]
        public void MatchListGeo_DispatchesMatchedGeometry_NullElsewhere()
        {
            var doc = new GH_Document();
            var c = doc.Add<Match_List_Geo>();
            c.Set("Text", "park", "road", "park");
            c.Set("Mask", "park");
            c.Set("M", new Point3d(1, 2, 0), new Point3d(3, 4, 0), new LineCurve(new Point3d(0, 0, 0), new Point3d(4, 0, 0)));
            doc.NewSolution(false);

            // Bool holds real booleans, not text.
            Assert.Equal(new object[] { true, false, true }, c.Items("Bool"));
            var matched = c.Items("Matched Values");
            Assert.Equal(new Point3d(1, 2, 0), matched[0]);
            // The unmatched middle item gives a null, keeping positions aligned.
            Assert.Null(matched[1]);
            Assert.Equal(new Point3d(4, 0, 0), ((Curve)matched[2]).PointAtEnd);
        }

        [Fact]
        public void MatchLists_PairBranchesByPath()
        {
            var doc = new GH_Document();
            var text = doc.Add<Match_List>();
            text.SetTree("Text", (new GH_Path(0), new object[] { "park", "park" }), (new GH_Path(1), new object[] { "park" }));
            text.Set("Mask", "park");
            // {0} is one item short, {1} has no partner: both give empty text.
            text.SetTree("M", (new GH_Path(0), new object[] { "P1" }), (new GH_Path(2), new object[] { "P3" }));
            var geo = doc.Add<Match_List_Geo>();
            geo.SetTree("Text", (new GH_Path(0), new object[] { "park" }), (new GH_Path(1), new object[] { "park" }));
            geo.Set("Mask", "park");
            geo.SetTree("M", (new GH_Path(1), new object[] { new Point3d(5, 6, 0) }), (new GH_Path(2), new object[] { new Point3d(7, 8, 0) }));
            doc.NewSolution(false);

            Assert.Equal("{0}:P1,|{1}:", Tree(text, "Matched Values"));
            // Text {0} has no M branch and gets null, {1} pairs with M's {1}, and M's {2} goes
            // unused.
            Assert.Equal(new object[] { null, new Point3d(5, 6, 0) }, geo.Items("Matched Values"));
        }

        [Fact]
        public void IntervalClassifier_SplitsTheRangeIntoEqualIntervals()
        {
            var doc = new GH_Document();
            var c = doc.Add<Interval_Classifier>();
            // The range comes from the list's min and max, 0 and 10; the count "4" is given as
            // text.
            c.Set("N", 2.5, 10.0, 0.0);
            c.Set("n", "4");
            doc.NewSolution(false);

            Assert.Equal(new object[] { 10.0 }, c.Items("Max"));
            Assert.Equal(new object[] { 0.0 }, c.Items("Min"));
            // (10 - 0) / 4 = 2.5 per interval, with labels to one decimal.
            Assert.Equal(new object[] { "0.0-2.5", "2.5-5.0", "5.0-7.5", "7.5-10.0" }, c.Items("I"));
        }

        [Fact]
        public void IntervalClassifier_RefusesFewerThanOneSegment()
        {
            var doc = new GH_Document();
            var c = doc.Add<Interval_Classifier>();
            c.Set("N", 1.0, 2.0);
            c.Set("n", 0);
            doc.NewSolution(false);

            // Zero segments is an error, and no output is set.
            Assert.Equal(new[] { "Number of segments must be greater than 0." }, c.Errors());
            Assert.Empty(c.Items("I"));
            Assert.Empty(c.Items("Max"));
        }
    }
}
