/*
 * Sends JSON-RPC 2.0 calls to a game server through an ApiServerConnector component on the same
 * object, wrapping each request with a method name, an id and the current auth token, and raising
 * start and end events around each call. On every successful response, common handling looks for a
 * "redirect_url" RPC message to switch the target URL, applies the data dictionary to a
 * MemoryKeyValueCache, and keeps any returned auth_token for later requests. Single calls map the
 * result data to the caller's type. Batch calls report each error, or else return the data of the
 * last successful response. An offline path reads a canned JSON response from resources instead,
 * and static RegisterToSession and UnregisterFromSession let other code subscribe to cache changes
 * with an ordering value.
 */
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ObjectMapper;
using UnityEngine;
using System.Collections.Generic;

namespace Telreto.ProjectD.Framework.Api
{
    public class ApiManager : BehaviourSingleton<ApiManager>
    {
        public delegate void OnResponse<T>(T mappableData);
        /// <summary>
        /// Every call site in this class passes null for param.
        /// </summary>
        public delegate void OnFailed(int errorCode, string errorMessage, Dictionary<string,object> param);

        [SerializeField]
        private ApiServerConnector _serverConnector = null;

        [SerializeField]
        private MemoryKeyValueCache _cache = new MemoryKeyValueCache();

        [SerializeField]
        private string _defaultServerUrl = "http://game-dev.example/rpc";

        /// <summary>
        /// Empty means no redirect. A "redirect_url" RPC message sets it and Reset clears it; when
        /// set it replaces the default URL for every later call.
        /// </summary>
        private string _redirectServerUrl = string.Empty;
        /// <summary>
        /// Empty means not logged in. It is filled from an auth_token key in response data and
        /// copied into the params of each request while it is non-empty.
        /// </summary>
        private string _apiAuthToken = string.Empty;
        

        protected override void _OnAwake()
        {
            // Reuses a connector already on this GameObject and adds one only if none exists. The
            // call methods skip sending when the connector is null.
            _serverConnector = GetComponent<ApiServerConnector>();
            if (_serverConnector == null)
            {
                _serverConnector = gameObject.AddComponent<ApiServerConnector>();
            }
        }

        protected override void _OnDestroy()
        {
            // 스크립트 변경으로 자동으로 OnDestroy가 호출되는데 그러면 안되자나! 
        }

        public string DefaultServerUrl
        {
            get
            {
                return _defaultServerUrl;

            }
            set
            {
                _defaultServerUrl = value;
            }
        }

        /// <summary>
        /// 네트워크 상태 초기화 
        /// </summary>
        public void Reset()
        {
            // After this, calls go to the default URL and carry no auth_token until a response
            // supplies a new one, and AuthTokenNotReady becomes true.
            _redirectServerUrl = string.Empty;
            _apiAuthToken = string.Empty;
        }

        public string ServerKey
        {
            get
            {
                // Returns the configured default URL even while a redirect URL is in effect.
                return _defaultServerUrl;
            }
        }

        public bool AuthTokenNotReady
        {
            get
            {
                return string.IsNullOrEmpty(_apiAuthToken);
            }
        }

        /// <summary>
        /// Null entries are dropped and the kept requests are numbered by position. For example,
        /// [A, null, B] is sent as two requests with ids "0" and "1".
        /// </summary>
        public void BatchCallApi(string apiName, List<object> requests, OnResponse<Dictionary<string, object>> onResponse, OnFailed onFailed)
        {
            List<object> newRequests = new List<object>();
            foreach (Dictionary<string, object> eachRequest in requests)
            {
                if(eachRequest == null)
                {
                    continue;
                }

                Dictionary<string, object> newRequest = _MakeRequestWithDefault(apiName, eachRequest);
                // 이게 있어야 JsonWebApiServer에서 notification으로 인식을 안해서 결과물을 전달합니다... ㅠ_ㅠ
                newRequest["id"] = newRequests.Count.ToString();
                newRequests.Add(newRequest);
            }

            ApiServerConnector.OnMultyResponse receiveResponse = delegate (List<ApiResponseProto> responses)
            {
                // The end event fires before any handling, so it pairs with the start event
                // whatever the outcome.
                EventManager.RaiseEvent(new ApiCallEndEvent(apiName));
                // 공통 처리 후 각 결과에 대한 처리 발생 
                foreach (ApiResponseProto response in responses)
                {
                    if (response.Error != null)
                    {
                        continue;
                    }
                    // Common handling runs for each successful entry even when others in the batch
                    // failed, so the redirect, token and cache updates still take effect.
                    _OnCommonSuccess(response);
                }

                // If any entry failed, onFailed is called once per failed entry and onResponse is
                // not called at all.
                List<ApiResponseProto> errorCodes = responses.FindAll(r => r.Error != null);
                if (errorCodes.Count != 0)
                {
                    foreach (ApiResponseProto errorCode in errorCodes)
                    {
                        if (onFailed != null)
                        {
                            ApiErrorResponse error = errorCode.Error;
                            onFailed(error.Code, error.Message, null);
                        }
                    }

                    return;
                }

                // 루트에서 데이터를 축출합니다 
                ApiResponseProto dataContainRoot = responses.FindLast(r => r.Error == null);
                // Only the last successful entry's data reaches onResponse; earlier entries feed
                // the cache alone. The JSON round trip turns Data into a plain Dictionary.
                string dataInJson = JsonObjectMapper.Serialize(dataContainRoot.Result.Data);
                // 루트의 자리에는 Dictionary가 있겠죠! 
                Dictionary<string, object> containRootMappablData = JsonObjectMapper.Deserialize<Dictionary<string, object>>(dataInJson);
                if (onResponse != null)
                {
                    onResponse(containRootMappablData);
                }
            };

            ApiServerConnector.OnFailed common = _MakeFailedCallBack(apiName, onFailed);
            string fullUrl = _MakeFullUrl(apiName);

            // Without a connector nothing is sent, no events are raised and neither callback runs.
            if (_serverConnector != null)
            {
                EventManager.RaiseEvent(new ApiCallStartEvent(apiName));
                _serverConnector.BatchCallApi(fullUrl, newRequests, receiveResponse, common);
            }
        }

        public void CallApi(string apiName, Dictionary<string, object> request, OnResponse<Dictionary<string, object>> onResponse, OnFailed onFailed)
        {
            // Same call with the result left as a string-keyed dictionary.
            CallApi<Dictionary<string, object>>(apiName, request, onResponse, onFailed);
        }

        public void CallApi<T>(string apiName, Dictionary<string, object> request, OnResponse<T> onResponse, OnFailed onFailed) where T : class
        {
            Dictionary<string, object> newRequest = _MakeRequestWithDefault(apiName, request);

            ApiServerConnector.OnResponse receiveResponse = delegate (ApiResponseProto response)
            {
                EventManager.RaiseEvent(new ApiCallEndEvent(apiName));

                // Common handling runs before the caller's callback, so the callback already sees
                // the new token, redirect and cache state.
                _OnCommonSuccess(response);
                
                // callback
                string dataInJsonString = JsonObjectMapper.Serialize(response.Result.Data);
                // Data is serialized and deserialized again, so T must be a shape JsonObjectMapper
                // can build from that JSON.
                T mappableData = JsonObjectMapper.Deserialize<T>(dataInJsonString);
                if (onResponse != null)
                {
                    onResponse(mappableData);
                }
            };

            ApiServerConnector.OnFailed common = _MakeFailedCallBack(apiName, onFailed);
            string fullUrl = _MakeFullUrl(apiName);

            if (_serverConnector != null)
            {
                EventManager.RaiseEvent(new ApiCallStartEvent(apiName));
                _serverConnector.CallApi(fullUrl, newRequest, receiveResponse, common);
            }
        }

        private ApiServerConnector.OnFailed _MakeFailedCallBack(string apiName, OnFailed onFailed)
        {
            // Shared by both call paths: it raises the end event that matches the start event,
            // then forwards only the code and message.
            return delegate (ApiErrorResponse common)
            {
                EventManager.RaiseEvent(new ApiCallEndEvent(apiName));
                if (onFailed != null)
                {
                    onFailed(common.Code, common.Message, null);
                }
            };
        }

        private void _OnCommonSuccess(ApiResponseProto response)
        {
            // 공통처리는 다음과 같습니다 
            List<object> messages = response.Result.Rpc as List<object>;
            // Only messages whose method is "redirect_url" are acted on; every other RPC method is
            // passed over.
            foreach (object eachMessageObject in messages)
            {
                Dictionary<string, object> eachMessageDict = eachMessageObject as Dictionary<string, object>;
                string rpcName = eachMessageDict["method"] as string;
                if (rpcName == "redirect_url")
                {
                    _ChangeServerUrl(eachMessageDict);
                }
            }

            object data = response.Result.Data;
            Dictionary<string, object> dataDictionary = data as Dictionary<string, object>;
            // The whole data dictionary goes to the cache before the token is read, so subscribers
            // see the login response as well.
            _cache.Apply(dataDictionary);
            if (dataDictionary.ContainsKey("auth_token"))
            {
                _apiAuthToken = dataDictionary["auth_token"] as string;
            }
        }

        private void _ChangeServerUrl(Dictionary<string, object> rpcData)
        {
            // A message without params or url leaves the current redirect unchanged. A url that is
            // not a string becomes null, which _MakeFullUrl treats as no redirect.
            if (rpcData.ContainsKey("params") == false)
            {
                return;
            }
            Dictionary<string, object> paramDictionary = rpcData["params"] as Dictionary<string, object>;
            if (paramDictionary.ContainsKey("url") == false)
            {
                return;
            }
            _redirectServerUrl = paramDictionary["url"] as string;
        }

        private void _RegisterToSession(int order, MemoryKeyValueCache.DataChanged dataChanged, params string[] subscriptionItems)
        {
            // The order value is passed to the cache unchanged.
            _cache.Register(order, dataChanged, subscriptionItems);
        }

        private void _UnregisterFromSession(MemoryKeyValueCache.DataChanged dataChanged)
        {
            _cache.Unregister(dataChanged);
        }

        #region routine for JSON-RPC
        private Dictionary<string, object> _MakeRequestWithDefault(string apiName, Dictionary<string, object> request)
        {
            Dictionary<string, object> rpcObject = new Dictionary<string, object>();
            rpcObject["jsonrpc"] = "2.0";
            rpcObject["method"] = apiName;

            // Single calls keep id 0; BatchCallApi overwrites it with each request's position.
            rpcObject["id"] = 0;

            if (request == null)
            {
                request = new Dictionary<string, object>();
            }

            if (string.IsNullOrEmpty(_apiAuthToken) == false)
            {
                // This writes into the caller's own dictionary, so a request object reused after
                // login keeps the auth_token key.
                request["auth_token"] = _apiAuthToken;
            }
            rpcObject["params"] = request;

            return rpcObject;
        }

        private string _MakeFullUrl(string apiName)
        {
            // The URL is the same for every method; the method name travels in the JSON-RPC body.
            string finalUrl = _defaultServerUrl;
            if (string.IsNullOrEmpty(_redirectServerUrl) == false)
            {
                finalUrl = _redirectServerUrl;
            }
            return finalUrl;
        }
        #endregion

        public void OfflineApi(string apiName, Dictionary<string, object> request, OnResponse<Dictionary<string, object>> onResponse, OnFailed onFailed)
        {
            // 1. dummy_api_{api_name}.json 확인
            string filename = string.Format("Text/Dummys/dummy_api_{0}.json", apiName);
            string inText;
            if (BehaviourSingleton<ResourceManager>.Instance.TryLoadText(filename, out inText))
            {
                Dictionary<string, object> response = JsonObjectMapper.Deserialize<Dictionary<string, object>>(inText);
                // The file contents are applied to the cache as a whole. No RPC messages are
                // handled, no token is stored and no start or end events are raised.
                _cache.Apply(response);
                if (onResponse != null)
                {
                    onResponse(response);
                }
            }
            else if (onFailed != null)
            {
                // The error code is fixed at 4, and the message names the file that was missing.
                onFailed(4, string.Format("NOT_FIND_OFFLINE_MODE_RESPONSE_FILE:{0}", filename), null);
            }
        }
        

        public static void RegisterToSession(MemoryKeyValueCache.DataChanged dataChanged, params string[] subscriptionItems)
        {
            // Registers with order 0.
            ApiManager.Instance._RegisterToSession(0, dataChanged, subscriptionItems);
        }

        public static void RegisterToSession(int order, MemoryKeyValueCache.DataChanged dataChanged, params string[] subscriptionItems)
        {
            ApiManager.Instance._RegisterToSession(order, dataChanged, subscriptionItems);
        }

        public static void RegisterToSession(Types.SessionType sessionType, MemoryKeyValueCache.DataChanged dataChanged, params string[] subscriptionItems)
        {
            // The enum value is cast to an int and used as the order.
            ApiManager.Instance._RegisterToSession((int)sessionType, dataChanged, subscriptionItems);
        }

        public static void UnregisterFromSession(MemoryKeyValueCache.DataChanged dataChanged)
        {
            // Skipped while the instance is quitting, so callers can unregister from their own
            // teardown at application exit without going through Instance.
            if (ApiManager.IsInstanceQuitting() == false)
            {
                ApiManager.Instance._UnregisterFromSession(dataChanged);
            }
        }
    }
}
