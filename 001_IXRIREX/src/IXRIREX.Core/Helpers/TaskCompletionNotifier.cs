/*
 * Empty placeholder class that holds no state and whose constructor does nothing.
 */
namespace IXRIREX.Helpers
{
    public class TaskCompletionNotifier
    {
        #region Constructors & Destructors
        public TaskCompletionNotifier()
        {
        }
        #endregion
    }
}
