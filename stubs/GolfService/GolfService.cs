// Stand-in for the golf booking web service (and its client class) that the StartingSheet and
// Booking programs call. The service can't be had here; this replacement does its work
// locally: courses and their tee times come from GolfCourses.txt beside the program, and bookings
// are kept in the file named by the appSetting GolfBookingsFile.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;

public class GolfService
{
	const int SlotSize = 4;

	class CourseInfo
	{
		public string Name;
		public TimeSpan First, Last, Interval;
	}

	readonly Dictionary<int, CourseInfo> courses = new Dictionary<int, CourseInfo>();
	readonly string bookingsFile;

	public GolfService()
	{
		// code|name|first tee|last tee|minutes between tees
		foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GolfCourses.txt")))
		{
			string[] f = line.Split('|');
			if (f.Length == 5)
				courses[int.Parse(f[0])] = new CourseInfo { Name = f[1], First = TimeSpan.Parse(f[2]), Last = TimeSpan.Parse(f[3]), Interval = TimeSpan.FromMinutes(int.Parse(f[4])) };
		}
		bookingsFile = ConfigurationManager.AppSettings["GolfBookingsFile"] ?? "golf-bookings.txt";
	}

	public StartingSheet GetStartingSheet(int courseCode, DateTime date)
	{
		CourseInfo c;
		if (!courses.TryGetValue(courseCode, out c))
			return new StartingSheet { OK = false, Message = "Unknown course " + courseCode };
		return new StartingSheet { OK = true, Course = new Course { Name = c.Name }, Date = date.Date, Slots = Slots(courseCode, c, date.Date).ToArray() };
	}

	/// <summary>
	/// Books the named players (empty names are not players) at teeTime or, with anytime, at the
	/// slot of that day nearest to it with room for them all.
	/// </summary>
	public Booking MakeBooking(int courseCode, DateTime teeTime, bool anytime, string player1, string player2, string player3, string player4)
	{
		var refused = new Booking { OK = false, TeeTime = new Slot { Time = teeTime, Players = new string[0] } };
		string[] players = new[] { player1, player2, player3, player4 }.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()).ToArray();
		CourseInfo c;
		if (!courses.TryGetValue(courseCode, out c))
			refused.Message = "Unknown course " + courseCode;
		else if (players.Length == 0)
			refused.Message = "No players named";
		if (refused.Message != null)
			return refused;
		Slot slot = Slots(courseCode, c, teeTime.Date)
			.Where(s => s.Players.Length + players.Length <= SlotSize && (anytime || s.Time == teeTime))
			.OrderBy(s => Math.Abs((s.Time - teeTime).Ticks)).FirstOrDefault();
		if (slot == null)
		{
			refused.Message = anytime ? "No tee time with room on " + teeTime.ToShortDateString() : "No room at " + teeTime;
			return refused;
		}
		File.AppendAllLines(bookingsFile, new[] { courseCode + "|" + slot.Time.ToString("s", CultureInfo.InvariantCulture) + "|" + string.Join("|", players) });
		slot.Players = slot.Players.Concat(players).ToArray();
		return new Booking { OK = true, TeeTime = slot };
	}

	List<Slot> Slots(int courseCode, CourseInfo c, DateTime day)
	{
		var slots = new List<Slot>();
		for (TimeSpan t = c.First; t <= c.Last; t += c.Interval)
			slots.Add(new Slot { Time = day + t, Players = new string[0] });
		if (!File.Exists(bookingsFile))
			return slots;
		foreach (string line in File.ReadAllLines(bookingsFile))
		{
			string[] f = line.Split('|');
			if (f.Length < 3 || f[0] != courseCode.ToString())
				continue;
			DateTime time = DateTime.Parse(f[1], CultureInfo.InvariantCulture);
			Slot s = slots.FirstOrDefault(x => x.Time == time);
			if (s != null)
				s.Players = s.Players.Concat(f.Skip(2)).ToArray();
		}
		return slots;
	}
}

public class StartingSheet
{
	public bool OK;
	public string Message;
	public Course Course;
	public DateTime Date;
	public Slot[] Slots;
}

public class Course
{
	public string Name;
}

public class Slot
{
	public DateTime Time;
	public string[] Players;
}

public class Booking
{
	public bool OK;
	public string Message;
	public Slot TeeTime;
}
