/*
 * Wraps every remote call the app makes to a shop backend in one static class, and also holds the
 * app-wide Realm database, the current shop, push-topic setup and sound playback. SetCredentials
 * must run first: it reads from the key whether the shop is an events shop and whether it uses the
 * IsShopware6 API, builds the shared RestClient and stores the credentials that later calls read.
 * Each request method then picks the plain or the 6-suffixed endpoint. In the IsShopware6 path it
 * first fetches an OAuth client-credentials token synchronously through GetApiToken and sends it
 * as an Authorization header; otherwise the client's NTLM authenticator carries the login. Every
 * callback-based ExecuteAsync is turned into a Task through a TaskCompletionSource, and when
 * response.Data is null the task resolves to a new, empty result object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using RestSharp;
using RestSharp.Authenticators;

namespace ShopManager
{
    public static class Api
    {
        public const string MINIMUM_REQUIRED_VERSION = "1.2.7";
        public const string MINIMUM_REQUIRED_VERSION6 = "1.0.8";

        /// <summary>
        /// These flags are const, so their values are copied into every assembly that reads them,
        /// and changing one means rebuilding those callers too.
        /// </summary>
        public const bool FEATURE_EVENTS = true;
        public const bool FEATURE_EDIT_ARTICLES = false;
        public const int OPENCOUNT_RATING = 25;

        /// <summary>
        /// Opened once in the static constructor and shared by the whole app. Realm instances are
        /// bound to the thread that opened them, so code such as SubscribeToFirTopics that reads DB
        /// must run on that thread.
        /// </summary>
        public static Realms.Realm DB { get; set; }
        /// <summary>
        /// Starts as an empty ShopConfig from the static constructor, so it is not null unless a
        /// caller assigns null.
        /// </summary>
        public static ShopConfig CurrentShop { get; set; }

        /// <summary>
        /// Realm schema version handed to the default configuration. It has to be raised whenever a
        /// persisted model changes, or opening the existing database fails with a migration error.
        /// </summary>
        private const int DB_SCHEMA_VERSION = 38;

        /// <summary>
        /// IsShopware6Key tests for this prefix with an ordinal, case-sensitive comparison.
        /// SetCredentials then splits such a key on '_', so the prefix becomes the first of the
        /// three parts it expects.
        /// </summary>
        public const string SHOPWARE6_PREFIX = "SW6_";
        public const string PLUGIN_URL = "https://plugins.lanridor.example/support/ELRIRIX01408";

        /// <summary>
        /// NTLM login name for the non-6 API. SetCredentials replaces it with API_USER_EVENTS for
        /// events shops and clears it for IsShopware6 keys, where the bearer token takes its place.
        /// </summary>
        public const string API_USER = "ElririxShopmanager";
        /// <summary>
        /// Paths of the non-6 API. Methods that take a shop id send it as a "shopid" query
        /// parameter on these.
        /// </summary>
        public const string API_SHOPCONFIG = "/api/shopmanager/shop";
        public const string API_SHOPSTATS = "/api/shopmanager/statistics";
        /// <summary>
        /// GetApiToken posts to this path before every 6-suffixed request.
        /// </summary>
        public const string API_TOKEN6 = "/api/oauth/token";
        /// <summary>
        /// The 6-suffixed paths are used only when IsShopware6 is set. Most shop-scoped methods
        /// append the shop id to them as an extra path segment: API_SHOPSTATS6 with shop id "abc"
        /// becomes ".../statistics/abc", and an empty id leaves the bare path. API_SHOPCONFIG6
        /// sends shopid as a parameter instead, and the state paths take no shop at all.
        /// </summary>
        public const string API_SHOPCONFIG6 = "/api/v{version}/elririx/shopmanager/shop";
        public const string API_SHOPSTATS6 = "/api/v{version}/elririx/shopmanager/statistics";
        public const string API_ORDERS6 = "/api/v{version}/elririx/shopmanager/orders";
        public const string API_CUSTOMER6 = "/api/v{version}/elririx/shopmanager/customer";
        public const string API_ARTICLES6 = "/api/v{version}/elririx/shopmanager/articles";
        public const string API_ARTICLE_UPDATE6 = "/api/v{version}/elririx/shopmanager/article";
        public const string API_TOP_ARTICLES6 = "/api/v{version}/elririx/shopmanager/toparticles";
        public const string API_TOP_CUSTOMERS6 = "/api/v{version}/elririx/shopmanager/topcustomers";
        public const string API_TOP_SUPPLIERS6 = "/api/v{version}/elririx/shopmanager/topsuppliers";
        public const string API_SET_MAINTENANCE6 = "/api/v{version}/elririx/shopmanager/setmaintenance";
        public const string API_SET_SHOPMESSAGE6 = "/api/v{version}/elririx/shopmanager/setshopmessage";
        public const string API_STATES6 = "/api/v{version}/elririx/shopmanager/states";
        public const string API_SET_ORDER_STATE6 = "/api/v{version}/elririx/shopmanager/setorderstate";
        public const string API_SET_PAYMENT_STATE6 = "/api/v{version}/elririx/shopmanager/setpaymentstate";
        public const string API_SET_DELIVERY_STATE6 = "/api/v{version}/elririx/shopmanager/setdeliverystate";

        /// <summary>
        /// Non-6 counterparts of the paths above. Order and payment state changes are addressed
        /// only by order number; no shop id is sent with them.
        /// </summary>
        public const string API_ORDERS = "/api/shopmanager/orders";
        public const string API_STATES = "/api/shopmanager/states";
        public const string API_SET_ORDER_STATE = "/api/shopmanager/setorderstate";
        public const string API_SET_PAYMENT_STATE = "/api/shopmanager/setpaymentstate";
        public const string API_ARTICLES = "/api/shopmanager/articles";
        public const string API_ARTICLE_UPDATE = "/api/shopmanager/article";
        public const string API_TOP_ARTICLES = "/api/shopmanager/toparticles";
        public const string API_TOP_CUSTOMERS = "/api/shopmanager/topcustomers";
        public const string API_TOP_SUPPLIERS = "/api/shopmanager/topsuppliers";
        public const string API_SET_MAINTENANCE = "/api/shopmanager/setmaintenance";
        public const string API_SET_SHOPMESSAGE = "/api/shopmanager/setshopmessage";
        public const string API_CUSTOMER = "/api/shopmanager/customer";

        /// <summary>
        /// NTLM user that SetCredentials picks when the key ends in ".evt".
        /// </summary>
        public const string API_USER_EVENTS = "ElririxEvents";
        /// <summary>
        /// getShopConfig picks its config path from both IsEventsShop and IsShopware6. getEvents,
        /// getParticipants and checkIn choose between these two groups by IsShopware6 alone.
        /// </summary>
        public const string API_EVENTS_CONFIG = "/api/netzpevents/shop";
        public const string API_EVENTS = "/api/netzpevents/events";
        public const string API_PARTICIPANTS = "/api/netzpevents/participants";
        public const string API_EVENTS_CHECKIN = "/api/netzpevents/checkin";

        public const string API_EVENTS_CONFIG6 = "/api/elririx/eventsapp/shop";
        public const string API_EVENTS6 = "/api/elririx/eventsapp/events";
        public const string API_PARTICIPANTS6 = "/api/elririx/eventsapp/participants";
        public const string API_EVENTS_CHECKIN6 = "/api/elririx/eventsapp/checkin";

        public const string APIKEY_APPCENTER = "ios=YOUR_APPCENTER_IOS_APP_SECRET;android=YOUR_APPCENTER_ANDROID_APP_SECRET";

        public const string LICENSE_SYNCFUSION = "YOUR_SYNCFUSION_LICENSE_KEY";

        /// <summary>
        /// SubscribeToFirTopics always subscribes to these two topics. FCM_TOPIC_ALL also fills the
        /// shop half of a per-shop topic when the shop has no ShopId.
        /// </summary>
        public const string FCM_TOPIC_ALL = "all";
        public const string FCM_TOPIC_SHOPMANAGER = "shopmanager";
        public const string STATE_READY_FOR_DELIVERY = "ready_for_delivery";

        public const int NOTIFICATION_MSG = 1;
        public const int NOTIFICATION_ORDER = 2;

        /// <summary>
        /// Created only by SetCredentials, and every request method dereferences it. Calling any of
        /// them before a successful SetCredentials throws NullReferenceException.
        /// </summary>
        private static RestClient _client;
        private static string _url;
        /// <summary>
        /// In the non-6 path _pass holds the whole key as the NTLM password. In the 6 path _pass
        /// and _secret hold the client id and secret that GetApiToken posts.
        /// </summary>
        private static string _user;
        private static string _pass;
        private static string _secret;
        /// <summary>
        /// RestSharp timeouts are in milliseconds, so this is 20 seconds. It is applied to the
        /// client and again to each request.
        /// </summary>
        private const int timeout = 20000;

        /// <summary>
        /// Every 6-path request overwrites this with a freshly fetched token and reads it
        /// immediately afterwards. No token is carried over from one call to the next.
        /// </summary>
        private static ApiToken _token;
        
        /// <summary>
        /// SetCredentials sets both from the key, and every request method reads them to choose
        /// endpoints. They are public and writable, so they match the current client only if they
        /// are changed solely through SetCredentials.
        /// </summary>
        public static bool IsEventsShop = false;
        public static bool IsShopware6 = false;

        /// <summary>
        /// Runs once, on first use of any Api member. If opening the database throws, the error
        /// surfaces as a TypeInitializationException on that first access, and Api stays unusable
        /// for the rest of the process.
        /// </summary>
        static Api()
        {
            var config = Realms.RealmConfiguration.DefaultConfiguration;
            config.SchemaVersion = DB_SCHEMA_VERSION;
            DB = Realms.Realm.GetInstance(config);

            CurrentShop = new ShopConfig();
        }

        /// <summary>
        /// Returns false only when url or pass is the empty string, and then leaves all previous
        /// state as it was. Otherwise it derives both mode flags again from pass and builds a new
        /// shared client. Requests that are already running keep the old client object; all later
        /// calls use the new one.
        /// </summary>
        public static bool SetCredentials(string url, string pass)
        {
            if (url == "" || pass == "") return false;

            // The suffix test runs on the raw key with an ordinal, case-sensitive comparison, so
            // an IsShopware6 key that ends in ".evt" sets both flags.
            IsEventsShop = pass.EndsWith(".evt", StringComparison.Ordinal);
            IsShopware6 = IsShopware6Key(pass);

            _url = url;
            _user = IsEventsShop ? API_USER_EVENTS : API_USER;
            _client = null;
            // The client is rebuilt on every call, so an authenticator attached for a previous
            // non-6 key does not carry over to an IsShopware6 key.
            _client = new RestClient(_url)
            {
                Timeout = timeout,
                FollowRedirects = true
            };
            // An IsShopware6 key is split on '_' into prefix, client id and secret: "SW6_id1_sec1"
            // gives _pass "id1" and _secret "sec1". The two fields are assigned only when the
            // split yields exactly three parts. No authenticator is attached in this branch; each
            // request adds its own bearer header instead.
            if (IsShopware6)
            {
                _user = "";
                string[] parts = pass.Split('_');
                if (parts.Length == 3)
                {
                    _pass = parts[1];
                    _secret = parts[2];
                }
            }
            else
            {
                // The whole key serves as the NTLM password, and _secret is emptied, so no secret
                // from an earlier IsShopware6 key is kept.
                _pass = pass;
                _secret = "";
                _client.Authenticator = new NtlmAuthenticator(_user, _pass); // only for Shopware5
            }

            return true;
        }

        /// <summary>
        /// Posts a client-credentials grant to API_TOKEN6 on the shared client, with _pass as
        /// client id and _secret as client secret, so SetCredentials with an IsShopware6 key must
        /// come first. If the request fails or the reply can't be read into ApiToken, the task
        /// still completes, with a new empty ApiToken instead of a fault.
        /// </summary>
        private static Task<ApiToken> GetApiToken()
        {
            var tcs = new TaskCompletionSource<ApiToken>();
            RestRequest request;

            request = new RestRequest(API_TOKEN6, Method.POST)
            {
                Timeout = timeout
            };

            request.AddJsonBody(new
            {
                client_id = _pass,
                client_secret = _secret,
                scope = "write",
                grant_type = "client_credentials"
            });

            // RequestFormat is set after AddJsonBody here; in updateArticle the order is reversed.
            request.RequestFormat = DataFormat.Json;

            // ExecuteAsync reports through a callback. The TaskCompletionSource turns that
            // callback into the returned Task, and every request method below uses the same
            // pattern.
            _client.ExecuteAsync<ApiToken>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new ApiToken());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Fetches the shop list, and shopId defaults to "" in both paths. In the IsShopware6 path
        /// the method blocks on GetApiToken before it builds the request, so the calling thread
        /// waits for the token round trip even though a Task is returned.
        /// </summary>
        public static Task<ShopList> getShopConfig(string shopId = "")
        {
            var tcs = new TaskCompletionSource<ShopList>();
            RestRequest request;

            if (IsShopware6)
            {
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(IsEventsShop ? API_EVENTS_CONFIG6 : API_SHOPCONFIG6, Method.GET)
                {
                    Timeout = timeout
                };
                // The header value is token_type, a space, then access_token, for example "Bearer
                // abc". Every 6-path request below builds it the same way.
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
                request.AddParameter("shopid", shopId);
                request.RequestFormat = DataFormat.Json;
            }
            else
            {
                request = new RestRequest(IsEventsShop ? API_EVENTS_CONFIG : API_SHOPCONFIG, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("shopid", shopId);
                request.RequestFormat = DataFormat.Json;
            }


            _client.ExecuteAsync<ShopList>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new ShopList());
                }
                else
                {
                    // set some specific attributes
                    foreach (var s in response.Data.Shops)
                    {
                        // Both values are computed after download. Type is chosen from the mode at
                        // the time of the fetch: 10 for events shops, 3 otherwise. A currency code
                        // that GetCurrencySymbol doesn't know leaves the symbol as "".
                        s.CurrencySymbol = GetCurrencySymbol(s.Currency);
                        s.Type = (IsEventsShop ? 10 : 3);
                    }

                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// range defaults to "day" and is passed through unchanged. The IsShopware6 path puts
        /// shopId into the path; the other path sends it as shopid.
        /// </summary>
        public static Task<ShopStats> getShopStatistics(string shopId, string range = "day")
        {
            var tcs = new TaskCompletionSource<ShopStats>();
            RestRequest request;

            if (IsShopware6)
            {
                // Shop id "abc" appends "/abc". An empty id adds nothing, so the request goes out
                // without a shop scope. The other shop-scoped methods repeat this pattern.
                string shopParam = (shopId != "" ? "/" + shopId : "");
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_SHOPSTATS6 + shopParam, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
                request.AddParameter("range", range);
                request.RequestFormat = DataFormat.Json;
            }
            else
            {
                request = new RestRequest(API_SHOPSTATS, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("range", range);
                request.AddParameter("shopid", shopId);
                request.RequestFormat = DataFormat.Json;
            }

            _client.ExecuteAsync<ShopStats>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new ShopStats());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// search is always sent, even when it is empty. Filters are considered only when filters
        /// is not null and IsSelected is true.
        /// </summary>
        public static Task<OrderData> getOrders(string shopId, string search = "", SelectedFilters filters = null)
        {
            var tcs = new TaskCompletionSource<OrderData>();
            RestRequest request;

            if (IsShopware6)
            {
                string shopParam = (shopId != "" ? "/" + shopId : "");
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_ORDERS6 + shopParam, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
            }
            else
            {
                request = new RestRequest(API_ORDERS, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("shopid", shopId);
            }
            request.AddParameter("search", search);
            
            if (filters != null && filters.IsSelected)
            {
                // Each filter is added only when its Id differs from
                // SelectedFilters.SelectedAllId, so a field left on "all" sends no parameter at
                // all. On a GET request RestSharp puts these bracketed names, such as
                // filter[dispatch], into the query string.
                if (filters.Dispatch.Id != SelectedFilters.SelectedAllId) request.AddParameter("filter[dispatch]", filters.Dispatch.Id);
                if (filters.OrderStatus.Id != SelectedFilters.SelectedAllId) request.AddParameter("filter[orderstatus]", filters.OrderStatus.Id);
                if (filters.PaymentMean.Id != SelectedFilters.SelectedAllId) request.AddParameter("filter[paymentmean]", filters.PaymentMean.Id);
                if (filters.PaymentStatus.Id != SelectedFilters.SelectedAllId) request.AddParameter("filter[paymentstatus]", filters.PaymentStatus.Id);
                if (filters.DeliveryStatus.Id != SelectedFilters.SelectedAllId) request.AddParameter("filter[deliverystatus]", filters.DeliveryStatus.Id);
            }
            
            request.RequestFormat = DataFormat.Json;

            _client.ExecuteAsync<OrderData>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new OrderData());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Uses the same endpoint as getOrders but narrows it with ordernumber instead of a search
        /// term or filters.
        /// </summary>
        public static Task<OrderData> getOrder(string shopId, string orderNumber)
        {
            var tcs = new TaskCompletionSource<OrderData>();
            RestRequest request;

            if (IsShopware6)
            {
                string shopParam = (shopId != "" ? "/" + shopId : "");
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_ORDERS6 + shopParam, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
                request.AddParameter("ordernumber", orderNumber);
                request.RequestFormat = DataFormat.Json;
            }
            else
            {
                request = new RestRequest(API_ORDERS, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("shopid", shopId);
                request.AddParameter("ordernumber", orderNumber);
                request.RequestFormat = DataFormat.Json;
            }

            _client.ExecuteAsync<OrderData>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new OrderData());
                }
                else
                {
                    // Recalc runs here, on the first entry only, before the task completes, so
                    // callers already see the recomputed values. Any further entries are passed on
                    // unchanged.
                    OrderData data = response.Data;
                    // An unknown order number comes back with no order to recalculate.
                    if (data.Data.Count > 0)
                        data.Data[0].Recalc();
                    tcs.SetResult(data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// group is passed through as given, and no shop id is involved.
        /// </summary>
        public static Task<StatesData> getStates(string group)
        {
            var tcs = new TaskCompletionSource<StatesData>();
            RestRequest request;

            if (IsShopware6)
            {
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_STATES6, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
                request.AddParameter("group", group);
                request.RequestFormat = DataFormat.Json;
            }
            else
            {
                request = new RestRequest(API_STATES, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("group", group);
                request.RequestFormat = DataFormat.Json;
            }

            _client.ExecuteAsync<StatesData>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new StatesData());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// The state change goes out as a GET in both paths. The two paths differ only in endpoint
        /// and in the bearer header, and they send the same ordernumber and state parameters.
        /// </summary>
        public static Task<ApiResponse> setOrderState(string orderNumber, string newState)
        {
            var tcs = new TaskCompletionSource<ApiResponse>();
            RestRequest request;

            if (IsShopware6)
            {
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_SET_ORDER_STATE6, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
            }
            else
            {
                request = new RestRequest(API_SET_ORDER_STATE, Method.GET)
                {
                    Timeout = timeout
                };
            }

            request.AddParameter("ordernumber", orderNumber);
            request.AddParameter("state", newState);
            request.RequestFormat = DataFormat.Json;
            
            _client.ExecuteAsync<ApiResponse>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new ApiResponse());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Exists only for the IsShopware6 API. For any other key it returns null instead of a
        /// Task, so awaiting the result without a null check throws NullReferenceException.
        /// </summary>
        public static Task<ApiResponse> setDeliveryState(string orderNumber, string newState)
        {
            if (!IsShopware6) return null;

            var tcs = new TaskCompletionSource<ApiResponse>();
            RestRequest request;

            _token = GetApiToken().GetAwaiter().GetResult();
            request = new RestRequest(API_SET_DELIVERY_STATE6, Method.GET)
            {
                Timeout = timeout
            };
            request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);

            request.AddParameter("ordernumber", orderNumber);
            request.AddParameter("state", newState);
            request.RequestFormat = DataFormat.Json;

            _client.ExecuteAsync<ApiResponse>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new ApiResponse());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Mirrors setOrderState: the same parameters and the same GET, with the payment endpoints
        /// instead.
        /// </summary>
        public static Task<ApiResponse> setPaymentState(string orderNumber, string newState)
        {
            var tcs = new TaskCompletionSource<ApiResponse>();
            RestRequest request;

            if (IsShopware6)
            {
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_SET_PAYMENT_STATE6, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
            }
            else
            {
                request = new RestRequest(API_SET_PAYMENT_STATE, Method.GET)
                {
                    Timeout = timeout
                };
            }

            request.AddParameter("ordernumber", orderNumber);
            request.AddParameter("state", newState);
            request.RequestFormat = DataFormat.Json;

            _client.ExecuteAsync<ApiResponse>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new ApiResponse());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// shopId is used only in the non-6 path. The IsShopware6 path sends no shop id at all.
        /// </summary>
        public static Task<EventsData> getEvents(string shopId)
        {
            var tcs = new TaskCompletionSource<EventsData>();
            RestRequest request;

            if (IsShopware6)
            {
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_EVENTS6, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
            }
            else
            {
                request = new RestRequest(API_EVENTS, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("shopid", shopId);
            }
            request.RequestFormat = DataFormat.Json;

            _client.ExecuteAsync<EventsData>(request, response => {
                if (response.Data == null)
                {
                    tcs.TrySetResult(new EventsData());
                }
                else
                {
                    tcs.TrySetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// The IsShopware6 path puts eventId into the path, so "42" gives ".../participants/42".
        /// The other path sends it as the eventid query parameter.
        /// </summary>
        public static Task<ParticipantsData> getParticipants(string eventId)
        {
            var tcs = new TaskCompletionSource<ParticipantsData>();
            RestRequest request;
            
            if (IsShopware6)
            {
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_PARTICIPANTS6 + "/" + eventId, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
            }
            else
            {
                request = new RestRequest(API_PARTICIPANTS, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("eventid", eventId);
            }
            request.RequestFormat = DataFormat.Json;
            
            _client.ExecuteAsync<ParticipantsData>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new ParticipantsData());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// In the IsShopware6 path the four values become path segments in a fixed order: hash,
        /// toggle as 1 or 0, event id, force as 1 or 0. With hash "h1", toggle true, no event and
        /// force false, the suffix is "/h1/1//0"; the empty event id leaves the double slash. The
        /// other path sends the same values as the parameters hash, toggle, eventid and force.
        /// </summary>
        public static Task<CheckInResponse> checkIn(string hash, bool toggle = false, ShopEvent shopEvent = null, bool forceCheckIn = false)
        {
            var tcs = new TaskCompletionSource<CheckInResponse>();
            RestRequest request;

            if (IsShopware6)
            {
                _token = GetApiToken().GetAwaiter().GetResult();
                string urlParams = "/" + hash + "/" + (toggle ? 1 : 0) + "/" + (shopEvent != null ? shopEvent.Id : "") + "/" + (forceCheckIn ? 1 : 0);
                request = new RestRequest(API_EVENTS_CHECKIN6 + urlParams, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
            }
            else
            {
                request = new RestRequest(API_EVENTS_CHECKIN, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("hash", hash);
                request.AddParameter("toggle", (toggle ? 1 : 0));
                request.AddParameter("eventid", (shopEvent != null ? shopEvent.Id : ""));
                request.AddParameter("force", (forceCheckIn ? 1 : 0));
            }
            request.RequestFormat = DataFormat.Json;

            _client.ExecuteAsync<CheckInResponse>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new CheckInResponse());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// enabled goes out as the string "1" or "0" in the status parameter in both paths.
        /// </summary>
        public static Task<ApiResponse> setMaintenanceMode(string shopId, bool enabled)
        {
            var tcs = new TaskCompletionSource<ApiResponse>();
            RestRequest request;

            if (IsShopware6)
            {
                string shopParam = (shopId != "" ? "/" + shopId : "");
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_SET_MAINTENANCE6 + shopParam, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
                request.AddParameter("status", enabled ? "1" : "0");
                request.RequestFormat = DataFormat.Json;
            }
            else
            {
                request = new RestRequest(API_SET_MAINTENANCE, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("shopid", shopId);
                request.AddParameter("status", enabled ? "1" : "0");
                request.RequestFormat = DataFormat.Json;
            }

            _client.ExecuteAsync<ApiResponse>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new ApiResponse());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// msg travels as a query parameter of a GET request, so the whole message becomes part of
        /// the URL.
        /// </summary>
        public static Task<ApiResponse> setShopMessage(string shopId, string msg)
        {
            var tcs = new TaskCompletionSource<ApiResponse>();
            RestRequest request;

            if (IsShopware6)
            {
                string shopParam = (shopId != "" ? "/" + shopId : "");
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_SET_SHOPMESSAGE6 + shopParam, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
                request.AddParameter("msg", msg);
                request.RequestFormat = DataFormat.Json;
            }
            else
            {
                request = new RestRequest(API_SET_SHOPMESSAGE, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("shopid", shopId);
                request.AddParameter("msg", msg);
                request.RequestFormat = DataFormat.Json;
            }

            _client.ExecuteAsync<ApiResponse>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new ApiResponse());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// query is always sent. exact=1 is added only when searchArticleNumber is true; otherwise
        /// the parameter is left out rather than sent as 0.
        /// </summary>
        public static Task<ArticleData> getArticles(string shopId, string query, bool searchArticleNumber = false)
        {
            var tcs = new TaskCompletionSource<ArticleData>();
            RestRequest request;

            if (IsShopware6)
            {
                string shopParam = (shopId != "" ? "/" + shopId : "");
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_ARTICLES6 + shopParam, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
            }
            else
            {
                request = new RestRequest(API_ARTICLES, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("shopid", shopId);
            }
            request.AddParameter("query", query);
            if (searchArticleNumber)
            {
                request.AddParameter("exact", "1");
            }
            request.RequestFormat = DataFormat.Json;

            _client.ExecuteAsync<ArticleData>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new ArticleData());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Posts the article's fields as a JSON body, and the same body goes to both endpoints;
        /// only the path and the IsShopware6 bearer header differ. The body is an anonymous object,
        /// so its property names are exactly the snake_case keys the server receives.
        /// </summary>
        public static Task<ApiResponse> updateArticle(string articleId, Article article)
        {
            var tcs = new TaskCompletionSource<ApiResponse>();
            RestRequest request;

            if (IsShopware6)
            {
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_ARTICLE_UPDATE6, Method.POST)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
            }
            else
            {
                request = new RestRequest(API_ARTICLE_UPDATE, Method.POST)
                {
                    Timeout = timeout
                };
            }
            request.RequestFormat = DataFormat.Json;
            request.AddJsonBody(new { 
                article_id = article.ArticleId,
                article_number = article.ArticleNumber,
                active = article.Active,
                highlight = article.Highlight,
                laststock = article.LastStock,
                instock = article.InStock,
                shippingfree = article.ShippingFree,
                shippingtime = article.ShippingTime
            });

            _client.ExecuteAsync<ArticleData>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new ArticleData());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// range defaults to "today" here, while getShopStatistics defaults to "day". sortMode goes
        /// out as 1 or 0.
        /// </summary>
        public static Task<TopArticleData> getTopArticles(string shopId, string range = "today", bool sortMode = false)
        {
            var tcs = new TaskCompletionSource<TopArticleData>();
            RestRequest request;

            if (IsShopware6)
            {
                string shopParam = (shopId != "" ? "/" + shopId : "");
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_TOP_ARTICLES6 + shopParam, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
                request.AddParameter("range", range);
                request.AddParameter("sortmode", (sortMode ? 1 : 0));
                request.RequestFormat = DataFormat.Json;
            }
            else
            {
                request = new RestRequest(API_TOP_ARTICLES, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("shopid", shopId);
                request.AddParameter("range", range);
                request.AddParameter("sortmode", (sortMode ? 1 : 0));
                request.RequestFormat = DataFormat.Json;
            }

            _client.ExecuteAsync<TopArticleData>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new TopArticleData());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Same shape as getTopArticles but without a sortmode parameter.
        /// </summary>
        public static Task<TopCustomerData> getTopCustomers(string shopId, string range = "today")
        {
            var tcs = new TaskCompletionSource<TopCustomerData>();
            RestRequest request;

            if (IsShopware6)
            {
                string shopParam = (shopId != "" ? "/" + shopId : "");
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_TOP_CUSTOMERS6 + shopParam, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
                request.AddParameter("range", range);
                request.RequestFormat = DataFormat.Json;
            }
            else
            {
                request = new RestRequest(API_TOP_CUSTOMERS, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("shopid", shopId);
                request.AddParameter("range", range);
                request.RequestFormat = DataFormat.Json;
            }

            _client.ExecuteAsync<TopCustomerData>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new TopCustomerData());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Same parameters as getTopArticles, sent to the supplier endpoints.
        /// </summary>
        public static Task<TopSupplierData> getTopSuppliers(string shopId, string range = "today", bool sortMode = false)
        {
            var tcs = new TaskCompletionSource<TopSupplierData>();
            RestRequest request;

            if (IsShopware6)
            {
                string shopParam = (shopId != "" ? "/" + shopId : "");
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_TOP_SUPPLIERS6 + shopParam, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
                request.AddParameter("range", range);
                request.AddParameter("sortmode", (sortMode ? 1 : 0));
                request.RequestFormat = DataFormat.Json;
            }
            else
            {
                request = new RestRequest(API_TOP_SUPPLIERS, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("shopid", shopId);
                request.AddParameter("range", range);
                request.AddParameter("sortmode", (sortMode ? 1 : 0));
                request.RequestFormat = DataFormat.Json;
            }

            _client.ExecuteAsync<TopSupplierData>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new TopSupplierData());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Looks up a single customer by number through the customernumber parameter, scoped to the
        /// shop like the other shop-scoped calls.
        /// </summary>
        public static Task<CustomerData> getCustomer(string shopId, string number)
        {
            var tcs = new TaskCompletionSource<CustomerData>();
            RestRequest request;

            if (IsShopware6)
            {
                string shopParam = (shopId != "" ? "/" + shopId : "");
                _token = GetApiToken().GetAwaiter().GetResult();
                request = new RestRequest(API_CUSTOMER6 + shopParam, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddHeader("Authorization", _token.token_type + " " + _token.access_token);
                request.AddParameter("customernumber", number);
                request.RequestFormat = DataFormat.Json;
            }
            else
            {
                request = new RestRequest(API_CUSTOMER, Method.GET)
                {
                    Timeout = timeout
                };
                request.AddParameter("shopid", shopId);
                request.AddParameter("customernumber", number);
                request.RequestFormat = DataFormat.Json;
            }

            _client.ExecuteAsync<CustomerData>(request, response => {
                if (response.Data == null)
                {
                    tcs.SetResult(new CustomerData());
                }
                else
                {
                    tcs.SetResult(response.Data);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Splits s at '@' and fills both outputs only when it contains exactly one '@': "a@b"
        /// gives "a" and "b". "ab" and "a@b@c" both give two empty strings, and a null s throws.
        /// </summary>
        public static void getParts(string s, out string part1, out string part2)
        {
            part1 = "";
            part2 = "";
            string[] parts = s.Split('@');
            if (parts.Length != 2) return;

            part1 = parts[0];
            part2 = parts[1];
        }


        /// <summary>
        /// Ordinal comparison, so the test is case sensitive; a null argument throws
        /// NullReferenceException.
        /// </summary>
        public static Boolean IsShopware6Key(string s)
        {
            return s.StartsWith(SHOPWARE6_PREFIX, StringComparison.Ordinal);
        }

        /// <summary>
        /// Maps an ISO currency code to a display symbol by exact, case-sensitive match. Unlisted
        /// codes, lower-case codes such as "eur" and null all give "". Several codes share one
        /// symbol, so the result can't be mapped back to a code.
        /// </summary>
        public static string GetCurrencySymbol(string currency)
        {
            string sym = "";

            if (currency == "EUR")
            {
                sym = "€";
            }
            else if (currency == "GBP" || currency == "GIP")
            {
                sym = "£";
            }
            else if (currency == "CNY")
            {
                sym = "¥";
            }
            else if (currency == "JPY") // japanese yen
            {
                sym = "¥";
            }
            else if (currency == "DKK" || currency == "ISK")
            {
                sym = "kr";
            }
            else if (currency == "USD" || currency == "HKD" || currency == "NZD" || currency == "AUD")
            {
                sym = "$";
            }

            return sym;
        }

        /// <summary>
        /// Builds the full set of push topics, the two fixed ones plus one per ShopConfig stored in
        /// DB, then replaces all current subscriptions with that set. It must run on the thread
        /// that owns DB and should run again whenever shops are added or removed.
        /// </summary>
        public static void SubscribeToFirTopics()
        {
            var topics = new List<string>();
            topics.Add(FCM_TOPIC_ALL);
            topics.Add(FCM_TOPIC_SHOPMANAGER);

            Console.WriteLine("--- Subscribing topics");
            foreach (ShopConfig shop in Api.DB.All<ShopConfig>())
            {
                // The topic is the shop's ApiKey, an underscore, then its ShopId. ApiKey "K" with
                // ShopId "7" gives "K_7", and with an empty ShopId it gives "K_all".
                string topic = shop.ApiKey + "_" + (shop.ShopId != "" ? shop.ShopId : FCM_TOPIC_ALL);
                
                topics.Add(topic);
                Console.WriteLine("* " + shop.GetTitle + " / " + shop.GetName);
            }

            try
            {
                // Unsubscribing everything first drops topics of shops that are no longer in the
                // database. If either call throws, the exception is only written to the console
                // and the listing below still runs.
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.UnsubscribeAll();
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Subscribe(topics.ToArray());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            Console.WriteLine("--- subscribed to:");
            foreach (string t in Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.SubscribedTopics)
            {
                // Per-shop topics contain the shop's ApiKey, so the log shows them only as "(shop
                // topic)"; the two fixed topics are printed by name.
                Console.WriteLine("- " + (t == FCM_TOPIC_ALL || t == FCM_TOPIC_SHOPMANAGER ? t : "(shop topic)"));
            }
        }

        /// <summary>
        /// Uses the plugin's shared Current player: the sound is loaded, the loop flag is set and
        /// playback starts, in that order. loop defaults to false, so a sound plays once unless the
        /// caller asks for looping.
        /// </summary>
        public static void PlaySound(string soundFile, bool loop = false)
        {
            var player = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Current;
            player.Load(soundFile);
            player.Loop = loop;
            player.Play();
        }

    }
}
