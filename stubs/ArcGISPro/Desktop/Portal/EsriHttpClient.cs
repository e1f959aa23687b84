// Stand-in for ArcGIS Pro: its HTTP client, a thin wrapper over System.Net.Http that really sends the request.
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ArcGIS.Desktop.Core
{
    public class EsriHttpClient
    {
        internal static readonly HttpClient Shared = new HttpClient();

        public EsriHttpResponseMessage Post(string requestUri, HttpContent content) => PostAsync(requestUri, content).GetAwaiter().GetResult();

        /// <summary>
        /// Adds no portal token, unlike ArcGIS Pro's client, which signs requests for the signed-on
        /// portal.
        /// </summary>
        public async Task<EsriHttpResponseMessage> PostAsync(string requestUri, HttpContent content)
        {
            return new EsriHttpResponseMessage(await Shared.PostAsync(requestUri, content).ConfigureAwait(false));
        }
    }

    public class EsriHttpResponseMessage
    {
        private readonly HttpResponseMessage _response;

        internal EsriHttpResponseMessage(HttpResponseMessage response) { _response = response; }

        public HttpStatusCode StatusCode => _response.StatusCode;
        public HttpContent Content => _response.Content;
    }
}
