using System;
using System.IO;
using System.Linq;
using Xunit;

public class GolfServiceTests
{
    static readonly DateTime Day = new DateTime(2027, 3, 1);

    public GolfServiceTests()
    {
        File.Delete("golf-bookings-test.txt");
    }

    [Fact]
    public void BookingShowsOnTheSheet()
    {
        var gs = new GolfService();
        Booking b = gs.MakeBooking(1, Day.AddHours(9), false, "Ann", "", " ", "Bob");
        Assert.True(b.OK);
        Assert.Equal(Day.AddHours(9), b.TeeTime.Time);
        Assert.Equal(new[] { "Ann", "Bob" }, b.TeeTime.Players);
        StartingSheet s = new GolfService().GetStartingSheet(1, Day.AddHours(15));
        Assert.True(s.OK);
        Assert.Equal("Telsalin Links", s.Course.Name);
        Assert.Equal(Day, s.Date);
        Assert.Equal(new[] { "Ann", "Bob" }, s.Slots.Single(x => x.Time == Day.AddHours(9)).Players);
        Assert.Empty(gs.GetStartingSheet(1, Day.AddDays(1)).Slots.SelectMany(x => x.Players));
    }

    [Fact]
    public void FullSlotRefusesOrMovesToTheNearest()
    {
        var gs = new GolfService();
        Assert.True(gs.MakeBooking(1, Day.AddHours(9), false, "A", "B", "C", "").OK);
        Booking refused = gs.MakeBooking(1, Day.AddHours(9), false, "D", "E", "", "");
        Assert.False(refused.OK);
        Assert.NotNull(refused.Message);
        Booking moved = gs.MakeBooking(1, Day.AddHours(9).AddMinutes(2), true, "D", "E", "", "");
        Assert.True(moved.OK);
        Assert.Equal(Day.AddHours(9).AddMinutes(10), moved.TeeTime.Time);
        Assert.True(gs.MakeBooking(1, Day.AddHours(9), false, "D", "", "", "").OK);
        Assert.False(gs.MakeBooking(1, Day.AddHours(9).AddMinutes(5), false, "F", "", "", "").OK);
    }

    [Fact]
    public void UnknownCourseOrNoPlayersIsNotOk()
    {
        var gs = new GolfService();
        StartingSheet s = gs.GetStartingSheet(99, Day);
        Assert.False(s.OK);
        Assert.Contains("99", s.Message);
        Assert.False(gs.MakeBooking(99, Day.AddHours(9), true, "A", "", "", "").OK);
        Assert.False(gs.MakeBooking(1, Day.AddHours(9), true, "", "", "", "").OK);
    }
}
