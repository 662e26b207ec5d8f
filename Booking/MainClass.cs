/*
 * Parses a date from the first argument, requests a booking from GolfService with up to four more
 * arguments, then prints whether it succeeded, the tee time and each player.
 */
using System;

internal class MainClass {
    private static void Main(string[] args) {
        GolfService golfService = new GolfService();

        int argsLength = args.Length;
        // Absent later arguments become empty strings; a missing or unparseable first argument
        // makes the call throw.
        Booking booking = golfService.MakeBooking(
            1, 
            DateTime.Parse(args[0]),
            true,
            argsLength > 1 ? args[1] : "",
            argsLength > 2 ? args[2] : "",
            argsLength > 3 ? args[3] : "",
            argsLength > 4 ? args[4] : ""
        );

        Console.WriteLine(booking.OK);
        Console.WriteLine(booking.TeeTime.Time.ToString());
        foreach(var playerName in booking.TeeTime.Players) {
            Console.WriteLine(playerName);
        }
    }
}
