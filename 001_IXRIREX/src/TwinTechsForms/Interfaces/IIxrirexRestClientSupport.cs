/*
 * Contract for presenting and dismissing a login view and for running Twitter login against a
 * given client.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IXRIREX
{
    public interface IIxrirexRestClientSupport
    {
        void DismissLoginView();
        void PresentLoginView(Page p);
        Task<bool> ExecuteTwitterLogin(IIxrirexRestClient client);
    }
}
