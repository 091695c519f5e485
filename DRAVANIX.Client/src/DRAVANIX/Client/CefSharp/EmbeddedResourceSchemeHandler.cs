/*
 * Answers a CefSharp request from a resource embedded in the executing assembly. The URL's host,
 * with its first letter upper-cased, plus its path becomes a manifest resource name. The lookup
 * runs on a thread-pool task while the method returns true at once. The callback then cancels if
 * there is no such resource, or continues once length, MIME type, status 200 and stream are set.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using CefSharp;

namespace DRAVANIX.Client.CefSharp
{
    public class EmbeddedResourceSchemeHandler : ResourceHandler
    {
        public override bool ProcessRequestAsync(IRequest request, ICallback callback)
        {
            var uri = new Uri(request.Url);
            var fileName = uri.Authority.Substring(0, 1).ToUpper() + uri.Authority.Substring(1, uri.Authority.Length - 1);
            fileName += uri.AbsolutePath;

            Task.Run(() =>
            {
                using (callback)
                {
                    Stream stream = null;

                    var assembly = Assembly.GetExecutingAssembly();
                    var resourceName = assembly.GetName().Name + "." + fileName.Replace("/", ".");

                    if (assembly.GetManifestResourceInfo(resourceName) != null)
                    {
                        stream = assembly.GetManifestResourceStream(resourceName);
                    }

                    if (stream == null)
                    {
                        callback.Cancel();
                    }
                    else
                    {
                        stream.Position = 0;
                        ResponseLength = stream.Length;

                        // Extensions other than .html, .png and .js leave MimeType at whatever
                        // ResourceHandler already holds.
                        switch (Path.GetExtension(fileName))
                        {
                            case ".html":
                                MimeType = "text/html";
                                break;
                            case ".png":
                                MimeType = "image/png";
                                break;
                            case ".js":
                                MimeType = "application/javascript";
                                break;
                        }
                        
                        StatusCode = (int)System.Net.HttpStatusCode.OK;
                        Stream = stream;
                        callback.Continue();
                    }
                }
            });

            return true;
        }
    }
}
