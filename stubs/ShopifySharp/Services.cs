// Stand-in for the ShopifySharp library, which no package registry here serves: only the
// services, filters and list result that QuanoDex calls, talking JSON to a shop's Admin REST API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using ShopifySharp.Filters;
using ShopifySharp.Lists;

namespace ShopifySharp
{
    /// <summary>
    /// Sends requests to /admin/api/2024-01/ at the scheme, host and port of the shop URL (its
    /// path is ignored; https when it names no scheme), with the token in X-Shopify-Access-Token.
    /// A response that is not a success throws.
    /// </summary>
    public abstract class ShopifyService
    {
        private static readonly HttpClient client = new HttpClient();
        private static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore
        });
        private readonly string apiBase;
        private readonly string token;

        protected ShopifyService(string shopUrl, string token)
        {
            if (!shopUrl.Contains("://")) shopUrl = "https://" + shopUrl;
            apiBase = new Uri(shopUrl).GetLeftPart(UriPartial.Authority) + "/admin/api/2024-01/";
            this.token = token;
        }

        protected async Task<ListResult<T>> GetListAsync<T>(string resource, ListFilter<T> filter = null)
        {
            string query = filter == null ? "" : string.Join("&", filter.ToParameters().Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
            using (var response = await SendAsync(HttpMethod.Get, resource + ".json" + (query == "" ? "" : "?" + query), null))
            {
                JObject body = await ReadAsync(response);
                string key = resource.Substring(resource.LastIndexOf('/') + 1);
                string nextPageInfo = null;
                if (response.Headers.TryGetValues("Link", out var links))
                {
                    Match next = Regex.Match(string.Join(",", links), @"<[^>]*[?&]page_info=([^&>]+)[^>]*>;\s*rel=""next""");
                    if (next.Success) nextPageInfo = Uri.UnescapeDataString(next.Groups[1].Value);
                }
                return new ListResult<T>(body[key].ToObject<List<T>>(serializer), nextPageInfo);
            }
        }

        protected async Task<T> PostAsync<T>(string resource, string key, T entity)
        {
            var content = new JObject { [key] = JObject.FromObject(entity, serializer) };
            using (var response = await SendAsync(HttpMethod.Post, resource + ".json", new StringContent(content.ToString(), Encoding.UTF8, "application/json")))
            {
                return (await ReadAsync(response))[key].ToObject<T>(serializer);
            }
        }

        /// <summary>Reads a JSON body with its dates left as text, so a date keeps its own offset.</summary>
        private static async Task<JObject> ReadAsync(HttpResponseMessage response)
        {
            using (var reader = new JsonTextReader(new StringReader(await response.Content.ReadAsStringAsync())) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent content)
        {
            var request = new HttpRequestMessage(method, apiBase + path) { Content = content };
            request.Headers.Add("X-Shopify-Access-Token", token);
            var response = await client.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                string message = $"({(int)response.StatusCode} {response.ReasonPhrase}) {await response.Content.ReadAsStringAsync()}";
                response.Dispose();
                // A failed response throws HttpRequestException holding the status and body text.
                // ShopifySharp throws its own ShopifyException instead, and
                // ShopifyRateLimitException for a 429.
                throw new HttpRequestException(message);
            }
            return response;
        }
    }

    public class ProductService : ShopifyService
    {
        public ProductService(string shopUrl, string token) : base(shopUrl, token) { }

        /// <summary>
        /// includePresentmentPrices is ignored here. In ShopifySharp, true adds a request header
        /// that asks the shop to include presentment prices.
        /// </summary>
        public Task<ListResult<Product>> ListAsync(ListFilter<Product> filter = null, bool includePresentmentPrices = false) => GetListAsync("products", filter);
    }

    public class LocationService : ShopifyService
    {
        public LocationService(string shopUrl, string token) : base(shopUrl, token) { }

        public Task<ListResult<Location>> ListAsync() => GetListAsync<Location>("locations");
    }

    public class InventoryLevelService : ShopifyService
    {
        public InventoryLevelService(string shopUrl, string token) : base(shopUrl, token) { }

        public Task<ListResult<InventoryLevel>> ListAsync(ListFilter<InventoryLevel> filter) => GetListAsync("inventory_levels", filter);
    }

    public class PriceRuleService : ShopifyService
    {
        public PriceRuleService(string shopUrl, string token) : base(shopUrl, token) { }

        public Task<ListResult<PriceRule>> ListAsync() => GetListAsync<PriceRule>("price_rules");
    }

    public class CollectionService : ShopifyService
    {
        public CollectionService(string shopUrl, string token) : base(shopUrl, token) { }

        public Task<ListResult<Product>> ListProductsAsync(long collectionId) => GetListAsync<Product>($"collections/{collectionId}/products");
    }

    public class MetaFieldService : ShopifyService
    {
        public MetaFieldService(string shopUrl, string token) : base(shopUrl, token) { }

        /// <summary>The metafields of one resource, such as ("variants", id) or ("products", id).</summary>
        public Task<ListResult<MetaField>> ListAsync(long resourceId, string resourceType) => GetListAsync<MetaField>($"{resourceType}/{resourceId}/metafields");
    }

    public class CustomerService : ShopifyService
    {
        public CustomerService(string shopUrl, string token) : base(shopUrl, token) { }

        public Task<ListResult<Customer>> ListAsync(ListFilter<Customer> filter = null) => GetListAsync("customers", filter);

        public Task<Customer> CreateAsync(Customer customer) => PostAsync("customers", "customer", customer);
    }

    public class OrderService : ShopifyService
    {
        public OrderService(string shopUrl, string token) : base(shopUrl, token) { }

        public Task<Order> CreateAsync(Order order) => PostAsync("orders", "order", order);
    }
}

namespace ShopifySharp.Filters
{
    /// <summary>A page size and the cursor of the page wanted (none for the first page).</summary>
    public class ListFilter<T>
    {
        public int? Limit { get; set; }

        public string PageInfo { get; set; }

        public virtual IEnumerable<KeyValuePair<string, string>> ToParameters()
        {
            if (Limit.HasValue) yield return new KeyValuePair<string, string>("limit", Limit.Value.ToString());
            if (PageInfo != null) yield return new KeyValuePair<string, string>("page_info", PageInfo);
        }
    }

    public class ProductListFilter : ListFilter<Product> { }

    public class CustomerListFilter : ListFilter<Customer> { }

    public class InventoryLevelListFilter : ListFilter<InventoryLevel>
    {
        /// <summary>
        /// Only LocationIds is offered; ShopifySharp's filter also takes InventoryItemIds.
        /// </summary>
        public IEnumerable<long> LocationIds { get; set; }

        public override IEnumerable<KeyValuePair<string, string>> ToParameters()
        {
            var parameters = base.ToParameters().ToList();
            if (LocationIds != null) parameters.Add(new KeyValuePair<string, string>("location_ids", string.Join(",", LocationIds)));
            return parameters;
        }
    }
}

namespace ShopifySharp.Lists
{
    /// <summary>One page of a list, with the cursor of the next page when the shop has one.</summary>
    public class ListResult<T>
    {
        private readonly string nextPageInfo;

        public ListResult(IEnumerable<T> items, string nextPageInfo)
        {
            Items = items;
            this.nextPageInfo = nextPageInfo;
        }

        public IEnumerable<T> Items { get; }

        public bool HasNextPage => nextPageInfo != null;

        /// <summary>The filter for the next page: its cursor and the page size, nothing else.</summary>
        public ListFilter<T> GetNextPageFilter(int? limit = null) => new ListFilter<T> { Limit = limit, PageInfo = nextPageInfo };
    }
}
