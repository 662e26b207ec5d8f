namespace Telsalin
{
  /// <summary>
  /// Element types of a pocket. Each element of a NESTED pocket is a Pocket*, and each element of
  /// an OBJECT pocket is a handle (BridgeModule.SaveObject), 0 for null.
  /// </summary>
  public class Interop
  {
    public enum ELTYPES
    {
      INT32,
      DOUBLE,
      CHAR,
      NESTED,
      OBJECT
    }
  }

  /// <summary>
  /// Gives a Localp the interface block of the workspace it belongs to.
  /// </summary>
  internal unsafe interface ISTelsalinProvider
  {
    sTelsalinInterfaces* get_sdyalog();
  }
}
