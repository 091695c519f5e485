/*
 * Declares the HTTP helper that the managers call; every overload returns a ResponseModel of V and
 * differs only in what it sends: a typed object, nothing, form content or a file path.
 */
using DRAVANIX.Client.Services.NASCommunication;
using DRAVANIX.Core.ResponseModel;
using RestSharp;
using System.Net.Http;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;

namespace DRAVANIX.Client.Services.Contracts
{
    public interface IRestClient
    {
        Task<ResponseModel<V>> Execute<T, V>(T requestObject, string baseUri, string requestUrl);

        /// <summary>
        /// A call with two strings and a literal null third argument binds to the file-path
        /// overload, because that one needs no default values; name pCallback to reach this
        /// overload instead.
        /// </summary>
        Task<ResponseModel<V>> Execute<V>(string baseUri, string requestUrl,
                            RemoteCertificateValidationCallback pCallback = null,
                            bool bDisableAutoRedirect = false, int httpAction = 1, int? timeOutMinutes = null, CancellationToken token = default(CancellationToken));

        Task<ResponseModel<V>> Execute<V>(FormUrlEncodedContent formContent, string baseUri, string requestUrl);

        Task<ResponseModel<V>> Execute<V>(string filePath, string baseUri, string requestUrl);

        Task<ResponseModel<bool>> DownloadFile(string filePath, string baseUri, string requestUrl);
    }
}
