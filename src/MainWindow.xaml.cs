/*
 * Looks up students by first- and last-name prefix in a PostgreSQL table and steps through the
 * results one at a time. SearchStudents fills Matches with one formatted text line per row and
 * resets MatchIndex to 0. The Next button and the Down and Up keys then move MatchIndex within
 * that list. Whenever a match is shown, the same text is put in Statement and copied to the
 * clipboard. Matches and MatchIndex are the only state the handlers share.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using Npgsql;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace MISQuickSearch;

/// <summary>
///     Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Holds the formatted result lines from the latest search, in query order; the handlers read
    /// it, but only SearchStudents adds to it or clears it.
    /// </summary>
    private List<string> Matches = new();
    /// <summary>
    /// Position of the line now shown. The navigation handlers keep it between 0 and Matches.Count
    /// - 1 while Matches is non-empty, and it stays 0 while Matches is empty.
    /// </summary>
    private int MatchIndex;

    public MainWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Runs one search and replaces the whole result list, so Matches and MatchIndex start over at the
    /// first match. Only an input of exactly two space-separated tokens is queried; any other count
    /// leaves Matches empty and shows the usage message.
    /// </summary>
    private async Task SearchStudents()
    {
        // Clearing happens before any early return, so a rejected input also discards the previous
        // results and Next then reports that there is nothing to show.
        Matches.Clear();
        MatchIndex = 0;


        // The connection settings come from the appSettings section of the application
        // configuration; a missing key yields null, which the interpolation below turns into an
        // empty value.
        var serv = ConfigurationManager.AppSettings["serv"];
        var log = ConfigurationManager.AppSettings["log"];
        var pw = ConfigurationManager.AppSettings["pw"];
        var ddb = ConfigurationManager.AppSettings["ddb"];
        
        var connString = $"Host={serv};Username={log};Password={pw};Database={ddb}";
        // await using disposes the connection when the method exits, including through the early
        // return for bad input.
        await using var conn = new NpgsqlConnection(connString);
        // Splitting on single spaces turns extra spaces into extra, empty tokens: "Jo  D" (two
        // spaces) gives three tokens and is rejected, and so does input with a trailing space.
        var nameSplit = StudentName.Text.Split(' ');

        await conn.OpenAsync();
        
        //check if query is 2 tokens
        
        if (nameSplit.Length == 2)
        {
        // Every column after the last name is wrapped in CASE so that a NULL comes back as an
        // empty string, which lets the loop below call GetString and IsNullOrEmpty on it. The
        // styear condition computes a school-year code at query time. Before the date built from
        // '7-1-' and the current year, it joins the last two digits of the previous year with
        // those of the current year; otherwise it joins those of the current year with those of
        // the next year. Rows are sorted by first name, descending.
        var cmd = new NpgsqlCommand("SELECT stsidno, stfname, stlname, " +
                                    "CASE WHEN ststuemail IS NULL THEN '' ELSE ststuemail END, " +
                                    "CASE WHEN staddress1 IS NULL THEN '' ELSE staddress1 END, " +
                                    "CASE WHEN staddress2 IS NULL THEN '' ELSE staddress2 END, " +
                                    "CASE WHEN stzip IS NULL THEN '' ELSE stzip END, " +
                                    "CASE WHEN sthphone IS NULL THEN '' ELSE sthphone END, " +
                                    "CASE WHEN sthphone1 IS NULL THEN '' ELSE sthphone1 END, " +
                                    "CASE WHEN stmfname IS NULL THEN '' ELSE stmfname END, " +
                                    "CASE WHEN stmcellph IS NULL THEN '' ELSE stmcellph END, " +
                                    "CASE WHEN stmcellph1 IS NULL THEN '' ELSE stmcellph1 END, " +
                                    "CASE WHEN stmemail IS NULL THEN '' ELSE stmemail END, " +
                                    "CASE WHEN stffname IS NULL THEN '' ELSE stffname END, " +
                                    "CASE WHEN stfcellph IS NULL THEN '' ELSE stfcellph END, " +
                                    "CASE WHEN stfcellph1 IS NULL THEN '' ELSE stfcellph1 END, " +
                                    "CASE WHEN stfemail IS NULL THEN '' ELSE stfemail END, " +
                                    "CASE WHEN stgfname IS NULL THEN '' ELSE stgfname END, " +
                                    "CASE WHEN stgcellph IS NULL THEN '' ELSE stgcellph END, " +
                                    "CASE WHEN stgcellph1 IS NULL THEN '' ELSE stgcellph1 END, " +
                                    "CASE WHEN public.stu0001.stgemail IS NULL THEN '' ELSE stgemail END " +
                                    "FROM public.stu0001 " +
                                    "WHERE public.stu0001.stfname ILIKE @first " +
                                    "AND public.stu0001.stlname ILIKE @last " +
                                    "AND public.stu0001.styear = ( SELECT CASE WHEN CURRENT_TIMESTAMP < " +
                                    "CAST( " +
                                    "( CONCAT('7-1-', date_part('year', CURRENT_TIMESTAMP)) ) AS DATE ) " +
                                    "THEN CONCAT( substring( CAST( ( CAST(date_part('year', CURRENT_TIMESTAMP) AS int2) - 1 ) AS text ), 3, 4 ), " +
                                    "substring( CAST(date_part('year', CURRENT_TIMESTAMP) AS text), 3, 4 ) ) " +
                                    "ELSE CONCAT( substring( CAST(date_part('year', CURRENT_TIMESTAMP) AS text), 3, 4 ), " +
                                    "substring( CAST( ( CAST(date_part('year', CURRENT_TIMESTAMP) AS int2) + 1 ) AS text ), 3, 4 ) ) END ) " +
                                    "ORDER BY public.stu0001.stfname DESC", conn);
        // The trailing % makes both filters case-insensitive prefix matches, so 'Jo D' finds a
        // first name starting with Jo and a last name starting with D. The values are bound as
        // parameters, not spliced into the SQL text.
        cmd.Parameters.AddWithValue("first", nameSplit[0] + "%");
        cmd.Parameters.AddWithValue("last", nameSplit[1] + "%");
        await using var reader = await cmd.ExecuteReaderAsync();
        
        while (await reader.ReadAsync())
        {
            // Builds one display line per row. The ID, the names and the Email label are always
            // written; every other part is added only when its column is non-empty. The emptiness
            // test uses the untrimmed value, so a column holding only spaces still adds its label.
            // Phone columns pair up as "(first)-second ", so the values 12 and 34 give "(12)-34 ".
            // Columns 9–12, 13–16 and 17–20 form the mother, father and guardian blocks.
            var textString = "ID: " + reader.GetString(0).Trim() + " " 
                                  + reader.GetString(1).Trim() + " " 
                                  + reader.GetString(2).Trim() + " Email: "
                                  + reader.GetString(3).Trim() + " "
                                  + (!string.IsNullOrEmpty(reader.GetString(4))
                                      ? reader.GetString(4).Trim() + " " : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(5))
                                      ? reader.GetString(5).Trim() + " " : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(6))
                                      ? reader.GetString(6).Trim() + ", " : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(7))
                                      ? "(" + reader.GetString(7).Trim() + ")-" : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(8))
                                      ? reader.GetString(8).Trim() + " " : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(9))
                                      ? "Mother: " + reader.GetString(9).Trim() + " " : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(10))
                                      ? "(" + reader.GetString(10).Trim() + ")-" : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(11))
                                      ? reader.GetString(11).Trim() + " " : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(12))
                                      ? "Mother Email: " + reader.GetString(12).Trim() + " " : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(13))
                                      ? "Father: " + reader.GetString(13).Trim() + " " : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(14))
                                      ? "(" + reader.GetString(14).Trim() + ")-" : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(15))
                                      ? reader.GetString(15).Trim() + " " : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(16))
                                      ? "Father Email: " + reader.GetString(16).Trim() + " " : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(17))
                                      ? "Guardian: " + reader.GetString(17).Trim() + " " : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(18))
                                      ? "(" + reader.GetString(18).Trim() + ")-" : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(19))
                                      ? reader.GetString(19).Trim() + " " : string.Empty)
                                  + (!string.IsNullOrEmpty(reader.GetString(20))
                                      ? "Guardian Email: " + reader.GetString(20).Trim() + " " : string.Empty);
            Matches.Add(textString);
        }
        }
        else
        {
            Statement.Text = "(ノ-_-)ノ~┻━┻ I need a first and last search like 'Jo D' if I am looking for John Doe...Its okay we all make mistakes, just don't let it happen again (^-^*)/ or else...";
            return;
        }

        if (!Matches.Any())
        {
            Statement.Text = "(ಥ﹏ಥ) Sorry I don't See anything";
        }
        else
        {
            // Shows and copies the first match, because MatchIndex was reset to 0 above.
            Statement.Text = Matches[MatchIndex];
            Clipboard.SetText(Matches[MatchIndex]);

            Debug.WriteLine("MatchIndex in func: {0}", MatchIndex);
            Debug.WriteLine("Matches in func: {0}", Matches.Count);
        }
    }

    /// <summary>
    /// Because the handler is async void, the UI keeps running during the query. An exception from
    /// SearchStudents, such as a failed connection, is raised on the dispatcher instead of being
    /// caught here.
    /// </summary>
    private async void SearchButton_Click(object sender, RoutedEventArgs e)
    {
        await SearchStudents();
    }

    /// <summary>
    /// Advances one step without wrapping. With 3 matches, clicks move MatchIndex from 0 to 1 to 2;
    /// after that, clicks leave it on 2 and change nothing.
    /// </summary>
    private void NextButton_OnClick(object sender, RoutedEventArgs e)

    {
        if (!Matches.Any())
        {
            Statement.Text =
                "(╯°□°）╯︵ ┻━┻You gotta give me more that that... I quit.... unless you say sorry and try again ♡ (￣З￣)";
        }
        else
        {
            //used to avoid indexing error on last item
            if (Matches.Count > MatchIndex + 1)
            {
                Debug.WriteLine("Matches: {0}", Matches.Count);
                Debug.WriteLine("MatchIndex: {0}", MatchIndex);


                MatchIndex += 1;
                Debug.WriteLine(MatchIndex);

                Statement.Text = Matches[MatchIndex];
                Clipboard.SetText(Matches[MatchIndex]);
            }
        }
    }

    /// <summary>
    /// Handles keyboard navigation in the search box. Down mirrors Next, and Up steps back one
    /// line; both show and copy the newly selected line.
    /// </summary>
    private void StudentName_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Down)
        {
            // The Down key follows the same bound as Next. For example, with 3 matches MatchIndex
            // stops at 2.
            if (Matches.Count <= MatchIndex + 1) return;
            //don't let the MatchIndex pass the last index
            if (Matches.Count < MatchIndex) return;

            Debug.WriteLine(e);
            MatchIndex += 1;
            Debug.WriteLine(MatchIndex);

            Statement.Text = Matches[MatchIndex];
            Clipboard.SetText(Matches[MatchIndex]);
        }


        // Up stops at index 0. Because MatchIndex is reset on every search, it is always a valid
        // index into Matches here.
        if (e.Key == Key.Up && MatchIndex != 0)
        {
            //don't let the MatchIndex pass the last index
            if (Matches.Count < MatchIndex) return;

            Debug.WriteLine(e);
            // Steps back one; the MatchIndex != 0 test above keeps the index from going below 0.
            MatchIndex -= 1;
            Debug.WriteLine(MatchIndex);


            Statement.Text = Matches[MatchIndex];
            Clipboard.SetText(Matches[MatchIndex]);
        }
    }
}
