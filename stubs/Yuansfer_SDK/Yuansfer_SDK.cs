// Stands in for the Yuansfer SDK (not served): only the members
// 006_ThirdPartyPayments/src/YuansferPayment/YuansferPay.cs calls. Requests go as JSON over HTTP to
// the service address in appSettings "yuansferUrl" (PRODUCT) or "yuansferSandboxUrl" (SANDBOX);
// here that is the stand-in of stubs/YuansferService on 127.0.0.1.
using System.Configuration;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Yuansfer_SDK.src.config;
using Yuansfer_SDK.src.request;

namespace Yuansfer_SDK.src.enums
{
    public class EnvironmentEnums
    {
        public static readonly EnvironmentEnums SANDBOX = new EnvironmentEnums("yuansferSandboxUrl");
        public static readonly EnvironmentEnums PRODUCT = new EnvironmentEnums("yuansferUrl");
        private readonly string key;
        private EnvironmentEnums(string key) { this.key = key; }
        public string Value => ConfigurationManager.AppSettings[key];
    }
}

namespace Yuansfer_SDK.src.config
{
    public class YuanpayConfig
    {
        public string merchantNo, storeNo, token, env;
    }
}

namespace Yuansfer_SDK.src.request
{
    public abstract class YuanpayRequest
    {
        [JsonIgnore] public abstract string path { get; }
    }
}

namespace Yuansfer_SDK.src.request.transaction
{
    public class GenerateMixedQrcodeRequest : YuanpayRequest
    {
        public override string path => "mixed-qrcode/generate";
        public string currency, settleCurrency, saleAmount, tip, tax, reference, description, note, ipnUrl, needQrcode, needTip;
    }

    public class MixedQueryRequest : YuanpayRequest
    {
        public override string path => "mixed-qrcode/query";
        public string recordNo;
    }

    public class MixedCancelRequest : YuanpayRequest
    {
        public override string path => "mixed-qrcode/cancel";
        public string recordNo;
    }
}

namespace Yuansfer_SDK.src.response.transaction
{
    public class GenerateMixedQrcodeResponse { public string retCode; public JObject result; }
    public class MixedQueryResponse { public string retCode; }
    public class MixedCancelResponse { public string retCode; }
}

namespace Yuansfer_SDK.src.client
{
    public class YuanpayClient
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly YuanpayConfig config;
        protected YuanpayClient(YuanpayConfig config) { this.config = config; }

        public T execute<T>(YuanpayRequest request)
        {
            // Empty fields are left off, as the callers expect for tax and tip.
            var body = JObject.FromObject(request, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            // Only merchantNo and storeNo are added to the body, and config.token goes unused,
            // whereas the Yuansfer SDK signs every request with a verifySign computed from the
            // token.
            body["merchantNo"] = config.merchantNo;
            body["storeNo"] = config.storeNo;
            var reply = http.PostAsync(config.env.TrimEnd('/') + "/" + request.path, new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result;
            return JsonConvert.DeserializeObject<T>(reply.Content.ReadAsStringAsync().Result);
        }
    }

    public class YuanpayV3Client : YuanpayClient
    {
        public YuanpayV3Client(YuanpayConfig config) : base(config) { }
    }
}
