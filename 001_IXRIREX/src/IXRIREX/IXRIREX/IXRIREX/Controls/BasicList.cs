/*
 * Declares a list control that extends DynamicListView over plain objects, adding no behaviour.
 */
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace IXRIREX
{
    public class BasicList : DynamicListView<object>
    {


        public BasicList()
        {

        }

    }
}
