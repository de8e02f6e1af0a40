/*
 * Wraps a provider chosen by name and forwards every IThirdPartyPay call to it unchanged. The
 * constructor picks the provider from classObj and hands it the JObject settings. Callers then run
 * GetQRCode before reading the URL, reference, tips or amount, which the provider fills in.
 */
using Newtonsoft.Json.Linq;
using ThirdPartyPayments.YuansferPayment;

namespace ThirdPartyPayments
{
    public class ThirdPartyPayment : IThirdPartyPay
    {
        public IThirdPartyPay PaymentObj { get; set; }
        public JObject Params { get; set; }

        /// <summary>
        /// Only the name "YuansferPay" creates a provider; any other name leaves PaymentObj null,
        /// and every forwarding method here would then throw NullReferenceException.
        /// </summary>
        public ThirdPartyPayment(string classObj, JObject _Params)
        {
            Params = _Params;
            if (classObj == "YuansferPay")
            {
                IThirdPartyPay yuansferObj = new YuansferPayment.YuansferPay(Params);
                PaymentObj = yuansferObj;
            }
        }

        public void GetQRCode(uint orderNo, uint paymentId, decimal amount)
        {
            PaymentObj.GetQRCode(orderNo, paymentId, amount);
        }

        public string GetQRCodeURL()
        {
            return PaymentObj.GetQRCodeURL();
        }

        public string GetReferenceId()
        {
            return PaymentObj.GetReferenceId();
        }

        public string GetResult(uint orderNo)
        {
            return PaymentObj.GetResult(orderNo);
        }

        public string Response()
        {
            return PaymentObj.Response();
        }

        public bool TransactionQuery(string _reference)
        {
            return PaymentObj.TransactionQuery(_reference);
        }

        public bool TransactionVoid(string _reference)
        {
            return PaymentObj.TransactionVoid(_reference);
        }

        public string GetTips()
        {
            return PaymentObj.GetTips();
        }

        public string GetSaleAmount()
        {
            return PaymentObj.GetSaleAmount();
        }

    }
}
