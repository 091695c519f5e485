// Stand-in for CefSharp (a browser engine, not available here): the scheme-handler types the client's
// embedded-resource scheme implements. ResourceHandler keeps the response a handler fills in.
using System;
using System.IO;

namespace CefSharp
{
    public interface IBrowser
    {
    }

    public interface IFrame
    {
    }

    public interface IRequest
    {
        string Url { get; }
    }

    public interface ICallback : IDisposable
    {
        void Continue();

        void Cancel();
    }

    public interface IResourceHandler
    {
        bool ProcessRequestAsync(IRequest request, ICallback callback);
    }

    public interface ISchemeHandlerFactory
    {
        IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request);
    }

    public class ResourceHandler : IResourceHandler
    {
        public string MimeType { get; set; } = "text/html";

        public Stream Stream { get; set; }

        public int StatusCode { get; set; } = 200;

        public long ResponseLength { get; set; } = -1;

        public virtual bool ProcessRequestAsync(IRequest request, ICallback callback)
        {
            callback.Continue();
            return true;
        }
    }
}
