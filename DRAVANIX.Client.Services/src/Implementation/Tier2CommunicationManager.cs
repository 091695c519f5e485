/*
 * Drives a device's tunnel-configuration HTTP API for the client. It lists, connects, disconnects,
 * removes, adds and modifies tunnels, and it also fetches a provider server list, checks and
 * imports uploaded config files, pings a host, requests a temporary connection, lists network
 * interfaces and downloads a config file. Each public method builds a parameter map that always
 * includes the session id, encodes it with URIHelper onto a path under dravanix/, and sends it
 * through the injected IRestClient. It then maps the device's JSON entity into a ResponseModel,
 * treating an error field of 0 as success. Private helpers turn device tunnel records into
 * NASEntryModel, build the add/modify query, reshape server and interface lists into UI models,
 * and expand error codes into log text. The only mutable state is the certificate-validation
 * callback, which must be set before the requests meant to use it.
 */
using Newtonsoft.Json;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Services.Contracts;
using DRAVANIX.Client.Services.Entities;
using DRAVANIX.Client.Services.Helpers;
using DRAVANIX.Core.Common;
using DRAVANIX.Core.Constants;
using DRAVANIX.Core.ExceptionHandling;
using DRAVANIX.Core.Logger;
using DRAVANIX.Core.ResponseModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Security;

namespace DRAVANIX.Client.Services.Implementation
{
    /// <summary>
    /// Wraps the device's dravanix HTTP API. Every public method catches all exceptions and returns a
    /// ResponseModel instead of throwing. Failure carries the device error code when the device
    /// gave one, and ServiceAccessException is returned as Failure without logging.
    /// </summary>
    public class Tier2CommunicationManager : ManagerBase, ITier2CommunicationManager
    {
        #region Private Variables

        private const string DEFAULT_FLAGPATH = "pack://application:,,,/Resources/Images/Flags/{0}.png";

        /// <summary>
        /// Sent unchanged as the "type" query parameter of the config/show request in
        /// FetchAvailableTunnels. It is kept as a string because the parameter map holds only
        /// strings.
        /// </summary>
        private const string TYPE_FETCHTUNNELS = "65280";

        /// <summary>
        /// Used only by FetchVyprVPNModel. A server whose name matches this text case-insensitively
        /// gets NETHERLANDS_COUNTRYCODE instead of the code derived from its hostname.
        /// </summary>
        private const string NETHERLANDS_COUNTRYNAME = "netherlands";

        private const string NETHERLANDS_COUNTRYCODE = "NL";

        /// <summary>
        /// Log prefixes for each operation. Each one ends in ": " so that either the host address
        /// or the exception logged with it reads as a continuation. LogInCaseOfError appends the
        /// numeric code and its text after the prefix.
        /// </summary>
        private const string ERROR_MESSAGE_FETCHINGTUNNELS = "Error in fetching available tunnels at service layer: ";

        private const string ERROR_MESSAGE_ENABLETUNNEL = "Error in enabling tunnel at service layer: ";

        private const string ERROR_MESSAGE_DISABLETUNNEL = "Error in disabling tunnel at service layer: ";

        private const string ERROR_MESSAGE_DELETETUNNEL = "Error in deleting tunnel at service layer: ";

        private const string ERROR_MESSAGE_ADDTUNNEL = "Error in adding tunnel at service layer: ";

        private const string ERROR_MESSAGE_EDITTUNNEL = "Error in editing tunnel at service layer: ";

        private const string ERROR_MESSAGE_VYPRVPNSERVERS = "Error in fetching VyprVPN Servers at service layer: ";

        private const string ERROR_MESSAGE_UPLOADFILEFORVYPRVPNFAILED = "Error while uploading OpenVPN file at service layer: ";

        private const string ERROR_MESSAGE_VYPRVPNPROFILECREATIONFAILED = "Error while creating VyprVPN client profile at service layer: ";

        private const string ERROR_MESSAGE_VIRTUALACCOUNTCREATION = "Error while creating a Virtual account at service layer: ";

        private const string ERROR_MESSAGE_GETTINGINTERFACES = "Error while getting interfaces for a Tier 1 NAS at service layer: ";

        private const string ERROR_MESSAGE_DOWNLOADFILE = "Error while downloading file at service layer: ";

        /// <summary>
        /// Every request goes through this injected client. The shown code calls it in three
        /// shapes: Execute with a callback, Execute with a file path for uploads, and DownloadFile.
        /// </summary>
        private readonly IRestClient restClient;

        /// <summary>
        /// Null until SetSSLValidationCallback runs. It is read afresh each time a request is sent,
        /// and it is handed only to the Execute overload that takes base address, relative URI and
        /// callback.
        /// </summary>
        private RemoteCertificateValidationCallback validation_callback;

        #endregion Private Variables

        #region Constructor

        /// <summary>
        /// The logger goes to ManagerBase, which exposes it as the Logger property used throughout.
        /// The rest client is stored as is, and all requests depend on it.
        /// </summary>
        public Tier2CommunicationManager(IRestClient restClient, ILogger logger)
            : base(logger)
        {
            this.restClient = restClient;
            // Starts with no custom certificate check. Until a callback is set, requests pass null
            // to the rest client.
            validation_callback = null;
        }

        #endregion Constructor

        /// <summary>
        /// Replaces the callback used by later tunnel, server-list, ping, temporary-connection and
        /// interface requests. A request already in flight keeps whatever value it read. The
        /// upload, import and download calls never receive this callback.
        /// </summary>
        public void SetSSLValidationCallback(RemoteCertificateValidationCallback callback)
        {
            validation_callback = callback;
        }

        #region Public Members

        /// <summary>
        /// This method fetches available tunnels in the device
        /// </summary>
        /// <param name="sid">SId for the device</param>
        /// <returns>List of tier 2 NAS models</returns>
        public async Task<ResponseModel<List<NASEntryModel>>> FetchAvailableTunnels(string sid, string hostAddress)
        {
            ResponseModel<List<NASEntryModel>> response = null;
            try
            {
                string baseURI = hostAddress;

                // The config/show request needs only the session id and the fixed type value. Any
                // other tunnel detail comes back in the response.
                Dictionary<string, string> requestParameteres = new Dictionary<string, string>
                {
                    { "sid", sid },
                    { "type", TYPE_FETCHTUNNELS }
                };

                // The relative URI is joined to hostAddress by the rest client. Only the query
                // part is encoded by URIHelper, so sid values with reserved characters are escaped
                // while the path stays literal.
                string requestURI = "dravanix/config/show?" + URIHelper.EncodeRequestParameters(requestParameteres);
                // ConfigureAwait(false) lets the remainder resume off the caller's synchronization
                // context. Nothing after this await touches UI objects, so the continuation can
                // run on any thread.
                ResponseModel<TunnelsResponseEntity> tunnelsResponseModel = await restClient.Execute<TunnelsResponseEntity>(baseURI, requestURI, validation_callback).ConfigureAwait(false);
                // Of all the public methods, only this one also requires the rest client's
                // ServiceOperationResult to be Success. The others decide success from the parsed
                // body alone. A body with error 0 but a non-Success transport result therefore
                // falls to the failure branch.
                if (tunnelsResponseModel.Data != null && tunnelsResponseModel.ServiceOperationResult == ServiceOperationResult.Success && tunnelsResponseModel.Data.error == 0)
                {
                    List<NASEntryModel> tunnelsResponse = new List<NASEntryModel>();
                    // A successful reply with no tunnel array still counts as success. The caller
                    // gets an empty list, never null, so it can bind it directly.
                    if (tunnelsResponseModel.Data.data != null)
                    {
                        // Each record is converted by FetchTunnelModel. If any one conversion
                        // throws, for example on a non-numeric field, the whole call ends in the
                        // general catch as Failure and no partial list is returned.
                        foreach (Tier2Tunnel tunnel in tunnelsResponseModel.Data.data)
                        {
                            NASEntryModel tierTwoTunnel = FetchTunnelModel(tunnel);
                            tunnelsResponse.Add(tierTwoTunnel);
                        }
                    }

                    response = new ResponseModel<List<NASEntryModel>>()
                    {
                        ServiceOperationResult = ServiceOperationResult.Success,
                        Data = tunnelsResponse
                    };
                }
                else
                {
                    // Two kinds of failure reach here with a parsed body. One is a device error
                    // code, logged with its text. The other is error 0 with a non-Success
                    // transport result, logged with the host address.
                    if (tunnelsResponseModel.Data != null)
                    {
                        if (tunnelsResponseModel.Data.error != 0)
                        {
                            // error
                            LogInCaseOfError(ERROR_MESSAGE_FETCHINGTUNNELS, tunnelsResponseModel.Data.error);
                        }
                        else
                        {
                            Logger.LogError(ERROR_MESSAGE_FETCHINGTUNNELS + baseURI);
                        }

                        // ErrorCode copies the device code. In the transport-failure case it is 0,
                        // so callers must look at ServiceOperationResult first and treat ErrorCode
                        // as detail only.
                        response = new ResponseModel<List<NASEntryModel>>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Failure,
                            ErrorCode = tunnelsResponseModel.Data.error
                        };
                    }
                    else
                    {
                        Logger.LogError(ERROR_MESSAGE_FETCHINGTUNNELS + baseURI);
                        // With no parsed body, the rest client's own ServiceOperationResult is
                        // passed through unchanged rather than forced to Failure. This preserves
                        // whatever status the transport layer reported.
                        response = new ResponseModel<List<NASEntryModel>>()
                        {
                            ServiceOperationResult = tunnelsResponseModel.ServiceOperationResult
                        };
                    }
                }
            }
            catch (ServiceAccessException)
            {
                response = new ResponseModel<List<NASEntryModel>>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
            }
            catch (Exception ex)
            {
                response = new ResponseModel<List<NASEntryModel>>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
                Logger.LogError(ERROR_MESSAGE_FETCHINGTUNNELS, ex);
            }

            return response;
        }

        /// <summary>
        /// This method enables a tunnel
        /// </summary>        
        /// <param name="index">Tunnel index for it to be enabled</param>
        /// <param name="sid">SId for the device</param>
        /// <returns>Enabled tunnel model</returns>
        public async Task<ResponseModel<NASEntryModel>> EnableTunnel(string vpnType, string index, string sid, string hostAddress)
        {
            ResponseModel<NASEntryModel> response = null;
            try
            {
                string baseURI = hostAddress;

                // Connect, disconnect and remove all send the same three parameters. The device
                // picks the tunnel by type plus index, so both must come from the same record
                // returned by FetchAvailableTunnels. A null index throws on ToString here and ends
                // as a logged Failure.
                Dictionary<string, string> requestParameteres = new Dictionary<string, string>
                {
                    { "sid", sid },
                    { "type", vpnType },
                    { "index", index.ToString() }
                };

                string requestURI = "dravanix/config/connect?" + URIHelper.EncodeRequestParameters(requestParameteres);

                // The reply carries the single tunnel record after the action. Success is decided
                // from the body's error code and record, not from the transport result.
                ResponseModel<TunnelActionResponseEntity> enableTunnelResponseModel = await restClient.Execute<TunnelActionResponseEntity>(baseURI, requestURI, validation_callback).ConfigureAwait(false);
                if (enableTunnelResponseModel.Data != null)
                {
                    // Success needs both a record and error 0. If the device returns error 0
                    // without a record, the call is treated as a failure, because there is nothing
                    // to turn into a NASEntryModel.
                    if (enableTunnelResponseModel.Data.data != null && enableTunnelResponseModel.Data.error == 0)
                    {
                        response = new ResponseModel<NASEntryModel>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Success,
                            Data = FetchTunnelModel(enableTunnelResponseModel.Data.data),
                        };
                    }
                    else
                    {
                        if (enableTunnelResponseModel.Data.error != 0)
                        {
                            // error
                            LogInCaseOfError(ERROR_MESSAGE_ENABLETUNNEL, enableTunnelResponseModel.Data.error);
                        }
                        else
                        {
                            Logger.LogError(ERROR_MESSAGE_ENABLETUNNEL + baseURI);
                        }

                        // ErrorCode is the device code when one was given, and 0 when the only
                        // problem was a missing record.
                        response = new ResponseModel<NASEntryModel>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Failure,
                            ErrorCode = enableTunnelResponseModel.Data.error
                        };
                    }
                }
                else
                {
                    Logger.LogError(ERROR_MESSAGE_ENABLETUNNEL + baseURI);
                    // No parsed body means the status from the rest client is returned as is, with
                    // no data and no error code.
                    response = new ResponseModel<NASEntryModel>()
                    {
                        ServiceOperationResult = enableTunnelResponseModel.ServiceOperationResult
                    };
                }
            }
            catch (ServiceAccessException)
            {
                response = new ResponseModel<NASEntryModel>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
            }
            catch (Exception ex)
            {
                response = new ResponseModel<NASEntryModel>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
                Logger.LogError(ERROR_MESSAGE_ENABLETUNNEL, ex);
            }

            return response;
        }

        /// <summary>
        /// This method disables a tunnel
        /// </summary>
        /// <param name="index">Tunnel index for it to be disabled</param>
        /// <param name="sid">SId for the device</param>
        /// <returns>Disabled tunnel model</returns>
        public async Task<ResponseModel<NASEntryModel>> DisableTunnel(string vpnType, string index, string sid, string hostAddress)
        {
            ResponseModel<NASEntryModel> response = null;
            try
            {
                string baseURI = hostAddress;

                Dictionary<string, string> requestParameteres = new Dictionary<string, string>
                {
                    { "sid", sid },
                    { "type", vpnType },
                    { "index", index.ToString() }
                };

                // Same request shape as EnableTunnel, aimed at the disconnect action. The
                // refreshed record in the reply lets the caller update its row without listing all
                // tunnels again.
                string requestURI = "dravanix/config/disconnect?" + URIHelper.EncodeRequestParameters(requestParameteres);

                ResponseModel<TunnelActionResponseEntity> disableTunnelResponseModel = await restClient.Execute<TunnelActionResponseEntity>(baseURI, requestURI, validation_callback).ConfigureAwait(false);
                if (disableTunnelResponseModel.Data != null)
                {
                    // The checks run in the reverse order of EnableTunnel's, but both must hold,
                    // so the outcome is the same.
                    if (disableTunnelResponseModel.Data.error == 0 && disableTunnelResponseModel.Data.data != null)
                    {
                        response = new ResponseModel<NASEntryModel>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Success,
                            Data = FetchTunnelModel(disableTunnelResponseModel.Data.data),
                        };
                    }
                    else
                    {
                        if (disableTunnelResponseModel.Data.error != 0)
                        {
                            // error
                            LogInCaseOfError(ERROR_MESSAGE_DISABLETUNNEL, disableTunnelResponseModel.Data.error);
                        }
                        else
                        {
                            Logger.LogError(string.Format(ERROR_MESSAGE_DISABLETUNNEL, baseURI));
                        }

                        response = new ResponseModel<NASEntryModel>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Failure,
                            ErrorCode = disableTunnelResponseModel.Data.error
                        };
                    }
                }
                else
                {
                    Logger.LogError(string.Format(ERROR_MESSAGE_DISABLETUNNEL, baseURI));
                    // Mirrors EnableTunnel: the rest client's status passes through. Data is set
                    // to null explicitly, which matches the default for a reference type.
                    response = new ResponseModel<NASEntryModel>()
                    {
                        ServiceOperationResult = disableTunnelResponseModel.ServiceOperationResult,
                        Data = null
                    };
                }
            }
            catch (ServiceAccessException)
            {
                response = new ResponseModel<NASEntryModel>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
            }
            catch (Exception ex)
            {
                response = new ResponseModel<NASEntryModel>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
                Logger.LogError(ERROR_MESSAGE_DISABLETUNNEL, ex);
            }

            return response;
        }

        /// <summary>
        /// This method deletes a tunnel
        /// </summary>        
        /// <param name="index">Tunnel index for it to be deleted</param>
        /// <param name="sid">SId for the device</param>
        /// <returns>Api response model</returns>
        public async Task<ResponseModel<int>> DeleteTunnel(string vpnType, string index, string sid, string hostAddress)
        {
            ResponseModel<int> response = null;
            try
            {
                string baseURI = hostAddress;

                Dictionary<string, string> requestParameteres = new Dictionary<string, string>
                {
                    { "sid", sid },
                    { "type", vpnType },
                    { "index", index.ToString() }
                };

                // Removal returns only an error code, so this method's Data is an int rather than
                // a tunnel model.
                string requestURI = "dravanix/config/remove?" + URIHelper.EncodeRequestParameters(requestParameteres);

                ResponseModel<TunnelDeletionResponse> deltetTunnelResponse = await restClient.Execute<TunnelDeletionResponse>(baseURI, requestURI, validation_callback).ConfigureAwait(false);
                if (deltetTunnelResponse.Data != null)
                {
                    // On success Data holds the device code, which is 0 here. Callers can
                    // therefore test either Data == 0 or ServiceOperationResult.
                    if (deltetTunnelResponse.Data.error == 0)
                    {
                        response = new ResponseModel<int>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Success,
                            Data = deltetTunnelResponse.Data.error
                        };
                    }
                    else
                    {
                        LogInCaseOfError(ERROR_MESSAGE_DELETETUNNEL, deltetTunnelResponse.Data.error);
                        // On a device error, the code is placed in both Data and ErrorCode. For
                        // example, a reply with error 30 gives Failure with Data 30 and ErrorCode
                        // 30.
                        response = new ResponseModel<int>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Failure,
                            Data = deltetTunnelResponse.Data.error,
                            ErrorCode = deltetTunnelResponse.Data.error
                        };
                    }
                }
                else
                {
                    Logger.LogError(ERROR_MESSAGE_DELETETUNNEL + baseURI);
                    // int.MinValue marks a reply with no parsed body, which can never be confused
                    // with a device error code. The status is the rest client's own.
                    response = new ResponseModel<int>()
                    {
                        ServiceOperationResult = deltetTunnelResponse.ServiceOperationResult,
                        Data = int.MinValue
                    };
                }
            }
            catch (ServiceAccessException)
            {
                // The catch paths leave Data at its default of 0, which matches the success value.
                // Only ServiceOperationResult separates a thrown exception from a completed
                // removal.
                response = new ResponseModel<int>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
            }
            catch (Exception ex)
            {
                response = new ResponseModel<int>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
                Logger.LogError(ERROR_MESSAGE_DELETETUNNEL, ex);
            }

            return response;
        }

        /// <summary>
        /// This method adds new tunnel
        /// </summary>
        /// <param name="tunnel">Add tunnel request model</param>
        /// <param name="sid">SId for the device</param>
        /// <returns>Added tunnel model</returns>
        public async Task<ResponseModel<NASEntryModel>> AddNewTunnel(NASEntryModel tunnel, string sid, string hostAddress)
        {
            ResponseModel<NASEntryModel> response = null;
            try
            {
                string baseURI = hostAddress;
                // The caller's model is changed in place. The name is run through UrlDualEncode
                // before the query is built, so ReturnRequestParametersQueryString picks up the
                // encoded form.
                tunnel.Name = URIHelper.UrlDualEncode(tunnel.Name);
                // The add request carries the full tunnel definition built from the model. The
                // false flag leaves out the index, which the device assigns itself.
                string requestURI = "dravanix/config/add?" + ReturnRequestParametersQueryString(tunnel, sid, false);
                ResponseModel<TunnelActionResponseEntity> addTunnelResponseModel = await restClient.Execute<TunnelActionResponseEntity>(baseURI, requestURI, validation_callback).ConfigureAwait(false);
                // Restores the caller's name after the request. The model handed in ends up with
                // its original name once a reply has been received.
                tunnel.Name = URIHelper.UrlDualDecode(tunnel.Name);
                if (addTunnelResponseModel.Data != null)
                {
                    if (addTunnelResponseModel.Data.data != null && addTunnelResponseModel.Data.error == 0)
                    {
                        response = new ResponseModel<NASEntryModel>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Success,
                            Data = FetchTunnelModel(addTunnelResponseModel.Data.data)
                        };
                    }
                    else
                    {
                        if (addTunnelResponseModel.Data.error != 0)
                        {
                            // error
                            LogInCaseOfError(ERROR_MESSAGE_ADDTUNNEL, addTunnelResponseModel.Data.error);
                        }
                        else
                        {
                            Logger.LogError(ERROR_MESSAGE_ADDTUNNEL + baseURI);
                        }

                        response = new ResponseModel<NASEntryModel>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Failure,
                            ErrorCode = addTunnelResponseModel.Data.error
                        };
                    }
                }
                else
                {
                    Logger.LogError(ERROR_MESSAGE_ADDTUNNEL + baseURI);
                    // Unlike EditTunnel, a reply with no parsed body is always reported as Failure
                    // here, whatever status the rest client gave.
                    response = new ResponseModel<NASEntryModel>()
                    {
                        ServiceOperationResult = ServiceOperationResult.Failure,
                        Data = null
                    };
                }
            }
            catch (ServiceAccessException)
            {
                response = new ResponseModel<NASEntryModel>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
            }
            catch (Exception ex)
            {
                response = new ResponseModel<NASEntryModel>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
                Logger.LogError(ERROR_MESSAGE_ADDTUNNEL, ex);
            }

            return response;
        }

        /// <summary>
        /// This method fetches the model for the tunnel edited
        /// </summary>
        /// <param name="sid">SID for the device</param>
        /// <returns>Modified tunnel model</returns>
        public async Task<ResponseModel<NASEntryModel>> EditTunnel(NASEntryModel tunnel, string sid, string hostAddress)
        {
            ResponseModel<NASEntryModel> response = null;
            try
            {
                string baseURI = hostAddress;
                // Same in-place encode, send and decode round trip as AddNewTunnel, so the
                // caller's name is restored after a reply.
                tunnel.Name = URIHelper.UrlDualEncode(tunnel.Name);
                // The true flag adds the "index" parameter from tunnel.Index. That is how the
                // device knows which existing entry to modify, so the model must carry the index
                // from an earlier fetch.
                string requestURI = "dravanix/config/modify?" + ReturnRequestParametersQueryString(tunnel, sid, true);
                ResponseModel<TunnelActionResponseEntity> editTunnelResponseModel = await restClient.Execute<TunnelActionResponseEntity>(baseURI, requestURI, validation_callback).ConfigureAwait(false);
                tunnel.Name = URIHelper.UrlDualDecode(tunnel.Name);
                if (editTunnelResponseModel.Data != null)
                {
                    if (editTunnelResponseModel.Data.data != null && editTunnelResponseModel.Data.error == 0)
                    {
                        response = new ResponseModel<NASEntryModel>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Success,
                            Data = FetchTunnelModel(editTunnelResponseModel.Data.data)
                        };
                    }
                    else
                    {
                        if (editTunnelResponseModel.Data.error != 0)
                        {
                            // error
                            LogInCaseOfError(ERROR_MESSAGE_EDITTUNNEL, editTunnelResponseModel.Data.error);
                        }
                        else
                        {
                            Logger.LogError(string.Format(ERROR_MESSAGE_EDITTUNNEL, baseURI));
                        }

                        response = new ResponseModel<NASEntryModel>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Failure,
                            ErrorCode = editTunnelResponseModel.Data.error
                        };
                    }
                }
                else
                {
                    Logger.LogError(ERROR_MESSAGE_EDITTUNNEL + baseURI);
                    // Here the rest client's status is passed through for a missing body, as in
                    // the enable and disable calls.
                    response = new ResponseModel<NASEntryModel>()
                    {
                        ServiceOperationResult = editTunnelResponseModel.ServiceOperationResult,
                        Data = null
                    };
                }
            }
            catch (ServiceAccessException)
            {
                response = new ResponseModel<NASEntryModel>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
            }
            catch (Exception ex)
            {
                response = new ResponseModel<NASEntryModel>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
                Logger.LogError(ERROR_MESSAGE_EDITTUNNEL, ex);
            }

            return response;
        }

        /// <summary>
        /// This method fetches the list of VyprVPN servers from the Zenratec Api
        /// </summary>
        /// <param name="hostAddress">Host address of the Tier 2 device</param>
        /// <param name="sid">Session ID of the user</param>
        /// <param name="vyprVPNUsername">vyprVPN username for the user</param>
        /// <param name="vyprVPNPassword">vyprVPN Password for the user</param>
        /// <returns>VyprVPN model</returns>
        public async Task<ResponseModel<VyprVPNModel>> GetVyprVPNServers(string hostAddress, string sid, string vyprVPNUsername, string vyprVPNPassword)
        {
            ResponseModel<VyprVPNModel> response = null;
            try
            {
                string baseURI = hostAddress;
                // The provider credentials travel as query parameters alongside the session id.
                // They are encoded by URIHelper like any other value.
                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    { "sid", sid },
                    { "username", vyprVPNUsername },
                    { "password", vyprVPNPassword }
                };

                string requestURI = "dravanix/provider/goldenfrog?" + URIHelper.EncodeRequestParameters(parameters);

                ResponseModel<VyprVPNServerListResponseEntity> vyprVPNServerListResponse = await restClient.Execute<VyprVPNServerListResponseEntity>(baseURI, requestURI, validation_callback).ConfigureAwait(false);
                // When no body is parsed, the method returns Failure.
                // The upload, import, ping and interface calls share this shape.
                if (vyprVPNServerListResponse.Data != null)
                {
                    if (vyprVPNServerListResponse.Data.Data != null && vyprVPNServerListResponse.Data.error == 0)
                    {
                        // Only the inner payload is reshaped by FetchVyprVPNModel. If that
                        // reshaping throws, for example on a short hostname, the general catch
                        // returns Failure.
                        response = new ResponseModel<VyprVPNModel>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Success,
                            Data = FetchVyprVPNModel(vyprVPNServerListResponse.Data.Data)
                        };
                    }
                    else
                    {
                        if (vyprVPNServerListResponse.Data.error != 0)
                        {
                            // error
                            LogInCaseOfError(ERROR_MESSAGE_VYPRVPNSERVERS, vyprVPNServerListResponse.Data.error);
                            response = new ResponseModel<VyprVPNModel>()
                            {
                                ServiceOperationResult = ServiceOperationResult.Failure,
                                ErrorCode = vyprVPNServerListResponse.Data.error
                            };
                        }
                        else
                        {
                            Logger.LogError(ERROR_MESSAGE_VYPRVPNSERVERS + baseURI);
                            response = new ResponseModel<VyprVPNModel>()
                            {
                                ServiceOperationResult = ServiceOperationResult.Failure
                            };
                        }
                    }
                }
                else
                {
                    Logger.LogError(ERROR_MESSAGE_VYPRVPNSERVERS + baseURI);
                    response = new ResponseModel<VyprVPNModel>()
                    {
                        ServiceOperationResult = ServiceOperationResult.Failure
                    };
                }
            }
            catch (ServiceAccessException)
            {
                response = new ResponseModel<VyprVPNModel>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
            }
            catch (Exception ex)
            {
                response = new ResponseModel<VyprVPNModel>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
                Logger.LogError(ERROR_MESSAGE_VYPRVPNSERVERS, ex);
            }

            return response;
        }

        /// <summary>
        /// This method uploads an OpenVPN file to Tier 2 and fetches the server IP Address
        /// </summary>        
        /// <param name="sid">SID of the current session</param>
        /// <param name="filePath">File path of the uploaded OpenVPN file</param>
        /// <returns>OpenVPN settings response</returns>
        public async Task<ResponseModel<OpenVPNSettingsResponseEntity>> UploadOpenVPNFile(string hostAddress, string sid, string filePath)
        {
            ResponseModel<OpenVPNSettingsResponseEntity> response = null;
            try
            {
                string baseURI = hostAddress;
                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    { "sid", sid }
                };

                // Asks the device to check an uploaded config file. The file body is sent
                // separately from this query.
                string uploadURI = "dravanix/config/check?" + URIHelper.EncodeRequestParameters(parameters);

                // Uses the file-upload overload of Execute, which takes the local path first and
                // is given no certificate callback.
                ResponseModel<OpenVPNSettingsResponseEntity> openVPNFileResponse = await restClient.Execute<OpenVPNSettingsResponseEntity>(filePath, baseURI, uploadURI).ConfigureAwait(false);
                if (openVPNFileResponse.Data != null)
                {
                    if (openVPNFileResponse.Data.data != null && openVPNFileResponse.Data.error == 0)
                    {
                        // Unlike the tunnel methods, the whole response entity, including its
                        // error field, becomes Data. The caller reads the parsed settings from its
                        // data member.
                        response = new ResponseModel<OpenVPNSettingsResponseEntity>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Success,
                            Data = openVPNFileResponse.Data
                        };
                    }
                    else
                    {
                        if (openVPNFileResponse.Data.error != 0)
                        {
                            // error
                            LogInCaseOfError(ERROR_MESSAGE_VYPRVPNSERVERS, openVPNFileResponse.Data.error);
                            response = new ResponseModel<OpenVPNSettingsResponseEntity>()
                            {
                                ServiceOperationResult = ServiceOperationResult.Failure,
                                ErrorCode = openVPNFileResponse.Data.error
                            };
                        }
                        else
                        {
                            Logger.LogError(ERROR_MESSAGE_VYPRVPNSERVERS + baseURI);
                            response = new ResponseModel<OpenVPNSettingsResponseEntity>()
                            {
                                ServiceOperationResult = ServiceOperationResult.Failure
                            };
                        }
                    }
                }
                else
                {
                    Logger.LogError(ERROR_MESSAGE_UPLOADFILEFORVYPRVPNFAILED + baseURI);
                    response = new ResponseModel<OpenVPNSettingsResponseEntity>()
                    {
                        ServiceOperationResult = ServiceOperationResult.Failure
                    };
                }
            }
            catch (ServiceAccessException)
            {
                response = new ResponseModel<OpenVPNSettingsResponseEntity>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
            }
            catch (Exception ex)
            {
                response = new ResponseModel<OpenVPNSettingsResponseEntity>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
                Logger.LogError(ERROR_MESSAGE_UPLOADFILEFORVYPRVPNFAILED, ex);
            }

            return response;
        }

        /// <summary>
        /// This method creates VyprVPN profile for the user
        /// </summary>
        /// <param name="clientRequest">VyprVPN Request model</param>
        /// <returns>VyprVPN Response Model</returns>
        public async Task<ResponseModel<OpenVPNClientResponseEntity>> CreateOpenVPNProfile(string hostAddress, OpenVPNClientRequestEntity clientRequest, string sid, string filePath, bool isVyprVPNProfile = true)
        {
            ResponseModel<OpenVPNClientResponseEntity> response = null;
            try
            {
                string baseURI = hostAddress;
                // The import request combines tunnel identity, credentials, metadata and reconnect
                // choice in the query. The config file itself is uploaded from filePath.
                Dictionary<string, string> parameters = new Dictionary<string, string>();

                parameters.Add("sid", sid);
                // A fixed type value for every import made through this method, whatever the
                // profile kind.
                parameters.Add("type", "1024");
                // The name is encoded into the parameter map only; clientRequest.TunnelName itself
                // is left unchanged, unlike the in-place handling in AddNewTunnel.
                parameters.Add("name", URIHelper.UrlDualEncode(clientRequest.TunnelName));

                // When isVyprVPNProfile is true, which is the default, the literal suffix "|nan"
                // is appended to the user name. For example, user "alice" is sent as "alice|nan".
                // Otherwise the name is sent unchanged.
                if (isVyprVPNProfile)
                {
                    parameters.Add("user", clientRequest.Username + "|nan");
                }
                else
                {
                    parameters.Add("user", clientRequest.Username);
                }

                parameters.Add("pass", clientRequest.Password);
                // The metadata object is serialized to JSON with Newtonsoft.Json and carried as
                // one query value. FetchTunnelModel later reads it back from the tunnel record.
                parameters.Add("metadata", JsonConvert.SerializeObject(clientRequest.TunnelMetadata));
                parameters.Add("reconnect", URIHelper.GetBooleanParam(clientRequest.CanReconnect));

                string createProfileRequestURI = "/dravanix/config/import?" + URIHelper.EncodeRequestParameters(parameters);

                // Same upload overload as UploadOpenVPNFile, with the import URI in place of the
                // check URI.
                ResponseModel<OpenVPNClientResponseEntity> openVPNFileResponse = await restClient.Execute<OpenVPNClientResponseEntity>(filePath, baseURI, createProfileRequestURI);
                if (openVPNFileResponse.Data != null)
                {
                    if (openVPNFileResponse.Data.data != null && openVPNFileResponse.Data.error == 0)
                    {
                        response = new ResponseModel<OpenVPNClientResponseEntity>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Success,
                            Data = openVPNFileResponse.Data
                        };
                    }
                    else
                    {
                        if (openVPNFileResponse.Data.error != 0)
                        {
                            // error
                            LogInCaseOfError(ERROR_MESSAGE_VYPRVPNSERVERS, openVPNFileResponse.Data.error);
                            response = new ResponseModel<OpenVPNClientResponseEntity>()
                            {
                                ServiceOperationResult = ServiceOperationResult.Failure,
                                ErrorCode = openVPNFileResponse.Data.error
                            };
                        }
                        else
                        {
                            Logger.LogError(ERROR_MESSAGE_VYPRVPNSERVERS + baseURI);
                            response = new ResponseModel<OpenVPNClientResponseEntity>()
                            {
                                ServiceOperationResult = ServiceOperationResult.Failure
                            };
                        }
                    }
                }
                else
                {
                    Logger.LogError(ERROR_MESSAGE_VYPRVPNPROFILECREATIONFAILED + baseURI);
                    response = new ResponseModel<OpenVPNClientResponseEntity>()
                    {
                        ServiceOperationResult = ServiceOperationResult.Failure
                    };
                }
            }
            catch (ServiceAccessException)
            {
                response = new ResponseModel<OpenVPNClientResponseEntity>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
            }
            catch (Exception ex)
            {
                response = new ResponseModel<OpenVPNClientResponseEntity>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
                Logger.LogError(ERROR_MESSAGE_VYPRVPNPROFILECREATIONFAILED, ex);
            }

            return response;
        }

        /// <summary>
        /// This method fetches the model for the VyprVPN Server latency
        /// </summary>        
        /// <param name="vyprVPNIPAddress">Ip Address of the VyprVPN server</param>
        /// <param name="sid">Session ID for the device</param>
        public async Task<ResponseModel<string>> GetLatencyForVyprVPNServer(string hostAddress, string sid, string vyprVPNIPAddress)
        {
            ResponseModel<string> response = null;
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    { "sid", sid },
                    { "host", vyprVPNIPAddress }
                };

                // Asks the device to ping the given host and report the result. The host value is
                // also the key looked up in the reply.
                string requestURI = "/dravanix/misc/ping?" + URIHelper.EncodeRequestParameters(parameters);

                ResponseModel<VyprVPNLatencyResponseEntity> vyprVpnServerLatencyResponse = await restClient.Execute<VyprVPNLatencyResponseEntity>(hostAddress, requestURI, validation_callback).ConfigureAwait(false);
                if (vyprVpnServerLatencyResponse.Data != null)
                {
                    if (vyprVpnServerLatencyResponse.Data.data != null && vyprVpnServerLatencyResponse.Data.error == 0)
                    {                        
                        // The reply's fields are searched for a key exactly equal to the requested
                        // address, using ordinal, case-sensitive comparison. If no key matches,
                        // First throws, and the general catch turns it into a logged Failure. The
                        // matching value is returned as a string.
                        response = new ResponseModel<string>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Success,
                            Data = vyprVpnServerLatencyResponse.Data.data.fields.Where(x => x.Key.Equals(vyprVPNIPAddress)).First().Value.ToString(),
                        };
                    }
                    else
                    {
                        if (vyprVpnServerLatencyResponse.Data.error != 0)
                        {
                            // error
                            LogInCaseOfError(ERROR_MESSAGE_VYPRVPNSERVERS, vyprVpnServerLatencyResponse.Data.error);
                            response = new ResponseModel<string>()
                            {
                                ServiceOperationResult = ServiceOperationResult.Failure,
                                ErrorCode = vyprVpnServerLatencyResponse.Data.error
                            };
                        }
                        else
                        {
                            Logger.LogError(ERROR_MESSAGE_VYPRVPNSERVERS + hostAddress);
                            response = new ResponseModel<string>()
                            {
                                ServiceOperationResult = ServiceOperationResult.Failure
                            };
                        }
                    }                    
                }
                else
                {
                    Logger.LogError(ERROR_MESSAGE_VYPRVPNSERVERS + hostAddress);
                    response = new ResponseModel<string>()
                    {
                        ServiceOperationResult = ServiceOperationResult.Failure
                    };
                }
            }
            catch (ServiceAccessException)
            {
                response = new ResponseModel<string>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
            }
            catch (Exception ex)
            {
                response = new ResponseModel<string>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
                Logger.LogError(ERROR_MESSAGE_VYPRVPNPROFILECREATIONFAILED, ex);
            }

            return response;
        }

        /// <summary>
        /// This method fetches the VNAT key
        /// </summary>
        /// <param name="hostAddress">Tier 2 Host Address</param>
        /// <param name="sid">SID for the device</param>
        /// <param name="macAddress">MAC address for the device</param>
        /// <param name="deviceName">Device name</param>
        /// <param name="nat">Nat for the device</param>
        public async Task<ResponseModel<string>> CreateVirtualAccount(string hostAddress, string sid, string macAddress, string deviceName, string nat)
        {
            ResponseModel<string> response = null;
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    { "sid", sid },
                    { "mac", macAddress },
                    { "device", deviceName },
                    { "nat", nat }
                };

                // Sends the MAC address, device name and NAT value to request a temporary
                // connection. The reply's data is a plain string.
                string requestURI = "/dravanix/connection/temporary?" + URIHelper.EncodeRequestParameters(parameters);
                ResponseModel<VirtualAccountResponseEntity> virtualAccountResponse = await restClient.Execute<VirtualAccountResponseEntity>(hostAddress, requestURI, validation_callback).ConfigureAwait(false);
                if (virtualAccountResponse.Data != null)
                {
                    // An empty or null string counts as failure even when the error code is 0. In
                    // that case Failure is returned without an ErrorCode.
                    if (string.IsNullOrEmpty(virtualAccountResponse.Data.data) == false && virtualAccountResponse.Data.error == 0)
                    {                        
                        response = new ResponseModel<string>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Success,
                            Data = virtualAccountResponse.Data.data,
                        };
                    }
                    else
                    {
                        if (virtualAccountResponse.Data.error != 0)
                        {
                            // error
                            LogInCaseOfError(ERROR_MESSAGE_VIRTUALACCOUNTCREATION, virtualAccountResponse.Data.error);
                            response = new ResponseModel<string>()
                            {
                                ServiceOperationResult = ServiceOperationResult.Failure,
                                ErrorCode = virtualAccountResponse.Data.error
                            };
                        }
                        else
                        {
                            Logger.LogError(ERROR_MESSAGE_VIRTUALACCOUNTCREATION + hostAddress);
                            response = new ResponseModel<string>()
                            {
                                ServiceOperationResult = ServiceOperationResult.Failure
                            };
                        }
                    }
                }
                else
                {
                    Logger.LogError(ERROR_MESSAGE_VIRTUALACCOUNTCREATION + hostAddress);
                    response = new ResponseModel<string>()
                    {
                        ServiceOperationResult = ServiceOperationResult.Failure
                    };
                }
            }
            catch (ServiceAccessException)
            {
                response = new ResponseModel<string>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
            }
            catch(Exception ex)
            {
                response = new ResponseModel<string>()
                 {
                     ServiceOperationResult = ServiceOperationResult.Failure
                 };
                Logger.LogError(ERROR_MESSAGE_VIRTUALACCOUNTCREATION, ex);
            }

            return response;
        }

        /// <summary>
        /// This method calls the Tier 2 API to get all the available Interfaces for the Tier 1 NAS connected to it
        /// </summary>
        /// <param name="hostAddress">Host Address for the Tier 2 NAS</param>
        /// <param name="sid">SessionId for the NAS</param>
        public async Task<ResponseModel<List<Tier1InterfaceModel>>> GetAllInterfaces(string hostAddress, string sid)
        {
            ResponseModel<List<Tier1InterfaceModel>> response = null;
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    { "sid", sid }
                };

                // Requests the device's network interface list for the session.
                string requestURI = "/dravanix/misc/nic?" + URIHelper.EncodeRequestParameters(parameters);

                ResponseModel<Tier2InterfacesResponseEntity> interfaceResponse = await restClient.Execute<Tier2InterfacesResponseEntity>(hostAddress, requestURI, validation_callback).ConfigureAwait(false);
                // Success needs a data object and error 0. ReturnInterfacesForTier1NAS then copes
                // with an empty or missing inner list.
                if (interfaceResponse.Data.data != null && interfaceResponse.Data.error == 0)
                {
                    // The conversion gives an empty list when the device lists no interfaces, so
                    // Success can carry zero entries.
                    response = new ResponseModel<List<Tier1InterfaceModel>>()
                    {
                        ServiceOperationResult = ServiceOperationResult.Success,
                        Data = ReturnInterfacesForTier1NAS(interfaceResponse.Data.data)
                    };
                }
                else
                {
                    if (interfaceResponse.Data.error != 0)
                    {
                        // error
                        LogInCaseOfError(ERROR_MESSAGE_GETTINGINTERFACES, interfaceResponse.Data.error);
                        response = new ResponseModel<List<Tier1InterfaceModel>>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Failure,
                            ErrorCode = interfaceResponse.Data.error
                        };
                    }
                    else
                    {
                        Logger.LogError(ERROR_MESSAGE_GETTINGINTERFACES + hostAddress);
                        response = new ResponseModel<List<Tier1InterfaceModel>>()
                        {
                            ServiceOperationResult = ServiceOperationResult.Failure
                        };
                    }
                }                
            }
            catch (ServiceAccessException)
            {
                response = new ResponseModel<List<Tier1InterfaceModel>>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
            }
            catch (Exception ex)
            {
                response = new ResponseModel<List<Tier1InterfaceModel>>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
                Logger.LogError(ERROR_MESSAGE_GETTINGINTERFACES, ex);
            }

            return response;
        }

        /// <summary>
        /// This method calls the Tier 2 API to download the Open VPN file for Tier 1
        /// </summary>
        /// <param name="filePath">File Path To Save The File</param>
        /// <param name="hostAddress">Host Address For The Tier 2 NAS</param>
        /// <param name="sid">Secure Id To Handle Zenratec API Authentication</param>
        public async Task<ResponseModel<bool>> DownloadZENRATECOpenVPNFile(string filePath, string hostAddress, string sid)
        {
            ResponseModel<bool> response = null;
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    { "sid", sid }
                };

                string requestURI = "/dravanix/config/download?" + URIHelper.EncodeRequestParameters(parameters);

                // The rest client's result is returned as is, with no check of its status. Success
                // and failure are decided entirely by DownloadFile, which writes to filePath.
                response = await restClient.DownloadFile(filePath, hostAddress, requestURI);
            }
            catch (ServiceAccessException)
            {
                response = new ResponseModel<bool>()
                {
                    ServiceOperationResult = ServiceOperationResult.Failure
                };
            }
            catch(Exception ex)
            {
                response = new ResponseModel<bool>()
                 {
                     ServiceOperationResult = ServiceOperationResult.Failure
                 };

                Logger.LogError(ERROR_MESSAGE_DOWNLOADFILE, ex);
            }

            return response;
        }
        #endregion Public Members

        #region Private Members

        /// <summary>
        /// This method fetches the vyprVPN model from the response
        /// </summary>
        /// <param name="response">VyprVPN server list response</param>
        /// <returns>VyprVPN mode</returns>
        private VyprVPNModel FetchVyprVPNModel(VyprVPNServerListResponse response)
        {
            // Builds one UserCountryModel per server, deriving a two-letter code used both as
            // CountryCode and in the flag path. The port comes from the response's udp value.
            VyprVPNModel vyprNVPNModel = new VyprVPNModel();
            List<UserCountryModel> vyprServers = new List<UserCountryModel>();

            // VyprVPN Country Code is the first two letters of the hostname
            // Especial case for Netherlands
            foreach (VyprVPNServer server in response.servers)
            {                
                // Takes the first dot-separated label of the hostname and keeps its first two
                // characters. For example, "us1.example.net" gives "us". A first label shorter
                // than two characters makes Substring throw, and GetVyprVPNServers then returns
                // Failure.
                string countrycode = server.hostname.Split('.')[0].Substring(0, 2);
                // The name is lower-cased before comparing, so "Netherlands" and "NETHERLANDS"
                // both match. The override replaces the hostname-derived code, so the flag path
                // uses "NL".
                if (server.name.ToLower().Equals(NETHERLANDS_COUNTRYNAME))
                {
                    countrycode = NETHERLANDS_COUNTRYCODE;
                }

                // The hostname is stored as VyprVPNIPAddress. GetLatencyForVyprVPNServer later
                // needs this exact string, because it matches ping results by exact key.
                // Coordinates are cast to decimal.
                vyprServers.Add(new UserCountryModel()
                {
                    VyprVPNIPAddress = server.hostname,
                    CountryName = server.name,
                    CountryCode = countrycode,
                    Latitude = (decimal)server.latitude,
                    Longitude = (decimal)server.longitude,
                    FlagPath = string.Format(DEFAULT_FLAGPATH, countrycode),                    
                });
            }

            vyprNVPNModel.VyprVPNServers = vyprServers;
            // Only the udp value of the openvpn section is kept as the port.
            vyprNVPNModel.Port = response.openvpn.udp;

            return vyprNVPNModel;
        }

        /// <summary>
        /// This method returns the request parameters for create tunnel request
        /// </summary>
        /// <param name="tunnel">Add tunnel request model</param>
        /// <param name="sid">SId for the device</param>
        /// <param name="isEditTunnel">Flag to determine tunnel to be edited</param>
        /// <returns>Query String</returns>
        private string ReturnRequestParametersQueryString(NASEntryModel tunnel, string sid, bool isEditTunnel)
        {
            // Builds the encoded query for the add and modify calls. Common fields come first,
            // then fields that depend on the tunnel type, then flags, session and metadata. Each
            // key is added once, because Dictionary.Add throws on a repeated key.
            Dictionary<string, string> requestParameteres = new Dictionary<string, string>();

            // The numeric VPN type is converted to its text and then parsed into NASAPIConfigType
            // with ToEnum. A VPNType with no value makes .Value throw, and the calling method then
            // returns a logged Failure.
            NASAPIConfigType configType = tunnel.NASEntryProperties.VPNType.Value.ToString().ToEnum<NASAPIConfigType>();
            requestParameteres.Add("type", tunnel.NASEntryProperties.VPNType.Value.ToString());
            requestParameteres.Add("name", tunnel.Name);
            requestParameteres.Add("user", tunnel.NASEntryProperties.UserName);
            requestParameteres.Add("pass", tunnel.NASEntryProperties.Password);
            requestParameteres.Add("host", tunnel.IPAddress);

            // Authentication is never sent for the OpenVPN and Wireguard client types. Every other
            // type sends "auth" only when the model has a value for it.
            switch (configType)
            {
                case NASAPIConfigType.OpenVPN_Client:
                case NASAPIConfigType.Wireguard_Client:
                    break;
                default:
                    if (tunnel.NASEntryProperties.Authentication.HasValue)
                    {
                        requestParameteres.Add("auth", tunnel.NASEntryProperties.Authentication.Value.ToString());
                    }
                    break;
            }

            // These branches are exclusive, so "psk" is added at most once. For example, a
            // PPTPClient tunnel with Encryption 1 adds enc=1 and no psk; an L2TP_IPSecClient adds
            // psk; a Wireguard_Client adds psk and port.
            if (configType == NASAPIConfigType.PPTPClient && tunnel.NASEntryProperties.Encryption.HasValue)
            {
                requestParameteres.Add("enc", tunnel.NASEntryProperties.Encryption.Value.ToString());
            }
            else if (configType == NASAPIConfigType.L2TP_IPSecClient)
            {
                requestParameteres.Add("psk", tunnel.NASEntryProperties.PreSharedKey);
            }
            else if (configType == NASAPIConfigType.Wireguard_Client)
            {
                requestParameteres.Add("psk", tunnel.NASEntryProperties.PreSharedKey);
                requestParameteres.Add("port", tunnel.NASEntryProperties.VPNPortUser.ToString());
            }

            // Boolean flags are rendered through URIHelper.GetBooleanParam, so the device sees
            // that helper's form rather than .NET's "True"/"False".
            requestParameteres.Add("share", URIHelper.GetBooleanParam(tunnel.IsShareable));
            requestParameteres.Add("reconnect", URIHelper.GetBooleanParam(tunnel.CanReconnect));
            requestParameteres.Add("gateway", URIHelper.GetBooleanParam(tunnel.UseDefaultGateway));
            requestParameteres.Add("mask", tunnel.MaskLength.ToString());
            requestParameteres.Add("sid", sid);
            // Metadata is serialized from the model's TunnelMetadata. When it is read back,
            // FetchTunnelModel relies on this JSON to recover the port, ssl flag and country code.
            requestParameteres.Add("metadata", JsonConvert.SerializeObject(tunnel.TunnelMetadata));
            if (isEditTunnel)
            {
                // Only modify requests carry the index. Add requests leave it out.
                requestParameteres.Add("index", tunnel.Index);
            }

            // After encoding, any remaining ":" is replaced with "%3A" throughout the whole query
            // string. Colons in the host, in names and in metadata JSON all reach the device
            // escaped.
            return URIHelper.EncodeRequestParameters(requestParameteres).Replace(":", "%3A");
        }

        /// <summary>
        /// THis method fetches the tunnel model for enable, disable and add tunnel api calls
        /// </summary>
        /// <param name="tunnel">Add/Enable/Disable tunnel response model</param>
        /// <returns>Tunnel model</returns>
        private NASEntryModel FetchTunnelModel(Tier2Tunnel tunnel)
        {
            // Maps one device record to a NASEntryModel. The assignments to NASEntryProperties
            // need that object to be non-null right after the model is constructed.
            NASEntryModel tunnelModel = new NASEntryModel();

            tunnelModel.NASEntryProperties.IsAssociatedNASTier2 = true;
            // Numeric fields arrive as text and are converted with Convert. A value that cannot be
            // parsed throws out of this method, and the caller turns that into a Failure response.
            tunnelModel.NASEntryProperties.Authentication = Convert.ToInt64(tunnel.auth);
            tunnelModel.IsEnabled = GetTunnelEnabledFromStatus(tunnel.status);
            tunnelModel.NASEntryProperties.Encryption = Convert.ToInt64(tunnel.enc);
            tunnelModel.Index = tunnel.index;
            tunnelModel.NASEntryProperties.Password = tunnel.pass;
            tunnelModel.Name = URIHelper.UrlDecode(tunnel.profile);
            tunnelModel.IPAddress = tunnel.server_ip;
            tunnelModel.NASEntryProperties.UserName = tunnel.user;
            tunnelModel.NASEntryProperties.VPNType = Convert.ToInt64(tunnel.type);
            // Comparison is done on upper-cased text, so "true", "True" and "TRUE" all map to
            // true. A null gateway or share gives false.
            tunnelModel.UseDefaultGateway = tunnel.gateway != null && tunnel.gateway.ToUpper() == "TRUE";
            tunnelModel.IsShareable = tunnel.share != null && tunnel.share.ToUpper() == "TRUE";
            tunnelModel.CanReconnect = tunnel.reconnect.ToUpper() == "TRUE";
            tunnelModel.MaskLength = Convert.ToInt32(tunnel.mask);
            tunnelModel.NASEntryProperties.PreSharedKey = tunnel.psk;
            // TunnelStatus keeps the raw number while IsEnabled above is true only for status 1. A
            // non-numeric status leaves IsEnabled false but makes this conversion throw.
            tunnelModel.TunnelStatus = Convert.ToInt32(tunnel.status);

            // A missing port becomes 0. Any port present must be numeric.
            tunnelModel.NASEntryProperties.VPNPortUser = tunnel.port == null ? 0 : Convert.ToInt32(tunnel.port);

            try
            {
                // Metadata written by this client deserializes and fills the internet port and ssl
                // flags. Any exception in this block sets IsTunnelCreatedByWebClient instead. This
                // includes a null result making the port read throw.
                tunnelModel.TunnelMetadata = JsonConvert.DeserializeObject<TunnelMetadataModel>(tunnel.metadata);

                tunnelModel.IsTunnelCreatedByWebClient = false;
                tunnelModel.NASEntryProperties.InternetPortUser = tunnelModel.TunnelMetadata.port;
                tunnelModel.NASEntryProperties.SecureSignIn = Convert.ToBoolean(tunnelModel.TunnelMetadata.ssl);
            }
            catch (Exception)
            {
                // If deserialization succeeded but reading port or ssl threw, TunnelMetadata is
                // left non-null even though the flag says web client. The country logic below
                // therefore goes by TunnelMetadata being null, not by this flag.
                tunnelModel.IsTunnelCreatedByWebClient = true;
            }

            // With no metadata, only the device's country_code is used. A blank code gives an
            // empty CountryCode and an empty IconPath, so no marker image is chosen.
            if (tunnelModel.TunnelMetadata == null)
            {
                tunnelModel.CountryCode = string.IsNullOrWhiteSpace(tunnel.country_code) ? string.Empty : tunnel.country_code;
                tunnelModel.IconPath = string.IsNullOrWhiteSpace(tunnel.country_code) ? string.Empty : string.Format(DEFAULT_FLAGPATH, tunnel.country_code);
            }
            else
            {
                // Precedence is the device's country_code, then the metadata countryCode, then
                // empty. For example, a blank country_code with metadata countryCode "DE" gives
                // CountryCode "DE" and the DE flag path. If both are blank, the icon falls back to
                // the "DefaultMarker" image.
                tunnelModel.CountryCode = string.IsNullOrWhiteSpace(tunnel.country_code) ?
                    (string.IsNullOrWhiteSpace(tunnelModel.TunnelMetadata.countryCode) ? string.Empty : tunnelModel.TunnelMetadata.countryCode) : tunnel.country_code;
                tunnelModel.IconPath = string.IsNullOrWhiteSpace(tunnel.country_code) ?
                    (string.IsNullOrWhiteSpace(tunnelModel.TunnelMetadata.countryCode) ? string.Format(DEFAULT_FLAGPATH, "DefaultMarker") :
                    string.Format(DEFAULT_FLAGPATH, tunnelModel.TunnelMetadata.countryCode)) :
                    string.Format(DEFAULT_FLAGPATH, tunnel.country_code);
            }
            // Country mirrors the resolved code. IsCountrySet is false exactly when that code is
            // blank.
            tunnelModel.Country = tunnelModel.CountryCode;
            tunnelModel.IsCountrySet = (string.IsNullOrWhiteSpace(tunnelModel.CountryCode) ? false : true);
            tunnelModel.DnsServer = tunnel.dns_server;

            return tunnelModel;
        }

        /// <summary>
        /// This method fetches the tunnel enabled state
        /// </summary>
        /// <param name="status">Status of the tunnel from the tier 2 api</param>        
        /// <returns>Tunnel enabled/disabled state</returns>
        private static bool GetTunnelEnabledFromStatus(string status)
        {
            // Converts the device status text to an enabled flag.
            try
            {
                int tunnelstatus = 0;
                // TryParse leaves 0 when parsing fails, so null, "" or "abc" give false. "1" and
                // "01" give true, and any other number gives false.
                int.TryParse(status, out tunnelstatus);

                return tunnelstatus == 1;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This method fetches the error message for a error code
        /// </summary>
        /// <param name="errorCode">Int value of the error code</param>
        /// <returns>Error message for the error code</returns>
        private string FetchErrorMessageForErrorCode(int errorCode)
        {
            // Turns a device error code into its text for logs only; the result is never returned
            // to callers. Codes 1 to 44 have text, and any other value, including 0 and negatives,
            // gives an empty string.
            string errorMessage = string.Empty;
            switch (errorCode)
            {
                case 1:
                    errorMessage = "general error";
                    break;
                case 2:
                    errorMessage = "no type";
                    break;
                case 3:
                    errorMessage = "wrong type";
                    break;
                case 4:
                    errorMessage = "wrong action";
                    break;
                case 5:
                    errorMessage = "unknown option";
                    break;
                case 6:
                    errorMessage = "duplicate option";
                    break;
                case 7:
                    errorMessage = "not a regular file";
                    break;
                case 8:
                    errorMessage = "not support";
                    break;
                case 9:
                    errorMessage = "incorrect value";
                    break;
                case 10:
                    errorMessage = "over maximum configuration";
                    break;
                case 11:
                    errorMessage = "miss host or over maximum length";
                    break;
                case 12:
                    errorMessage = "mask length incorrect";
                    break;
                case 13:
                    errorMessage = "miss name or over maximum length";
                    break;
                case 14:
                    errorMessage = "miss user or over maximum length";
                    break;
                case 15:
                    errorMessage = "miss pass or over maximum length";
                    break;
                case 16:
                    errorMessage = "encryption incorrect";
                    break;
                case 17:
                    errorMessage = "authentication incorrect";
                    break;
                case 18:
                    errorMessage = "port range incorrect";
                    break;
                case 19:
                    errorMessage = "protocol incorrect";
                    break;
                case 20:
                    errorMessage = "callback incorrect";
                    break;
                case 21:
                    errorMessage = "over maximum url length";
                    break;
                case 22:
                    errorMessage = "over maximum metadata length";
                    break;
                case 23:
                    errorMessage = "incorrect client config";
                    break;
                case 24:
                    errorMessage = "incorrect ca file";
                    break;
                case 25:
                    errorMessage = "incorrect key file";
                    break;
                case 26:
                    errorMessage = "incorrect cert file";
                    break;
                case 27:
                    errorMessage = "incorrect tls-auth file";
                    break;
                case 28:
                    errorMessage = "incorrect secret file";
                    break;
                case 29:
                    errorMessage = "incorrect crl-verify file";
                    break;
                case 30:
                    errorMessage = "no such config";
                    break;
                case 31:
                    errorMessage = "save file fail";
                    break;
                case 32:
                    errorMessage = "background process fail";
                    break;
                case 33:
                    errorMessage = "kill process fail";
                    break;
                case 34:
                    errorMessage = "save config file fail";
                    break;
                case 35:
                    errorMessage = "api not found";
                    break;
                case 36:
                    errorMessage = "miss option";
                    break;
                case 37:
                    errorMessage = "session user";
                    break;
                case 38:
                    errorMessage = "session pass";
                    break;
                case 39:
                    errorMessage = "session timeout";
                    break;
                case 40:
                    errorMessage = "session auth fail";
                    break;
                case 41:
                    errorMessage = "not admin session";
                    break;
                case 42:
                    errorMessage = "query log fail";
                    break;
                case 43:
                    errorMessage = "configuration full";
                    break;
                case 44:
                    errorMessage = "ip pool conflict";
                    break;       
            }

            // For example, 39 yields "session timeout", while 45 falls through every case and
            // yields an empty string.
            return errorMessage;
        }
                
        /// <summary>
        /// This method fetches the Interface list for the Tier 1 NAS
        /// </summary>
        /// <param name="interfaceResult">API response</param>
        /// <returns>List of Interfaces</returns>
        private List<Tier1InterfaceModel> ReturnInterfacesForTier1NAS(Tier2InterfacesResponseEntityData interfaceResult)
        {
            // Builds a Tier1InterfaceModel for each entry. A null or empty interface list gives an
            // empty list rather than null.
            List<Tier1InterfaceModel> listOfIntserface = new System.Collections.Generic.List<Tier1InterfaceModel>();
            if (interfaceResult.interfaceList != null && interfaceResult.interfaceList.Count() > 0)
            {
                foreach (Entities.Interface interfaceTier2 in interfaceResult.interfaceList)
                {
                    // An entry with no index is treated as a plain interface, named from
                    // display_name with Index 0. An entry with an index takes its name field
                    // instead. For example, {index null, display_name "LAN 1", ifname "eth0"}
                    // gives IsInterface true, Name "LAN 1", Index 0, NAT "eth0". A missing type or
                    // qts_port becomes 0.
                    Tier1InterfaceModel interfaceModel = new Tier1InterfaceModel()
                    {
                        IsInterface = interfaceTier2.index.HasValue ? false : true,
                        Name = interfaceTier2.index.HasValue ? interfaceTier2.name : interfaceTier2.display_name,
                        Index = (interfaceTier2.index.HasValue ? interfaceTier2.index.GetValueOrDefault() : 0),
                        Metadata = interfaceTier2.metadata,
                        Type = interfaceTier2.type.HasValue ? interfaceTier2.type.GetValueOrDefault() : 0,
                        QTS_Port = interfaceTier2.qts_port.HasValue ? interfaceTier2.qts_port.GetValueOrDefault() : 0,
                        NAT = interfaceTier2.ifname,
                    };

                    listOfIntserface.Add(interfaceModel);
                }
            }

            return listOfIntserface;
        }

        /// <summary>
        /// This method logs the error message from Tier 2
        /// </summary>
        /// <param name="logMessage">Log Message</param>
        /// <param name="errorCode">Error Code Value</param>
        private void LogInCaseOfError(string logMessage, int errorCode)
        {
            // Used whenever the device returned a non-zero code. For example, the fetch prefix
            // with code 39 logs "Error in fetching available tunnels at service layer:  with error
            // code:39 and error message: session timeout".
            Logger.LogError(logMessage + " with error code:" + errorCode + " and error message: " + FetchErrorMessageForErrorCode(errorCode));
        }
        #endregion Private Members
    }
}
