/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace Telsalin
{
  public class Null
  {
    public Null()
    {
    }
  }
}
