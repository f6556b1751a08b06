/*
 * Declares a Grid subclass that adds no members to Grid.
 */
using Xamarin.Forms;

namespace IXRIREX
{
    public class ExtendedGrid : Grid
    {
    }
}
