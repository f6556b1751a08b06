/*
 * Defines a web view whose page title flows out to bindings and which can raise an
 * authentication-complete event, plus the arguments for that event. Callers invoke
 * FireAuthenticationCompleteEvent to notify subscribers.
 */
using System;
using Xamarin.Forms;

namespace IXRIREX
{
    public class TitleWebView : WebView
    {

        /// <summary>
        /// OneWayToSource pushes values set on this property to the bound source instead of reading
        /// them from it.
        /// </summary>
        public static readonly BindableProperty PageTitleProperty = BindableProperty.Create<TitleWebView, String>(p => p.PageTitle, default(String), BindingMode.OneWayToSource);

        public string PageTitle
        {
            get { return (string)GetValue(PageTitleProperty); }
            set { SetValue(PageTitleProperty, value); }
        }

        public event AuthenticationCompleteEventHandler OnAuthenticationComplete;

        public void FireAuthenticationCompleteEvent(AuthenticationCompleteEventArgs args)
        {
            // Copying the delegate to a local before the null check means a handler removed
            // between the check and the call cannot leave a null delegate to invoke.
            AuthenticationCompleteEventHandler handler = OnAuthenticationComplete;
            if(handler != null)
            {
                handler(this, args);
            }
        }
    }


    public class AuthenticationCompleteEventArgs : EventArgs
    {
        private bool isAuthenticated;
        private string code;
        private ServiceType service;

        /// <summary>
        /// Success, service and code are fixed here, and code stays null when omitted. Site,
        /// StatusCode and Content remain settable afterwards.
        /// </summary>
        public AuthenticationCompleteEventArgs(bool authenticated, ServiceType service, string code = null)
        {
            this.isAuthenticated = authenticated;
            this.service = service;
            this.code = code;
        }

        public bool IsAuthenticated
        {
            get { return isAuthenticated; }
        }

        public ServiceType Service
        {
            get { return service; }
        }

        public string Code
        {
            get { return code; }
        }

        public string Site { get; set; }
        public System.Net.HttpStatusCode StatusCode { get; set; }
        public string Content { get; set; }
    }
}
