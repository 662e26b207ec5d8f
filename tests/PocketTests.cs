/*
 * Exercises Localp, which holds one interpreter array and reads and writes it by index, shape and
 * type, here built on a Provider that returns a null interface table. The last test calls the
 * Destroy slot of the AppDomain thunk table directly.
 */
using System;
using System.Runtime.InteropServices;
using BRIDGE;
using Telsalin;
using Xunit;

public unsafe class PocketTests
{
    class Provider : ISTelsalinProvider
    {
        public sTelsalinInterfaces* get_sdyalog() { return null; }
    }

    static Localp NewLocalp() { return new Localp(new Provider()); }

    [Fact]
    public void NestedVectorItemsReadBackByIndex()
    {
        var lp = NewLocalp();
        lp.mkarray(Interop.ELTYPES.NESTED, 4);
        lp.int32topock(42, 0);
        lp.doubletopock(2.5, 1);
        lp.stringtopock("APL", 2);
        lp.booltopock(true, 3);
        Assert.Equal(4, lp.bound());
        Assert.Equal(42, lp.pocktoint32(0));
        Assert.Equal(2.5, lp.pocktodouble(1));
        Assert.Equal("APL", lp.pocktostring(2));
        Assert.True(lp.pocktobool(3));
        // Read as a whole, the true stored at index 3 comes back as 1.
        Assert.Equal(new object[] { 42, 2.5, "APL", 1 }, lp.pocktoobj(typeof(object[])));
    }

    [Fact]
    public void MatrixShapeBoundAndResize()
    {
        var lp = NewLocalp();
        lp.objtopock(new int[,] { { 1, 2, 3 }, { 4, 5, 6 } });
        Assert.Equal(new[] { 2, 3 }, lp.shape());
        Assert.Equal(6, lp.bound());
        // Items keep their row-major order when reshaped: 1 to 6 fill the first six places of the
        // 3 by 4 matrix and the rest are 0; cutting to a vector of 2 then keeps 1,2.
        lp.resizematrix(3, 4);
        Assert.Equal(new ulong[] { 3, 4 }, lp.bshape());
        Assert.Equal(new int[,] { { 1, 2, 3, 4 }, { 5, 6, 0, 0 }, { 0, 0, 0, 0 } }, lp.pocktoobj());
        lp.resizevector(2);
        lp.squeeze();
        Assert.Equal(new[] { 1, 2 }, lp.pocktoobj());
    }

    [Fact]
    public void BadIndexesAndValuesThrow()
    {
        var lp = NewLocalp();
        lp.mkarray(Interop.ELTYPES.NESTED, 2);
        lp.int32topock(2, 0);
        Assert.ThrowsAny<Exception>(() => lp.pocktoint32(new[] { -1 }));
        Assert.ThrowsAny<Exception>(() => lp.pocktoint32(-1));
        Assert.ThrowsAny<Exception>(() => lp.pocktoint32(new[] { 0, 0 }));
        // Item 0 holds 2, which is neither 0 nor 1, so it cannot become a bool.
        Assert.Throws<OverflowException>(() => lp.pocktobool(0));
        lp.doubletopock(1.5, 1);
        Assert.Throws<InvalidCastException>(() => lp.pocktoint32(1));
        Assert.True(lp.isnull(new ulong[0]) == false);
    }

    [Fact]
    public void ObjectReferenceSurvivesThePocket()
    {
        var lp = NewLocalp();
        var o = new System.Text.StringBuilder("x");
        lp.objtopock(o);
        Assert.Same(o, lp.pocktoobj());
        var other = NewLocalp();
        // prototype returns true and leaves null in other.
        Assert.True(lp.prototype(other));
        Assert.Null(other.pocktoobj());
    }

    [Fact]
    public void DestroySlotOfTheTableFreesTheHandle()
    {
        long table = AppDomainThunksImplementation.Thunks;
        Assert.NotEqual(0, table);
        tagGCHANDLE* h = BridgeModule.SaveObject(new object());
        Assert.Equal(1, BridgeModule.IsAllocated(h));
        // Destroy is the eighth slot, as in tagDelegates.
        var destroy = (del_Destroy)Marshal.GetDelegateForFunctionPointer(((IntPtr*)table)[7], typeof(del_Destroy));
        Assert.Equal(1, destroy(null, null, h, 0));
        Assert.Equal(0, BridgeModule.IsAllocated(h));
        // A handle already freed gives 0 on a second Destroy.
        Assert.Equal(0, destroy(null, null, h, 0));
    }
}
