/*
 * Checks that Country.GetAll lists the country table's rows, on a SQLite file that the test
 * rebuilds from DataTable.sql on each run, and only in x86-64 processes.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BusinessLogic.Entity;
using Xunit;

namespace Tests
{
    // System.Data.SQLite.EF6 1.0.115.5 has no native SQLite for Arm: the EF6 test runs on x86-64 only.
    public sealed class X64FactAttribute : FactAttribute
    {
        public X64FactAttribute()
        {
            // Setting Skip makes xUnit report the test as skipped instead of running it.
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
                Skip = "System.Data.SQLite.EF6 loads on x86-64 only";
        }
    }

    public class CountryTests
    {
        [X64Fact]
        public void GetAll_ReturnsTheCountriesAsValueAndText()
        {
            // Deleting the file first lets the schema script and the two inserts start from an
            // empty file on each run.
            File.Delete("DataTableTest.db");
            using (var connection = new SQLiteConnection("data source=DataTableTest.db"))
            {
                connection.Open();
                new SQLiteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DataTable.sql")) + "INSERT INTO country VALUES (1, 'Norway'), (2, 'Peru');", connection).ExecuteNonQuery();
            }

            var countries = ((IEnumerable<object>)new Country().GetAll()).Select(c => c.ToString());

            Assert.Equal(new[] { "{ value = 1, text = Norway }", "{ value = 2, text = Peru }" }, countries);
        }
    }
}
