using System;

namespace Telsalin
{
  /// <summary>
  /// An error signalled in APL, as .NET sees it: its APL error number, message, APL stack and
  /// source, and the exception that caused it.
  /// </summary>
  [Serializable]
  public class TelsalinException : Exception
  {
    private readonly string _stack;

    public int ErrorNumber { get; private set; }

    public TelsalinException(int error, string message, string stack, string source, Exception inner) : base(message, inner)
    {
      ErrorNumber = error;
      _stack = stack;
      Source = source;
    }

    public override string StackTrace
    {
      get
      {
        if (_stack == null)
          return base.StackTrace;
        return _stack;
      }
    }
  }
}
