namespace APLClasses
{
    public partial class Primitives : System.IDisposable
    {
        // The following static constructor is used by Telsalin.ToTelsalin to initialize the 
        // object - do not remove this constructor
        static Primitives()
        {
            // The bridge loads this type once, here, before InitializeStatic runs, so any static
            // setup can rely on d being set.
            d = Telsalin.ToTelsalin.Load(typeof(Primitives));
            InitializeStatic();
        }

        /// <summary>
        /// Returns the stored integer b unchanged.
        /// </summary>
        private int __nb4e08a37812e71d5a920cacb()
        {
            return b;
        }

        private void EnsureState()
        {
        }

        private static void InitializeStatic()
        {
        }

        private static Telsalin.ToTelsalin d;
        private int b;

        public Primitives()
        {
            b = d.InstanceCreate(this, null);
        }

        public void Dispose()
        {
            d.InstanceDispose(__nb4e08a37812e71d5a920cacb(), 1, 0);
        }
    }
}
