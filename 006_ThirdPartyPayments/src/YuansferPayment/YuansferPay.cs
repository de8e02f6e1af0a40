/*
 * Drives Yuansfer mixed QR-code payments through the SDK client, which both constructors build
 * from merchant number, store number, token and a sandbox/production switch. GetQRCode sends a
 * sale through GetResult and, on success, stores the QR URL, reference, tip and sale amount that
 * the getters return later. TransactionQuery and TransactionVoid send a record number and report
 * whether the reply code matched.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Yuansfer_SDK.src.client;
using Yuansfer_SDK.src.config;
using Yuansfer_SDK.src.enums;
using Yuansfer_SDK.src.request.transaction;
using Yuansfer_SDK.src.response.transaction;

namespace ThirdPartyPayments.YuansferPayment
{
    public class YuansferPay : IThirdPartyPay
    {
        public string MerChantNo { get; set; }
        public string StoreNo { get; set; }
        public string Token { get; set; }
        public string Notes { get; set; }
        public string Description { get; set; }
        public string ReturnURl { get; set; }
        public JObject Params { get; set; }
        public string SaleAmount { get; set; } = "0";
        public string Tax { get; set; } = "";
        public string Tips { get; set; } = "";
        public string NeedTip { get; set; } = "false";
        public string ReferenceId { get; set; }
        public string QRCodeURL { get; set; }
        public bool TestMode { get; set; } = false;
        public string ResponseResult { get; set; }
               
        private YuanpayClient YuanClient { get; set; }

        /// <summary>
        /// merchantNo, storeNo and token are read with ToString, so a missing key throws
        /// NullReferenceException; a missing testMode gives false through Convert.ToBoolean(null)
        /// and selects production. Params is kept because GetQRCode reads it again.
        /// </summary>
        public YuansferPay(JObject Params)
        {
            this.Params = Params;
            MerChantNo = Params["merchantNo"].ToString();
            StoreNo = Params["storeNo"].ToString();
            Token = Params["token"].ToString();
            TestMode = Convert.ToBoolean(Params["testMode"]);

            YuanpayConfig config = new YuanpayConfig();
            config.merchantNo = MerChantNo;
            config.storeNo = StoreNo;
            config.token = Token;
            if (TestMode)
            {
                config.env = EnvironmentEnums.SANDBOX.Value;
            }
            else
            {
                config.env = EnvironmentEnums.PRODUCT.Value;
            }
            YuanClient = new YuanpayV3Client(config);           
        }

        /// <summary>
        /// Builds the same client from explicit values but leaves Params null, so GetQRCode on an
        /// instance made this way ends in its catch with no QR code.
        /// </summary>
        public YuansferPay(string merchantNo,string storeNo, string token, bool testMode=false)
        {
            MerChantNo = merchantNo;
            StoreNo = storeNo;
            Token = token;
            TestMode = testMode;

            YuanpayConfig config = new YuanpayConfig();
            config.merchantNo = MerChantNo;
            config.storeNo = StoreNo;
            config.token = Token;
            if (TestMode)
            {
                config.env = EnvironmentEnums.SANDBOX.Value;
            }
            else
            {
                config.env = EnvironmentEnums.PRODUCT.Value;
            }
            YuanClient = new YuanpayV3Client(config);
        }

        /// <summary>
        /// Sends one mixed QR-code request built from the current properties and returns the raw
        /// result as a string, or null when retCode is anything other than "000100".
        /// </summary>
        public string GetResult(uint orderNo)
        {
            GenerateMixedQrcodeRequest request = new GenerateMixedQrcodeRequest();

            Random r = new Random();
            int ramontNum = r.Next(1000, 9999);

            request.saleAmount = SaleAmount;
            request.currency = "USD";
            request.settleCurrency = "USD";
            request.needQrcode = "true";
            // The reference joins orderNo plus 95, an 18-digit timestamp and a random number from
            // 1000 to 9998 (Next excludes 9999); for orderNo 12 it starts "107".
            request.reference = (orderNo+95).ToString()+DateTime.Now.ToString("yyyyMMddHHmmssffff") + ramontNum.ToString();
            request.note = Notes;
            request.description = Description;
            request.ipnUrl = ReturnURl;
            // An empty Tax or Tips leaves that request field unset instead of sending an empty
            // string.
            if (!string.IsNullOrEmpty(Tax))
            {
                request.tax = Tax;
            }
            if(!string.IsNullOrEmpty(Tips))
            {
                request.tip = Tips;
            }
            request.needTip = NeedTip;

            var response = YuanClient.execute<GenerateMixedQrcodeResponse>(request);

            if (response.retCode == "000100")
            {
                return response.result.ToString();
            }
            return null;
        }

        public bool TransactionQuery(string _reference)
        {
            // A null or empty record number returns false without contacting the service.
            if(string.IsNullOrEmpty(_reference)) return false;
            MixedQueryRequest request = new MixedQueryRequest();
            request.recordNo = _reference;
            var response = YuanClient.execute<MixedQueryResponse>(request);
            if (response.retCode == "000100") return true;
            return false;
        }

        public bool TransactionVoid(string _reference)
        {
            if (string.IsNullOrEmpty(_reference)) return false;
            MixedCancelRequest request = new MixedCancelRequest();
            request.recordNo = _reference;
            var response = YuanClient.execute<MixedCancelResponse>(request);
            if (response.retCode == "000100") return true;
            return false;
        }
               
        /// <summary>
        /// Any failure, including a null result or a missing JSON field, is swallowed; the QR code
        /// URL and reference are then left empty.
        /// </summary>
        public void GetQRCode(uint orderNo, uint paymentId, decimal amount)
        {
            // Clearing first means a failed call leaves the getters returning null rather than
            // values from an earlier order.
            QRCodeURL = null;
            ReferenceId = null;
            try
            {
                // The request goes through a separate instance built from Params, so only amount
                // and the tip setting reach it; this object's Notes, Description, ReturnURl and
                // Tax are not sent.
                ThirdPartyPayments.YuansferPayment.YuansferPay Yuansferpay = new ThirdPartyPayments.YuansferPayment.YuansferPay(Params["merchantNo"].ToString(),
                   Params["storeNo"].ToString(), Params["token"].ToString(), Convert.ToBoolean(Params["testMode"]));
                Yuansferpay.SaleAmount = amount.ToString();
                // The comparison ignores case, so a JSON true (ToString gives "True") turns
                // tipping on; Tips is emptied so no fixed tip is sent while needTip asks for one.
                if (Params["tipsRequired"] != null && Params["tipsRequired"].ToString().ToLower() == "true".ToLower())
                {
                    Yuansferpay.Tips = "";
                    Yuansferpay.NeedTip = "true";
                }
                ResponseResult = Yuansferpay.GetResult(orderNo);
                if (!string.IsNullOrEmpty(ResponseResult))
                {
                    // The result must be a JSON object with qrcodeUrl, reference, tip and
                    // saleAmount; a missing field throws on ToString and lands in the catch,
                    // possibly after QRCodeURL is already set.
                    JObject resultObj = (JObject)JsonConvert.DeserializeObject(ResponseResult);
                    QRCodeURL = resultObj["qrcodeUrl"].ToString();
                    ReferenceId = resultObj["reference"].ToString();
                    // Tips and SaleAmount are replaced with the values the service returned, so
                    // GetTips and GetSaleAmount report those figures afterwards.
                    Tips= resultObj["tip"].ToString();
                    SaleAmount = resultObj["saleAmount"].ToString();
                }
                else
                {
                    return;
                }
            }
            catch
            {
            }
        }

        public string GetQRCodeURL()
        {
            return QRCodeURL;
        }

        public string GetReferenceId()
        {
            return ReferenceId;
        }

        /// <summary>
        /// ResponseResult is set only when GetQRCode reaches GetResult; it is null when that call
        /// found no success code.
        /// </summary>
        public string Response()
        {
            return ResponseResult;
        }

        public string GetTips()
        {
            return Tips;
        }

        public string GetSaleAmount()
        {
            return SaleAmount;
        }
    }    
}
