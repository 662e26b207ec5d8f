/*
 * Checks the create and dispose counters of Diagnostics and the per-instance and shared fields
 * kept through a ToTelsalin link.
 */
using System;
using Telsalin;
using Xunit;

// The create and dispose counts are global, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LinkTests
{
    public class Counter
    {
        public static int Shared;
    }

    [Fact]
    public void PrimitivesInstanceMovesCreateAndDisposeCounts()
    {
        long created = Diagnostics.CreateCount, disposed = Diagnostics.DisposeCount;
        var p = new APLClasses.Primitives();
        Assert.Equal(created + 1, Diagnostics.CreateCount);
        p.Dispose();
        Assert.Equal(disposed + 1, Diagnostics.DisposeCount);
    }

    [Fact]
    public void FieldsThroughTheLink()
    {
        var link = new ToTelsalin(typeof(Counter).Assembly, "LinkTests", "Counter", 0, typeof(Counter));
        // InstanceCreate returns an id for each object; a field set through one id is not seen
        // through the other.
        int a = link.InstanceCreate(new Counter(), null), b = link.InstanceCreate(new Counter(), null);
        link.SetTriggeredField(a, "Name", "first", typeof(string));
        Assert.Equal("first", link.GetTriggeredField(a, "Name", typeof(string)));
        Assert.Null(link.GetTriggeredField(b, "Name", typeof(string)));
        // Once Shared is initialized as a shared field, a value set through a reads back through
        // b.
        link.InitializeSharedField(typeof(Counter), "Shared");
        link.SetTriggeredField(a, "Shared", 7, typeof(int));
        Assert.Equal(7, link.GetTriggeredField(b, "Shared", typeof(int)));
        // The first dispose of a returns 1 and a second returns 0; b, disposed with a last
        // argument of 1, also returns 0.
        Assert.Equal(1, link.InstanceDispose(a, 1, 0));
        Assert.Equal(0, link.InstanceDispose(a, 1, 0));
        Assert.Equal(0, link.InstanceDispose(b, 1, 1));
    }

    [Fact]
    public void ConvertToArrayRunsInTheWorkspace()
    {
        Assert.Equal(new object[] { 10, "Hello world" }, new TelsalinBridgeExample().ConvertToArray(10, "Hello world"));
    }
}
