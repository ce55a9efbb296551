/*
 * Pulls the search command's SQL text out of the program's source and its connection settings out
 * of App.config, then runs that SQL against a live PostgreSQL database. The test seeds three
 * students inside a transaction that is never committed, so disposing it at the end rolls the rows
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Npgsql;
using Xunit;

namespace MISQuickSearch.Tests;

/// <summary>
///     Runs the program's own search query, taken from MainWindow.xaml.cs, against the database
///     that src/App.config names (the stubs/ stand-in, started by tests/run.sh).
/// </summary>
public class SearchTest
{
    /// <summary>
    /// Climbs four directory levels from the test output folder, so src must stay that far above
    /// it.
    /// </summary>
    private static readonly string Src = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src");

    // The string literals that SearchStudents passes to new NpgsqlCommand, joined.
    private static string Query()
    {
        var code = File.ReadAllText(Path.Combine(Src, "MainWindow.xaml.cs"));
        // Only the first command in the file is used, and a missing marker makes IndexOf return -1
        // and the slice throw.
        var start = code.IndexOf("new NpgsqlCommand(", StringComparison.Ordinal);
        var call = code[start..code.IndexOf(", conn);", start, StringComparison.Ordinal)];
        // Joining every quoted literal turns a split literal such as "SELECT " + "x" back into one
        // SQL string.
        return string.Concat(Regex.Matches(call, "\"([^\"]*)\"").Select(m => m.Groups[1].Value));
    }

    // App.config's four keys, in the connection string that SearchStudents builds.
    private static string ConnString()
    {
        // A repeated key makes ToDictionary throw.
        var settings = XDocument.Load(Path.Combine(Src, "App.config")).Descendants("add")
            .ToDictionary(a => (string)a.Attribute("key")!, a => (string)a.Attribute("value")!);
        return $"Host={settings["serv"]};Username={settings["log"]};Password={settings["pw"]};Database={settings["ddb"]}";
    }

    private static void Insert(NpgsqlConnection conn, string id, string year, string first, string last, string? email)
    {
        using var cmd = new NpgsqlCommand("INSERT INTO public.stu0001 (stsidno, styear, stfname, stlname, ststuemail) " +
                                          "VALUES (@id, @year, @first, @last, @email)", conn);
        cmd.Parameters.AddWithValue("id", id);
        cmd.Parameters.AddWithValue("year", year);
        cmd.Parameters.AddWithValue("first", first);
        cmd.Parameters.AddWithValue("last", last);
        // A null email is sent as SQL NULL.
        cmd.Parameters.AddWithValue("email", (object?)email ?? DBNull.Value);
        cmd.ExecuteNonQuery();
    }

    [Fact]
    public void Search_FindsThisSchoolYearsPrefixMatches_FirstNameDescending()
    {
        // The school year starts on July 1: 10 March 2025 is in "2425", 1 September 2025 in "2526".
        var now = DateTime.Now;
        var startYear = now.Month < 7 ? now.Year - 1 : now.Year;
        // The year is padded to two digits, so SchoolYear(2099) gives "9900".
        string SchoolYear(int year) => $"{year % 100:00}{(year + 1) % 100:00}";

        using var conn = new NpgsqlConnection(ConnString());
        conn.Open();
        // Nothing commits this transaction.
        using var transaction = conn.BeginTransaction();
        Insert(conn, "2", SchoolYear(startYear), "Joanna", "Dodd", null);
        Insert(conn, "1", SchoolYear(startYear), "John", "Doe", "john@school.org");
        Insert(conn, "3", SchoolYear(startYear - 1), "Joe", "Dean", "joe@school.org");

        using var cmd = new NpgsqlCommand(Query(), conn);
        // The appended % makes each parameter a prefix pattern.
        cmd.Parameters.AddWithValue("first", "jo" + "%");
        cmd.Parameters.AddWithValue("last", "d" + "%");
        using var reader = cmd.ExecuteReader();
        var rows = new List<string[]>();
        while (reader.Read()) rows.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetString).ToArray());

        // Joe belongs to last school year and is left out. "John" sorts above "Joanna" because 'h'
        // > 'a', so id 1 comes first.
        Assert.Equal(new[] { "1", "2" }, rows.Select(row => row[0]));
        Assert.Equal("john@school.org", rows[0][3]);
        // GetString throws on NULL, so Joanna's missing email must come back from the query as an
        // empty string.
        Assert.All(rows[1].Skip(3), column => Assert.Equal("", column));
    }
}
