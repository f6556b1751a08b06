/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using XLabs.Data;

namespace IXRIREX
{
  public class ObservableCollectionEx
  {
    public ObservableCollectionEx()
    {
    }
  }
}
