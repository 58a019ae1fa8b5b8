/*
 * Checks Database.Load and Database.Write on the file that ProductionDatabase.Write produces. Load
 * should return 0 on success and another value on failure, and a failed load should leave
 * product_db empty.
 */
using System;
using System.Linq;
using Manager.Models;
using Xunit;

namespace Manager.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// A row is looked up by its MUI number. Its columns come back typed: ints, dates and
        /// strings.
        /// </summary>
        [Fact]
        public void Load_GivesTypedColumnsAndWriteKeepsTheRows()
        {
            string path = ProductionDatabase.Write();
            Database database = new Database();

            Assert.Equal(0, database.Load(path));
            dynamic[] row = database.product_db[1002];
            Assert.Equal(1002, row[0]);
            Assert.Equal("HW-1002", row[2]);
            Assert.Equal(new DateTime(2024, 6, 4), row[3]);
            // Column 6 is a date for 1002, but for 1001 it is expected to stay an empty string
            // (checked below).
            Assert.Equal(new DateTime(2024, 6, 17), row[6]);
            Assert.Equal(ProductionDatabase.KEY, row[10]);
            Assert.Equal(1, row[14]);
            // Column 14 holds 1 for MUI 1002 and -1 for MUI 1003.
            Assert.Equal(-1, database.product_db[1003][14]);
            Assert.Equal("", database.product_db[1001][6]);

            // Write is expected to reproduce the file line for line, and loading it again still
            // gives MUIs 1001 to 1004.
            string[] lines = System.IO.File.ReadAllLines(path);
            Assert.True(database.Write());
            Assert.Equal(lines, System.IO.File.ReadAllLines(path));
            Assert.Equal(0, database.Load(path));
            Assert.Equal(new[] { 1001, 1002, 1003, 1004 }, database.product_db.Keys.OrderBy(a_mui => a_mui));
        }

        [Fact]
        public void Load_OfMissingOrUnreadableFileLeavesNoRows()
        {
            Database database = new Database();
            string path = ProductionDatabase.Write();
            Assert.Equal(0, database.Load(path));

            // The first Load filled product_db, so this checks that a failed load also clears the
            // rows loaded before.
            Assert.NotEqual(0, database.Load(path + ".missing"));
            Assert.Empty(database.product_db);

            // The appended row has a date that cannot be parsed, and it makes the whole load fail
            // rather than just that row being skipped.
            System.IO.File.AppendAllText(path, "MUI1005,B8,HW-1005,31/31/2024\n");
            Assert.NotEqual(0, database.Load(path));
            Assert.Empty(database.product_db);
        }
    }
}
