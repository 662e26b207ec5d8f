/*
 * Fetches course 1's starting sheet for the date in the first argument, then prints each slot's
 * time and players, or the returned message when not OK.
 */
using System;

class MainClass {
	static void Main(string[] args){
		GolfService gs = new GolfService();
		// Throws if no argument is given or it cannot be parsed as a date.
		StartingSheet s = gs.GetStartingSheet(1,DateTime.Parse(args[0]));
		if(s.OK){
		  Console.WriteLine("Starting Sheet for {0}",s.Course.Name);
		  Console.WriteLine("On {0}",s.Date.ToString());
		  foreach(Slot slt in s.Slots){
		    Console.WriteLine(slt.Time.ToString());
		    foreach(String name in slt.Players)
                        Console.WriteLine(name);
		  }
		}else
		  Console.WriteLine(s.Message);
	}
}
