/*
 * Wraps one natively allocated slot that holds a pointer to a pocket, and lets callers read,
 * build, resize and replace pockets at any depth below it. The public overloads turn an int, ulong
 * or int[] index into a ulong[] path and then call one of the core methods near the end, which use
 * get_pp to walk that path through nested pockets to the target slot. Readers dereference the slot
 * and decode the pocket through BridgeModule. Writers check the path first, build a new pocket,
 * then install it, which frees whatever the slot held before. Most wrappers call
 * GC.KeepAlive(this) in a finally block, so the instance stays reachable until its native pointer
 * work is done.
 */
namespace Telsalin
{
  using System;
  using System.Runtime.InteropServices;

  public partial class Localp
  {
    /// <summary>
    /// Raised when a path can't be followed (an empty slot, a non-nested pocket, or an element
    /// number at or past the bound), when a reader finds no pocket at the target, and when scalar
    /// readers meet a bound other than 1.
    /// </summary>
    [Serializable]
    private class AccessException : Exception
    {
      public AccessException() : base("Invalid access to nested array")
      {
      }
    }

    /// <summary>
    /// Raised only by new_shape, when an int shape or index entry is negative and so has no ulong
    /// form.
    /// </summary>
    [Serializable]
    private class ShapeException : Exception
    {
      public ShapeException() : base("Invalid shape for APL array")
      {
      }
    }

    /// <summary>
    /// Native slot owned by this instance. Its first eight bytes are the top-level pocket pointer:
    /// p reads and writes them as a long, and get_pp starts its walk from them as a Pocket**.
    /// </summary>
    private unsafe LOCALP* lp;
    /// <summary>
    /// Interface pointer handed to BridgeModule for object, string and typed conversions. The copy
    /// constructor copies it rather than fetching it again.
    /// </summary>
    private unsafe sTelsalinInterfaces* sdyalog;
    /// <summary>
    /// Lazily created empty arrays shared by every instance. An empty path means the top-level slot
    /// itself, and because these arrays have no elements, no caller can change them.
    /// </summary>
    private static int[] _null_i_index;
    private static ulong[] _null_index;

    // // //

    private unsafe static int[] null_i_index()
    {
      // Created on the first call and returned on every later call, so all callers get the same
      // zero-length array.
      if (null == _null_i_index)
      {
        _null_i_index = new int[0];
      }
      return _null_i_index;
    }

    private unsafe static ulong[] null_index()
    {
      if (null == _null_index)
      {
        _null_index = new ulong[0];
      }
      return _null_index;
    }

    // // //

    private unsafe static ulong[] new_index(int[] i)
    {
      // An int[] index gets the same conversion as a shape, so a negative element number raises
      // ShapeException instead of wrapping to a huge ulong.
      return new_shape(i);
    }

    // // //

    private unsafe static ulong[] new_index(ulong i)
    {
      // A one-step path: element i of the top-level nested pocket.
      ulong[] ai = new ulong[1];
      ai[0] = i;
      return ai;
    }

    // // //

    private unsafe static ulong[] new_index(int i)
    {
      ulong[] ai = new ulong[1];
      // The cast is unchecked, so -1 becomes 18446744073709551615. That step then fails the bound
      // test in get_pp with AccessException, not ShapeException.
      ai[0] = (ulong)i;
      return ai;
    }

    // // //

    private unsafe static ulong[] new_shape(int[] i)
    {
      // Converts entry by entry and stops at the first negative value. Example: [2, 3] gives [2,
      // 3], while [2, -1] throws ShapeException after converting the 2. An empty input gives an
      // empty result, which as an index means the top level.
      int j;
      int k;
      ulong[] shape_array;
      int length = i.Length;
      shape_array = new ulong[length];
      for (j = 0; j < length; j = j + 1)
      {
        k = i[j];
        if (k >= 0)
        {
          shape_array[j] = (ulong)k;
          continue;
        }
        // Reached only for k below zero; the whole conversion is abandoned and no partial array is
        // returned.
        throw new ShapeException();
      }
      return shape_array;
    }

    // // //

    private unsafe static ulong[] new_shape(ulong i)
    {
      ulong[] ai = new ulong[1];
      ai[0] = i;
      return ai;
    }

    // // //

    private unsafe static ulong[] new_shape(int i)
    {
      // Unchecked, unlike the int[] form: -1 becomes 18446744073709551615 here rather than raising
      // ShapeException.
      ulong[] ai = new ulong[1];
      ai[0] = (ulong)i;
      return ai;
    }

    // // //

    // direct interface and magic index calculator
    // used to hide headacke with `**pocket' d this

    internal unsafe IntPtr p
    {
      // direct access to the pointer. these functions are meant for internal use
      // but clr doesn't support `internal' hereditarity
      get
      {
        // Reads the first eight bytes of the slot, the same location get_pp returns for an empty
        // path, so the result is the top-level pocket pointer, or zero when the slot is empty.
        IntPtr pointer = (IntPtr)(*((long*)this.lp));
        GC.KeepAlive(this);
        return pointer;
      }
      // Overwrites the top-level pointer directly. Unlike install, it doesn't free the pocket it
      // replaces, so releasing that pocket falls to the caller.
      set
      {
        *((long*)this.lp) = (long)value;
        GC.KeepAlive(this);
      }
    }

    // // //

    internal unsafe Pocket** get_pp()
    {
      // The address of the top-level slot, which is where every path walk starts.
      return (Pocket**)this.lp;
    }

    // // //

    internal unsafe Pocket** get_pp(ulong index)
    {
      ulong[] ull;
      Pocket** pocket2;
      try
      {
        // Wraps one element number as a one-step path; get_pp does the type and bound checks.
        ull = new ulong[1];
        ull[0] = index;
        pocket2 = this.get_pp(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return pocket2;
    }

    // // //

    // install pocket in an interface (used by most accessors)

    internal unsafe IntPtr install(Pocket* p)
    {
      IntPtr intPtr;
      try
      {
        // Installs at the top-level slot, replacing and freeing whatever pocket the instance held.
        intPtr = this.install(p, Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    internal unsafe IntPtr install(Pocket* p, ulong index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        // One-step path, so p goes into element index of the top-level pocket, which must already
        // be a nested pocket whose bound is above index.
        ull = new ulong[1];
        ull[0] = index;
        intPtr = this.install(p, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    // basic constructors

    public unsafe Localp(Localp t)
    {
      // Shares only the interface pointer. The new instance gets its own empty slot from Regp and
      // doesn't see t's pocket.
      this.sdyalog = t.sdyalog;
      this.Regp();
    }

    // // //

    internal unsafe Localp(ISTelsalinProvider ws)
    {
      // The interface pointer is set before Regp allocates the slot; both are needed before any
      // accessor runs.
      this.sdyalog = ws.get_sdyalog();
      this.Regp();
    }

    // // //

    // shape and isnull

    public int[] shape()
    {
      int[] ai;
      try
      {
        // Goes through the int[] overload, which fetches the ulong extents and converts each one
        // back to int.
        ai = this.shape(Localp.null_i_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return ai;
    }

    // // //

    public int[] shape(int index)
    {
      int[] ull;
      ull = new int[1];
      ull[0] = index;
      // No checks here: the int[] overload passes the index to new_shape, which throws
      // ShapeException for a negative value.
      return this.shape(ull);
    }

    // // //

    public ulong[] shape(ulong index)
    {
      ulong[] ull;
      ulong[] shape_array;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        // A one-step path into element index of the top-level nested pocket.
        shape_array = this.shape(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return shape_array;
    }

    // // //

    public ulong[] bshape()
    {
      ulong[] shape_array;
      try
      {
        // bshape keeps the full ulong extents, whereas shape() converts each extent to int.
        shape_array = this.shape(Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return shape_array;
    }

    // // //

    public bool isnull()
    {
      bool b;
      try
      {
        // True when the top-level slot holds no pocket, as it does straight after construction.
        b = this.isnull(Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return b;
    }

    // // //

    public bool isnull(int index)
    {
      ulong[] ull;
      bool b;
      try
      {
        ull = new ulong[1];
        // A negative index wraps to a large ulong and then fails the bound check in get_pp, so it
        // throws rather than returning true.
        ull[0] = (ulong)index;
        b = this.isnull(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return b;
    }

    // // //

    public bool isnull(ulong index)
    {
      ulong[] ull;
      bool b;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        b = this.isnull(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return b;
    }

    // // //

    public bool isnull(int[] index)
    {
      ulong[] ull;
      bool b;
      try
      {
        // Only the final slot is tested. A null or non-nested pocket earlier on the path throws
        // AccessException instead of giving true.
        ull = Localp.new_shape(index);
        b = this.isnull(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return b;
    }

    // shape manipulations

    public void squeeze()
    {
      try
      {
        // Squeezes the top-level pocket; an empty slot is left alone without error.
        this.squeeze(Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
    }

    // // //

    public void squeeze(int index)
    {
      ulong[] ull;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        this.squeeze(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
    }

    // // //

    public void squeeze(ulong index)
    {
      ulong[] ull;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        this.squeeze(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
    }

    // // //

    public void squeeze(int[] index)
    {
      // Negative entries throw ShapeException before any pocket is touched.
      this.squeeze(Localp.new_shape(index));
    }

    // accessor functions

    // // //

    public IntPtr data()
    {
      IntPtr intPtr;
      try
      {
        // The result points at the live element storage, not a copy. It goes stale once that
        // pocket is replaced by install, resized or squeezed, because each of those frees the old
        // block.
        intPtr = this.data(Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr data(int index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        // Unchecked widening, so a negative index fails the bound test in get_pp.
        intPtr = this.data(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr data(ulong index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        intPtr = this.data(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr data(int[] index)
    {
      IntPtr intPtr;
      try
      {
        intPtr = this.data(Localp.new_shape(index));
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public unsafe int bound()
    {
      int count;
      ulong[] ull;
      try
      {
        ull = Localp.null_index();
        // fast_bndcalc rejects an empty slot with AccessException. The (int) cast is unchecked, so
        // bbound is the form that keeps counts beyond int range.
        count = (int)Localp.fast_bndcalc(*this.get_pp(ull));
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      return count;
    }

    // // //

    public unsafe int bound(int index)
    {
      ulong[] ull;
      int count;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        // Any bad step along the path throws from get_pp before fast_bndcalc sees a pocket.
        count = (int)Localp.fast_bndcalc(*this.get_pp(ull));
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      return count;
    }

    // // //

    public unsafe ulong bound(ulong index)
    {
      ulong[] ull;
      ulong count;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        count = Localp.fast_bndcalc(*this.get_pp(ull));
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      return count;
    }

    // // //

    public unsafe int bound(int[] index)
    {
      ulong[] ull;
      int count;
      try
      {
        // A negative entry throws ShapeException before the path walk starts.
        ull = Localp.new_shape(index);
        count = (int)Localp.fast_bndcalc(*this.get_pp(ull));
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return count;
    }

    // // //

    public unsafe ulong bound(ulong[] index)
    {
      ulong count;
      try
      {
        // The ulong[] path is used as given, with no conversion step.
        count = Localp.fast_bndcalc(*this.get_pp(index));
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return count;
    }

    // // //

    public unsafe ulong bbound()
    {
      ulong count;
      ulong[] ull;
      try
      {
        ull = Localp.null_index();
        // Same result as bound(), but with no narrowing of the count.
        count = Localp.fast_bndcalc(*this.get_pp(ull));
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      return count;
    }

    // // //

    // mkarray, resizes and primitive array creations

    public IntPtr mkarray(Interop.ELTYPES eltype, int bound)
    {
      ulong[] shape_array;
      IntPtr intPtr;
      try
      {
        // Builds a vector in the top-level slot; the shape is the one-element array [bound].
        shape_array = new ulong[1];
        shape_array[0] = (ulong)bound;
        intPtr = this.mkarray(eltype, shape_array, Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr mkarray(Interop.ELTYPES eltype, ulong bound)
    {
      ulong[] shape_array;
      IntPtr intPtr;
      try
      {
        // One-element shape; the top-level slot gets a vector of bound elements.
        shape_array = new ulong[1];
        shape_array[0] = bound;
        intPtr = this.mkarray(eltype, shape_array, Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr mkarray(Interop.ELTYPES eltype, int bound, int index)
    {
      ulong[] ull;
      ulong[] shape_array;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        shape_array = new ulong[1];
        shape_array[0] = (ulong)bound;
        // Note the argument order in the core call: shape first (shape_array from bound), then
        // index (ull). Example: bound 5, index 2 builds a 5-element vector in element 2.
        intPtr = this.mkarray(eltype, shape_array, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr mkarray(Interop.ELTYPES eltype, ulong bound, ulong index)
    {
      ulong[] ull;
      ulong[] shape_array;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        shape_array = new ulong[1];
        shape_array[0] = bound;
        // The shape is [bound] and the path is [index], in that order in the core call.
        intPtr = this.mkarray(eltype, shape_array, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr mkarray(Interop.ELTYPES eltype, int bound, int[] index)
    {
      ulong[] ull;
      ulong[] shape_array;
      IntPtr intPtr;
      try
      {
        ull = Localp.new_shape(index);
        shape_array = new ulong[1];
        shape_array[0] = (ulong)bound;
        // The argument order is shape (shape_array), then index (ull).
        intPtr = this.mkarray(eltype, shape_array, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr mkarray(Interop.ELTYPES eltype, ulong bound, ulong[] index)
    {
      ulong[] shape_array;
      IntPtr intPtr;
      try
      {
        shape_array = new ulong[1];
        shape_array[0] = bound;
        // The caller's path goes through unchanged; only the extent needs wrapping.
        intPtr = this.mkarray(eltype, shape_array, index);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr mkarray(Interop.ELTYPES eltype, int[] shape)
    {
      ulong[] shape_array;
      IntPtr intPtr;
      try
      {
        // new_shape throws ShapeException for a negative extent before anything is allocated.
        shape_array = Localp.new_shape(shape);
        intPtr = this.mkarray(eltype, shape_array, Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr mkarray(Interop.ELTYPES eltype, ulong[] shape)
    {
      IntPtr intPtr;
      try
      {
        // An empty path, so the array replaces the top-level pocket.
        intPtr = this.mkarray(eltype, shape, Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr mkarray(Interop.ELTYPES eltype, int[] shape, int index)
    {
      ulong[] ull;
      ulong[] shape_array;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        // The int extents are checked by new_shape, but the single int index is widened unchecked.
        shape_array = Localp.new_shape(shape);
        intPtr = this.mkarray(eltype, shape_array, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr mkarray(Interop.ELTYPES eltype, ulong[] shape, ulong index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        intPtr = this.mkarray(eltype, shape, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr mkarray(Interop.ELTYPES eltype, int[] shape, int[] index)
    {
      ulong[] ull;
      ulong[] shape_array;
      IntPtr intPtr;
      try
      {
        // The index is converted first, so a negative index fails before the shape is examined.
        ull = Localp.new_shape(index);
        shape_array = Localp.new_shape(shape);
        intPtr = this.mkarray(eltype, shape_array, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public void resizearray(int[] els, int[] index)
    {
      ulong[] ull;
      ulong[] shape_array;
      // Both conversions happen before any pocket is touched, so a negative value leaves the array
      // as it was.
      ull = Localp.new_shape(index);
      shape_array = Localp.new_shape(els);
      this.resizearray(shape_array, ull);
    }

    // // //

    public void resizevector(int els)
    {
      ulong[] ull;
      try
      {
        // Here ull holds the new shape, a one-element vector of els, not an index.
        ull = new ulong[1];
        ull[0] = (ulong)els;
        this.resizearray(ull, Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
    }

    // // //

    public void resizevector(ulong els)
    {
      ulong[] shape_array;
      try
      {
        shape_array = new ulong[1];
        shape_array[0] = els;
        // A rank-1 shape at the top level; resizearray keeps the first elements up to the new
        // length.
        this.resizearray(shape_array, Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
    }

    // // //

    public void resizevector(int els, int index)
    {
      ulong[] ull;
      ulong[] shape_array;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        shape_array = new ulong[1];
        shape_array[0] = (ulong)els;
        // The shape is [els]; the path is the single element number index.
        this.resizearray(shape_array, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
    }

    // // //

    public void resizevector(ulong els, ulong index)
    {
      ulong[] ull;
      ulong[] shape_array;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        shape_array = new ulong[1];
        shape_array[0] = els;
        this.resizearray(shape_array, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
    }

    // // //

    public void resizevector(int els, int[] index)
    {
      ulong[] ull;
      ulong[] shape_array;
      try
      {
        ull = Localp.new_shape(index);
        shape_array = new ulong[1];
        shape_array[0] = (ulong)els;
        // The index is checked by new_shape, while els is widened unchecked.
        this.resizearray(shape_array, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
    }

    // // //

    public void resizevector(ulong els, ulong[] index)
    {
      ulong[] shape_array;
      try
      {
        shape_array = new ulong[1];
        shape_array[0] = els;
        this.resizearray(shape_array, index);
      }
      finally
      {
        GC.KeepAlive(this);
      }
    }

    // // //

    public void resizematrix(int rows, int cols)
    {
      try
      {
        // The extents are widened by unchecked casts, so a negative row count becomes a very large
        // ulong instead of raising ShapeException.
        this.resizematrix((ulong)rows, (ulong)cols, Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
    }

    // // //

    public void resizematrix(ulong rows, ulong cols)
    {
      try
      {
        this.resizematrix(rows, cols, Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
    }

    // // //

    public void resizematrix(int rows, int cols, int index)
    {
      ulong[] ull;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        // The extents and the index are all widened unchecked; only int[] indexes go through
        // new_shape.
        this.resizematrix((ulong)rows, (ulong)cols, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
    }

    // // //

    public void resizematrix(ulong rows, ulong cols, ulong index)
    {
      ulong[] ull;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        this.resizematrix(rows, cols, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
    }

    // // //

    public void resizematrix(int rows, int cols, int[] index)
    {
      // The index goes through new_shape and rejects negatives, while rows and cols are widened
      // unchecked.
      this.resizematrix((ulong)rows, (ulong)cols, Localp.new_shape(index));
    }

    // // //

    public void resizematrix(ulong rows, ulong cols, ulong[] index)
    {
      ulong[] shape_array;
      // Builds the rank-2 shape [rows, cols]. Example: rows 3 and cols 4 give [3, 4], which
      // resizearray then applies.
      shape_array = new ulong[2];
      shape_array[0] = rows;
      shape_array[1] = cols;
      this.resizearray(shape_array, index);
    }

    // pocket decoding

    public unsafe string pocktostring()
    {
      string str;
      ulong[] ull;
      try
      {
        ull = Localp.null_index();
        // Dereferences the target slot and passes that pocket, which may be null, to
        // BridgeModule.PockToString. Nothing is installed or freed.
        str = BridgeModule.PockToString(*this.get_pp(ull));
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      return str;
    }

    // // //

    public unsafe string pocktostring(int index)
    {
      ulong[] ull;
      string str;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        // The path walk throws AccessException for a bad step before any decoding happens.
        str = BridgeModule.PockToString(*this.get_pp(ull));
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      return str;
    }

    // // //

    public unsafe string pocktostring(ulong index)
    {
      ulong[] ull;
      string str;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        str = BridgeModule.PockToString(*this.get_pp(ull));
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      return str;
    }

    // // //

    public unsafe string pocktostring(int[] index)
    {
      ulong[] ull;
      string str;
      try
      {
        ull = Localp.new_shape(index);
        str = BridgeModule.PockToString(*this.get_pp(ull));
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      return str;
    }

    // // //

    public unsafe string pocktostring(ulong[] index)
    {
      string str;
      try
      {
        // The ulong[] path is used as given.
        str = BridgeModule.PockToString(*this.get_pp(index));
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return str;
    }

    // // //

    public double pocktodouble()
    {
      double d;
      try
      {
        // The core overload accepts only a one-element INT32 or DOUBLE pocket.
        d = this.pocktodouble(Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return d;
    }

    // // //

    public double pocktodouble(int index)
    {
      ulong[] ull;
      double d;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        // Unchecked widening, so a negative index ends in AccessException from the path walk.
        d = this.pocktodouble(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return d;
    }

    // // //

    public double pocktodouble(ulong index)
    {
      ulong[] ull;
      double d;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        d = this.pocktodouble(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return d;
    }

    // // //

    public double pocktodouble(int[] index)
    {
      ulong[] ull;
      double d;
      try
      {
        ull = Localp.new_shape(index);
        d = this.pocktodouble(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return d;
    }

    // // //

    public static int range_check(int val, int min, int max)
    {
      // The bounds are inclusive. Example: range_check(5, 0, 5) returns 5, while range_check(6, 0,
      // 5) throws OverflowException; if min is above max, every value throws.
      if (val >= min && val <= max)
      {
        return val;
      }
      throw new OverflowException();
    }

    // // //

    public int pocktoint32()
    {
      int i;
      try
      {
        // The core overload accepts INT32 directly and also whole-valued DOUBLE scalars.
        i = this.pocktoint32(Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return i;
    }

    // // //

    public int pocktoint32(int index)
    {
      ulong[] ull;
      int i;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        i = this.pocktoint32(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return i;
    }

    // // //

    public int pocktoint32(ulong index)
    {
      ulong[] ull;
      int i;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        i = this.pocktoint32(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return i;
    }

    // // //

    public int pocktoint32(int[] index)
    {
      ulong[] ull;
      int i;
      try
      {
        ull = Localp.new_shape(index);
        i = this.pocktoint32(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return i;
    }

    // // //

    public short pocktoint16()
    {
      ulong[] ull;
      int value;
      try
      {
        ull = Localp.null_index();
        // The narrower readers all start from the int32 reading, so they accept the same pockets
        // and then add a range test.
        value = this.pocktoint32(ull);
        // The uint cast folds the signed range test into one compare. value + 32768 maps
        // -32768..32767 onto 0..65535. Anything below -32768 wraps to a huge uint, and anything
        // above 32767 lands past 65535, so both fail. Example: 32768 gives 65536 and fails, -32769
        // gives 4294967295 and fails.
        if ((uint)(value + 32768) <= 65535u)
        {
          return (short)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      // Reached only when the range test fails. An exception from pocktoint32 itself propagates
      // unchanged, and the finally block runs either way.
      throw new OverflowException();
    }

    // // //

    public short pocktoint16(int index)
    {
      ulong[] ull;
      int value;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        value = this.pocktoint32(ull);
        if ((uint)(value + 32768) <= 65535u)
        {
          return (short)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public short pocktoint16(ulong index)
    {
      ulong[] ull;
      int value;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        value = this.pocktoint32(ull);
        if ((uint)(value + 32768) <= 65535u)
        {
          return (short)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public short pocktoint16(int[] index)
    {
      ulong[] ull;
      int value;
      try
      {
        ull = Localp.new_shape(index);
        value = this.pocktoint32(ull);
        if ((uint)(value + 32768) <= 65535u)
        {
          return (short)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public short pocktoint16(ulong[] index)
    {
      int value;
      try
      {
        // The path is used as given; the range test is the same single compare as above.
        value = this.pocktoint32(index);
        if ((uint)(value + 32768) <= 65535u)
        {
          return (short)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public sbyte pocktoint8()
    {
      ulong[] ull;
      int value;
      try
      {
        ull = Localp.null_index();
        // A DOUBLE scalar such as 5.0 passes too, because pocktoint32 converts whole numbers.
        value = this.pocktoint32(ull);
        // The same single-compare trick for sbyte: value + 128 maps -128..127 onto 0..255. Example:
        // -129 wraps to 4294967295 and 128 becomes 256, so both are rejected.
        if ((uint)(value + 128) <= 255u)
        {
          return (sbyte)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public sbyte pocktoint8(int index)
    {
      ulong[] ull;
      int value;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        value = this.pocktoint32(ull);
        if ((uint)(value + 128) <= 255u)
        {
          return (sbyte)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public sbyte pocktoint8(ulong index)
    {
      ulong[] ull;
      int value;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        value = this.pocktoint32(ull);
        if ((uint)(value + 128) <= 255u)
        {
          return (sbyte)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public sbyte pocktoint8(int[] index)
    {
      ulong[] ull;
      int value;
      try
      {
        ull = Localp.new_shape(index);
        value = this.pocktoint32(ull);
        if ((uint)(value + 128) <= 255u)
        {
          return (sbyte)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public sbyte pocktoint8(ulong[] index)
    {
      int value;
      try
      {
        value = this.pocktoint32(index);
        if ((uint)(value + 128) <= 255u)
        {
          return (sbyte)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public byte pocktobyte()
    {
      ulong[] ull;
      int value;
      try
      {
        ull = Localp.null_index();
        value = this.pocktoint32(ull);
        // Casting to uint makes every negative value larger than 255, so one compare covers 0 to
        // 255. Example: -1 becomes 4294967295 and is rejected, 255 passes, and 256 fails.
        if ((uint)value <= 255u)
        {
          return (byte)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      // Reached only after the range test fails, once the finally block has run.
      throw new OverflowException();
    }

    // // //

    public byte pocktobyte(int index)
    {
      ulong[] ull;
      int value;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        value = this.pocktoint32(ull);
        if ((uint)value <= 255u)
        {
          return (byte)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public byte pocktobyte(ulong index)
    {
      ulong[] ull;
      int value;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        value = this.pocktoint32(ull);
        if ((uint)value <= 255u)
        {
          return (byte)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public byte pocktobyte(int[] index)
    {
      ulong[] ull;
      int value;
      try
      {
        ull = Localp.new_shape(index);
        value = this.pocktoint32(ull);
        if ((uint)value <= 255u)
        {
          return (byte)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public byte pocktobyte(ulong[] index)
    {
      int value;
      try
      {
        value = this.pocktoint32(index);
        if ((uint)value <= 255u)
        {
          return (byte)value;
        }
      }
      finally
      {
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public bool pocktobool()
    {
      bool b;
      try
      {
        // Routes to the ulong[] overload, which accepts only 0 and 1.
        b = this.pocktobool(Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return b;
    }

    // // //

    public bool pocktobool(int index)
    {
      ulong[] ull;
      bool b;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        b = this.pocktobool(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return b;
    }

    // // //

    public bool pocktobool(ulong index)
    {
      ulong[] ull;
      bool b;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        b = this.pocktobool(ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return b;
    }

    // // //

    public bool pocktobool(int[] index)
    {
      ulong[] ull;
      int value;
      bool flag;
      try
      {
        ull = Localp.new_shape(index);
        value = this.pocktoint32(ull);
        // Only 0 and 1 pass, because a negative value wraps past 1 under the uint cast. Example: 2
        // or -1 throws OverflowException, while a DOUBLE 1.0 passes as true through pocktoint32's
        // whole-number conversion.
        if ((uint)value <= 1u)
        {
          if (value == 0)
          {
            flag = false;
          }
          else
          {
            flag = true;
          }
          return flag;
        }
      }
      finally
      {
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public bool pocktobool(ulong[] index)
    {
      int value;
      bool flag;
      try
      {
        value = this.pocktoint32(index);
        if ((uint)value <= 1u)
        {
          if (value == 0)
          {
            flag = false;
          }
          else
          {
            flag = true;
          }
          return flag;
        }
      }
      finally
      {
        GC.KeepAlive(this);
      }
      throw new OverflowException();
    }

    // // //

    public object pocktoobj()
    {
      object obj;
      try
      {
        // Passes null as the Type when the caller names none.
        obj = this.pocktoobj(Localp.null_index(), null);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return obj;
    }

    // // //

    public object pocktoobj(int index)
    {
      // Unchecked cast: a negative int becomes a large ulong and fails the bound check in get_pp.
      return this.pocktoobj((ulong)index, null);
    }

    // // //

    public object pocktoobj(ulong index)
    {
      return this.pocktoobj(index, null);
    }

    // // //

    public object pocktoobj(int[] index)
    {
      ulong[] ull;
      object obj;
      try
      {
        ull = Localp.new_shape(index);
        obj = this.pocktoobj(ull, null);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return obj;
    }

    // // //

    public object pocktoobj(ulong[] index)
    {
      return this.pocktoobj(index, null);
    }

    // // //

    public object pocktoobj(Type t)
    {
      object obj;
      try
      {
        // Same path as pocktoobj(), but with the caller's requested type.
        obj = this.pocktoobj(Localp.null_index(), t);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return obj;
    }

    // // //

    public object pocktoobj(int index, Type t)
    {
      ulong[] ull;
      object obj;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        obj = this.pocktoobj(ull, t);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return obj;
    }

    // // //

    public object pocktoobj(ulong index, Type t)
    {
      ulong[] ull;
      object obj;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        obj = this.pocktoobj(ull, t);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return obj;
    }

    // // //

    public object pocktoobj(int[] index, Type t)
    {
      ulong[] ull;
      object obj;
      try
      {
        ull = Localp.new_shape(index);
        obj = this.pocktoobj(ull, t);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return obj;
    }

    // // //

    public unsafe object pocktoobj(ulong[] index, Type t)
    {
      Pocket* pocketPointer;
      object obj;
      try
      {
        // The pocket is read in place; the slot keeps it, and nothing is installed or freed here.
        pocketPointer = *this.get_pp(index);
        // sdyalog, the pocket, the fixed -1 and the requested type go to PockToType unchanged.
        obj = BridgeModule.PockToType(this.sdyalog, pocketPointer, -1, t);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return obj;
    }

    // // //

    // object to pocket

    public IntPtr objtopock(object obj)
    {
      IntPtr intPtr;
      try
      {
        // An empty path, so the new pocket replaces and frees the top-level one.
        intPtr = this.objtopock(obj, Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr objtopock(object obj, int index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        intPtr = this.objtopock(obj, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr objtopock(object obj, ulong index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        intPtr = this.objtopock(obj, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr objtopock(object obj, int[] index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = Localp.new_shape(index);
        intPtr = this.objtopock(obj, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public unsafe IntPtr objtopock(object obj, ulong[] index)
    {
      Pocket* pocketPointer;
      IntPtr intPtr;
      try
      {
        // Walks the path first, so a bad index throws AccessException before ObjectToPock builds a
        // pocket that would have nowhere to go.
        this.get_pp(index);
        pocketPointer = BridgeModule.ObjectToPock(this.sdyalog, obj);
        // install frees the pocket previously in the slot, unless it is the same pointer, and
        // returns the new pocket's address.
        intPtr = this.install(pocketPointer, index);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // string to pocket

    public IntPtr stringtopock(string s)
    {
      IntPtr intPtr;
      try
      {
        intPtr = this.stringtopock(s, Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr stringtopock(string s, int index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        intPtr = this.stringtopock(s, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr stringtopock(string s, ulong index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        intPtr = this.stringtopock(s, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr stringtopock(string s, int[] index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = Localp.new_shape(index);
        intPtr = this.stringtopock(s, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public unsafe IntPtr stringtopock(string s, ulong[] index)
    {
      Pocket* pocketPointer;
      IntPtr intPtr;
      try
      {
        // Path check before conversion, for the same reason as in objtopock.
        this.get_pp(index);
        // The string becomes a new pocket built through the interface pointer; the slot only takes
        // ownership once install runs.
        pocketPointer = BridgeModule.StringToPock(this.sdyalog, s);
        intPtr = this.install(pocketPointer, index);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr doubletopock(double i)
    {
      IntPtr intPtr;
      try
      {
        // The core overload stores a DOUBLE scalar at the top level.
        intPtr = this.doubletopock(i, Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr doubletopock(double i, int index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        intPtr = this.doubletopock(i, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr doubletopock(double i, ulong index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        intPtr = this.doubletopock(i, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr doubletopock(double i, int[] index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = Localp.new_shape(index);
        intPtr = this.doubletopock(i, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr int32topock(int i)
    {
      IntPtr intPtr;
      try
      {
        // The core overload stores an INT32 scalar, replacing the pocket in that slot.
        intPtr = this.int32topock(i, Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr int32topock(int i, int index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        intPtr = this.int32topock(i, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr int32topock(int i, ulong index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        intPtr = this.int32topock(i, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr int32topock(int i, int[] index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = Localp.new_shape(index);
        intPtr = this.int32topock(i, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    public IntPtr int16topock(short i)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = Localp.null_index();
        // The short widens to int, so the value is stored as an INT32 scalar; pocktoint16 reads it
        // back with its range check.
        intPtr = this.int32topock(i, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr int16topock(short i, int index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        intPtr = this.int32topock(i, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr int16topock(short i, ulong index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        intPtr = this.int32topock(i, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr int16topock(short i, int[] index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = Localp.new_shape(index);
        intPtr = this.int32topock(i, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr int16topock(short i, ulong[] index)
    {
      // The path is used as given; the value is widened and stored as INT32.
      return this.int32topock(i, index);
    }

    // // //

    public IntPtr int8topock(sbyte i)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = Localp.null_index();
        // The sbyte widens to int, so it is stored as INT32 just like a short; pocktoint8 reads it
        // back.
        intPtr = this.int32topock(i, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr int8topock(sbyte i, int index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        intPtr = this.int32topock(i, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr int8topock(sbyte i, ulong index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        intPtr = this.int32topock(i, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr int8topock(sbyte i, int[] index)
    {
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        ull = Localp.new_shape(index);
        intPtr = this.int32topock(i, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr int8topock(sbyte i, ulong[] index)
    {
      return this.int32topock(i, index);
    }

    // // //

    public IntPtr booltopock(bool i)
    {
      ulong[] ull;
      int value;
      IntPtr intPtr;

      try
      {
        ull = Localp.null_index();
        // true is stored as INT32 1 and false as 0, the two values pocktobool accepts back.
        value = (!i ? 0 : 1);
        intPtr = this.int32topock(value, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }

      return intPtr;
    }

    // // //

    public IntPtr booltopock(bool i, int index)
    {
      ulong[] ull;
      int value;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        value = (!i ? 0 : 1);
        intPtr = this.int32topock(value, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr booltopock(bool i, ulong index)
    {
      ulong[] ull;
      int value;
      IntPtr intPtr;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        value = (!i ? 0 : 1);
        intPtr = this.int32topock(value, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr booltopock(bool i, int[] index)
    {
      int value;
      ulong[] ull;
      IntPtr intPtr;
      try
      {
        value = (!i ? 0 : 1);
        ull = Localp.new_shape(index);
        intPtr = this.int32topock(value, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return intPtr;
    }

    // // //

    public IntPtr booltopock(bool i, ulong[] index)
    {
      int value;
      value = (!i ? 0 : 1);
      // The ulong[] path goes straight through; only the bool becomes 1 or 0.
      return this.int32topock(value, index);
    }

    // // //

    public bool prototype(Localp to, int[] index)
    {
      ulong[] ull;
      bool flag;
      try
      {
        ull = Localp.new_shape(index);
        // A negative path entry throws ShapeException before the walk.
        flag = this.prototype(to, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return flag;
    }

    // // //

    public bool prototype(Localp to, ulong index)
    {
      ulong[] ull;
      bool flag;
      try
      {
        ull = new ulong[1];
        ull[0] = index;
        flag = this.prototype(to, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return flag;
    }

    // // //

    public bool prototype(Localp to, int index)
    {
      ulong[] ull;
      bool flag;
      try
      {
        ull = new ulong[1];
        ull[0] = (ulong)index;
        flag = this.prototype(to, ull);
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return flag;
    }

    // // //

    public bool prototype(Localp to)
    {
      bool flag;
      try
      {
        // Takes the prototype of the top-level array; to receives the result in its own top-level
        // slot.
        flag = this.prototype(to, Localp.null_index());
      }
      finally
      {
        GC.KeepAlive(this);
      }
      return flag;
    }

    // // //

    // the core: every overload above ends here. An index is a path through nested arrays, one
    // element number at each depth; the empty index is the top level.

    private unsafe void Regp()
    {
      // A fresh slot holding no pocket yet.
      this.lp = (LOCALP*)Marshal.AllocHGlobal(sizeof(LOCALP));
      // Clears the slot in 8-byte words, so the first word, the top-level pocket pointer read by p
      // and get_pp, starts at zero and isnull() is true.
      for (int i = 0; i < sizeof(LOCALP) / 8; i++)
      {
        ((long*)this.lp)[i] = 0;
      }
    }

    /// <summary>
    /// The helper behind every bound overload. A null pocket means an empty slot and raises
    /// AccessException; otherwise the element count comes from PockBound.
    /// </summary>
    internal unsafe static ulong fast_bndcalc(Pocket* p)
    {
      if (p == null)
      {
        throw new AccessException();
      }
      return BridgeModule.PockBound(p);
    }

    /// <summary>
    /// Each step reads the pocket in the current slot and moves to its element i, since a nested
    /// pocket's storage is an array of Pocket pointers. Example [2, 0]: the top-level pocket must
    /// be nested with a bound above 2, its element 2 must hold a nested pocket with a bound above
    /// 0, and the result is the address of that pocket's element 0. An empty path returns lp
    /// itself. The final slot isn't checked, so it may hold null.
    /// </summary>
    internal unsafe Pocket** get_pp(ulong[] index)
    {
      Pocket** pp = (Pocket**)this.lp;
      foreach (ulong i in index)
      {
        Pocket* p = *pp;
        // Only an element of a nested array can be stepped into, and only within its bound.
        if (p == null || BridgeModule.PockType(p) != Interop.ELTYPES.NESTED || i >= BridgeModule.PockBound(p))
        {
          throw new AccessException();
        }
        // Pointer arithmetic on Pocket** moves by i whole pointers, so this is the address of
        // element i, not of byte i.
        pp = (Pocket**)BridgeModule.PockData(p) + i;
      }
      GC.KeepAlive(this);
      return pp;
    }

    internal unsafe IntPtr install(Pocket* p, ulong[] index)
    {
      Pocket** pp = this.get_pp(index);
      // Installing the pocket already in the slot does nothing. Otherwise the old pocket, which
      // may be null, goes to FreePock before the new pointer is stored.
      if (*pp != p)
      {
        BridgeModule.FreePock(*pp);
        *pp = p;
      }
      GC.KeepAlive(this);
      // The new pocket's address, which every writer overload hands back to its caller.
      return (IntPtr)p;
    }

    public int[] shape(int[] index)
    {
      // Each extent is narrowed to int without a check; bshape and shape(ulong[]) give the full
      // values.
      ulong[] s = this.shape(Localp.new_shape(index));
      int[] ai = new int[s.Length];
      for (int j = 0; j < s.Length; j++)
      {
        ai[j] = (int)s[j];
      }
      return ai;
    }

    public unsafe ulong[] shape(ulong[] index)
    {
      // get_pp throws for a bad step; a null at the target is caught just below.
      Pocket* p = *this.get_pp(index);
      if (p == null)
      {
        throw new AccessException();
      }
      return BridgeModule.PockShape(p);
    }

    public unsafe bool isnull(ulong[] index)
    {
      // Only the last slot is compared with null; a bad step before it throws.
      return *this.get_pp(index) == null;
    }

    /// <summary>
    /// Copies the array into a new block of exactly its size and frees the old one.
    /// </summary>
    public unsafe void squeeze(ulong[] index)
    {
      // Walks the path once here and again below to store q.
      Pocket* p = *this.get_pp(index);
      if (p == null)
      {
        return;
      }
      // q gets the same type and shape as p, so its bound matches p's and the copy below fits.
      Pocket* q = BridgeModule.NewPock(BridgeModule.PockType(p), BridgeModule.PockShape(p));
      // The byte count is elements times element size. Example: a bound of 10 with an element size
      // of 8 copies 80 bytes.
      ulong n = BridgeModule.PockBound(p) * (ulong)BridgeModule.ElementSize(BridgeModule.PockType(p));
      // For a nested pocket this copies the child pointers themselves, so after the swap those
      // children are reached through q.
      Buffer.MemoryCopy(BridgeModule.PockData(p), BridgeModule.PockData(q), n, n);
      *this.get_pp(index) = q;
      // Marshal.FreeHGlobal releases only the old block itself and doesn't go through FreePock.
      Marshal.FreeHGlobal((IntPtr)p);
    }

    public unsafe IntPtr data(ulong[] index)
    {
      // A bad step throws from get_pp; an empty target slot throws just below.
      Pocket* p = *this.get_pp(index);
      if (p == null)
      {
        throw new AccessException();
      }
      return (IntPtr)BridgeModule.PockData(p);
    }

    public unsafe IntPtr mkarray(Interop.ELTYPES eltype, ulong[] shape, ulong[] index)
    {
      // Walks the path before NewPock, so a bad index throws before any pocket is allocated.
      this.get_pp(index);
      // install frees whatever array was at that slot and returns the new pocket's address.
      return this.install(BridgeModule.NewPock(eltype, shape), index);
    }

    /// <summary>
    /// Gives the array a new shape, keeping its elements in ravel order as far as they go; new
    /// elements are zero. The array always moves to a new block of the new size.
    /// </summary>
    public unsafe void resizearray(ulong[] els, ulong[] index)
    {
      // The slot address is kept so the new block can be stored there without walking the path
      // again.
      Pocket** pp = this.get_pp(index);
      Pocket* p = *pp;
      if (p == null)
      {
        throw new AccessException();
      }
      Interop.ELTYPES t = BridgeModule.PockType(p);
      ulong had = BridgeModule.PockBound(p);
      Pocket* q = BridgeModule.NewPock(t, els);
      // keep is the smaller of the two bounds. Example: 5 elements resized to a bound of 8 keeps
      // 5, and resized to a bound of 3 keeps 3.
      ulong keep = Math.Min(had, BridgeModule.PockBound(q));
      ulong size = (ulong)BridgeModule.ElementSize(t);
      // Copies the first keep elements byte for byte. For NESTED and OBJECT, those are pointers or
      // handles now held by both blocks, so the loop that follows zeroes them in the old block
      // before it is freed.
      Buffer.MemoryCopy(BridgeModule.PockData(p), BridgeModule.PockData(q), keep * size, keep * size);
      // Nested elements and handles past the new end are released with the old block.
      for (ulong j = 0; j < keep && (t == Interop.ELTYPES.NESTED || t == Interop.ELTYPES.OBJECT); j++)
      {
        ((long*)BridgeModule.PockData(p))[j] = 0;
      }
      *pp = q;
      // The new block is stored in the slot before the old one is freed, so the slot never points
      // at a released block.
      BridgeModule.FreePock(p);
    }

    /// <summary>
    /// The shared gate for the numeric readers: the target must hold a pocket with exactly one
    /// element, whatever its shape. An empty slot or a bound of 0 or 2 throws AccessException.
    /// </summary>
    private unsafe Pocket* scalar(ulong[] index)
    {
      Pocket* p = *this.get_pp(index);
      if (p == null || BridgeModule.PockBound(p) != 1)
      {
        throw new AccessException();
      }
      return p;
    }

    public unsafe double pocktodouble(ulong[] index)
    {
      Pocket* p = this.scalar(index);
      // An INT32 value widens to double exactly. Any other element type, such as CHAR or NESTED,
      // throws InvalidCastException.
      switch (BridgeModule.PockType(p))
      {
        case Interop.ELTYPES.INT32:
          return *(int*)BridgeModule.PockData(p);
        case Interop.ELTYPES.DOUBLE:
          return *(double*)BridgeModule.PockData(p);
      }
      throw new InvalidCastException();
    }

    public unsafe int pocktoint32(ulong[] index)
    {
      Pocket* p = this.scalar(index);
      if (BridgeModule.PockType(p) == Interop.ELTYPES.INT32)
      {
        return *(int*)BridgeModule.PockData(p);
      }
      // A non-INT32 scalar goes through pocktodouble, which walks the path again and throws
      // InvalidCastException for types other than DOUBLE.
      double d = this.pocktodouble(index);
      // A whole number in range converts; a fraction can't be an integer.
      if (Math.Floor(d) != d)
      {
        // NaN also fails here, because Math.Floor(NaN) is NaN and NaN never equals itself.
        // Example: 2.5 throws, and 3.0 goes on.
        throw new InvalidCastException();
      }
      // checked makes values outside the int range, including infinities, throw OverflowException.
      // Example: 3.0 gives 3, while 3e9 throws.
      return checked((int)d);
    }

    public unsafe IntPtr doubletopock(double d, ulong[] index)
    {
      this.get_pp(index);
      // An empty shape makes a one-element scalar. The value is written into it before install, so
      // the slot receives a filled pocket.
      Pocket* p = BridgeModule.NewPock(Interop.ELTYPES.DOUBLE, Localp.null_index());
      *(double*)BridgeModule.PockData(p) = d;
      return this.install(p, index);
    }

    public unsafe IntPtr int32topock(int i, ulong[] index)
    {
      this.get_pp(index);
      // Same pattern as doubletopock: path check, scalar build, write, install.
      Pocket* p = BridgeModule.NewPock(Interop.ELTYPES.INT32, Localp.null_index());
      *(int*)BridgeModule.PockData(p) = i;
      return this.install(p, index);
    }

    /// <summary>
    /// Puts in to the prototype of the array at index: a scalar zero for numbers, a blank for
    /// characters, null for references, and for a nested array the prototype of its first item.
    /// False when there is no array.
    /// </summary>
    public unsafe bool prototype(Localp to, ulong[] index)
    {
      // get_pp can still throw for a bad path. False comes only from an empty slot at the target
      // or at a first item.
      Pocket* p = *this.get_pp(index);
      // Descends through first items. Example: a nested pocket whose first item is a char vector
      // stops on that vector. An empty nested pocket stops the loop with its type still NESTED.
      while (p != null && BridgeModule.PockType(p) == Interop.ELTYPES.NESTED && BridgeModule.PockBound(p) > 0)
      {
        p = *(Pocket**)BridgeModule.PockData(p);
      }
      if (p == null)
      {
        return false;
      }
      Interop.ELTYPES t = BridgeModule.PockType(p);
      // A NESTED type here means an empty nested array, whose prototype is built as an INT32
      // scalar; every other type keeps its own element type.
      Pocket* q = BridgeModule.NewPock(t == Interop.ELTYPES.NESTED ? Interop.ELTYPES.INT32 : t, Localp.null_index());
      // Only CHAR needs an explicit value, a blank written into the new scalar's storage.
      if (t == Interop.ELTYPES.CHAR)
      {
        *(char*)BridgeModule.PockData(q) = ' ';
      }
      // to's top-level slot receives q, and install frees whatever pocket to held before.
      to.install(q);
      GC.KeepAlive(this);
      return true;
    }
  }
}
