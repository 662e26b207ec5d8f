/// <summary>
/// A class exported from the APL workspace TelsalinBridgeExample; its methods run there.
/// </summary>
public partial class TelsalinBridgeExample
{
    private static Telsalin.ToTelsalin d;
    private int b;

    static TelsalinBridgeExample()
    {
        d = Telsalin.ToTelsalin.Load(typeof(TelsalinBridgeExample));
    }

    public TelsalinBridgeExample()
    {
        b = d.InstanceCreate(this, null);
    }

    public object[] ConvertToArray(int n, string s)
    {
        return (object[])d.Invoke(b, "ConvertToArray", new object[] { n, s }, typeof(object[]));
    }
}
