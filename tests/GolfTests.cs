/*
 * Runs two console programs under mono in a fresh temporary folder and checks that a booking made
 * by one appears on the starting sheet printed by the other.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class GolfTests
{
    /// <summary>
    /// Runs a program built beside the tests from the folder, and gives the lines it printed.
    /// </summary>
    static string[] Run(string folder, string program, string args)
    {
        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\" " + args);
        start.WorkingDirectory = folder;
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        using (Process p = Process.Start(start))
        {
            // Output is read to the end before waiting for exit, so the child is not left blocked
            // on a full pipe.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return output.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }
    }

    [Fact]
    public void BookingShowsOnTheStartingSheetOfItsDate()
    {
        string folder = Path.Combine(Path.GetTempPath(), "golf-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            string[] booked = Run(folder, "Booking.exe", "2027-03-01T09:02 Ann Bob");
            Assert.Equal(new[] { "True", "Ann", "Bob" }, new[] { booked[0], booked[2], booked[3] });
            // The lines are rejoined with \n, so the search below does not depend on the platform
            // newline; the sheet must hold the booking's second line followed by both players.
            string sheet = string.Join("\n", Run(folder, "StartingSheet.exe", "2027-03-01"));
            Assert.Contains("\n" + booked[1] + "\nAnn\nBob\n", sheet);
            Assert.True(File.Exists(Path.Combine(folder, "golf-bookings.txt")));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
