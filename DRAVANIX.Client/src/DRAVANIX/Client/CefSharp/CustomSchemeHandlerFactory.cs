/*
 * Hands CefSharp a new EmbeddedResourceSchemeHandler for every request on the scheme, ignoring the
 * browser, frame and request.
 */
namespace DRAVANIX.Client.CefSharp
{
    class CustomSchemeHandlerFactory : global::CefSharp.ISchemeHandlerFactory
    {
        public const string SchemeName = "embedresource";


        public global::CefSharp.IResourceHandler Create(global::CefSharp.IBrowser browser, global::CefSharp.IFrame frame, string schemeName, global::CefSharp.IRequest request)
        {
            return new EmbeddedResourceSchemeHandler();
        }
    }
}
