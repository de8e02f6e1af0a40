/*
 * Wraps the active third-party payment provider, the SystemThirdPartyPayments row with Status 1.
 * It builds a ThirdPartyPayment object from that row's JSON parameters. Callers use it to fetch a
 * payment QR code image, query or void a transaction by reference, and read the tips and sale
 * amount. ThirdPartyPayTranQuery starts a background thread that checks pending
 * OrderThirdpartyPayments rows once a minute. For each payment the provider confirms, it records
 * the tips and success, rechecks the order payment and notifies the client over a socket.
 */
using System;
using System.Drawing;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ThirdPartyPayments;
using ralnoTia.Entity.Order;
using System.Configuration;
using ralnoTia.Models;
using Fleck;
using SocketLibrary;

namespace ralnoTia.ThirdPartyPayments
{
    public class ThirdPartyPay
    {
        private string ResponseResult { get; set; }
        private string ReferenceId { get; set; }
        private string QRCodeURL { get; set; }
        private SystemThirdPartyPayments PaymentsAPI { get; set; }
        private JObject Params { get; set; }
        private ThirdPartyPayment ThirdPartyPayObj { get; set; }

        public ThirdPartyPay()
        {
            // Any failure here, such as no active provider or bad JSON, is swallowed and leaves
            // the properties null. GetQRCode and ThirdPartyPayTranQuery check PaymentsAPI before
            // going on; the other methods do not.
            try
            {
                PaymentsAPI = MySqlORM.DB.Select<SystemThirdPartyPayments>().Where(p => p.Status == 1).ToOne();
                Params = (JObject)JsonConvert.DeserializeObject(PaymentsAPI.Parameters);
                ThirdPartyPayObj = new ThirdPartyPayment(PaymentsAPI.Title, Params);
            }
            catch
            {
                
            }
        }

        public Image GetQRCode(uint orderNo, uint paymentId, decimal amount)
        {
            if (PaymentsAPI == null) return null;

            // The provider sets up the payment first, and the image is then downloaded from the
            // URL it exposes. The download blocks on the task's result, and any download or image
            // error returns null.
            ThirdPartyPayObj.GetQRCode(orderNo, paymentId, amount);
            try
            {
                HttpClient httpClient = new HttpClient();
                Task<Stream> stream = httpClient.GetStreamAsync(ThirdPartyPayObj.GetQRCodeURL());
                return Image.FromStream(stream.Result);
            }
            catch
            {
                return null;
            }
        }

        public decimal GetTips()
        {
            // Tips and sale amount come as strings from the provider object. Null or empty gives
            // 0, while non-numeric text makes decimal.Parse throw.
            if (string.IsNullOrEmpty(ThirdPartyPayObj.GetTips())) return 0;
            return decimal.Parse(ThirdPartyPayObj.GetTips());
        }

        public decimal GetSaleAmount()
        {
            if (string.IsNullOrEmpty(ThirdPartyPayObj.GetSaleAmount())) return 0;
            return decimal.Parse(ThirdPartyPayObj.GetSaleAmount());
        }

        public string Response()
        {
            return ThirdPartyPayObj.Response();
        }
        public string GetReferenceId()
        {
            return ThirdPartyPayObj.GetReferenceId();
        }

        public bool TransactionQuery(string _reference)
        {
            return ThirdPartyPayObj.TransactionQuery(_reference);
        }

        public bool TransactionVoid(string _reference)
        {
            return ThirdPartyPayObj.TransactionVoid(_reference);
        }

        public void ThirdPartyPayTranQuery()
        {
            if (PaymentsAPI == null) return;
            ThreadStart thr = new ThreadStart(this.ThreadThirdPartyPayTranQuery);
            Thread th = new Thread(thr);
            th.Start();
            th.IsBackground = true;
        }

        private void ThreadThirdPartyPayTranQuery()
        {
            var Params = (JObject)JsonConvert.DeserializeObject(PaymentsAPI.Parameters);

            while (true)
            {
                try
                {
                    var pendingPaymentLists = MySqlORM.DB.Select<OrderThirdpartyPayments>().Where(p => p.Status == (int)PayStatus.Pending).ToList();
                    // An empty list throws only so the loop skips straight to the one-minute
                    // sleep.
                    if (pendingPaymentLists.Count == 0) throw new InvalidOperationException("No Payment Data");

                    foreach (var payment in pendingPaymentLists)
                    {
                        if (string.IsNullOrEmpty(payment.ReferenceId)) continue;
                        // GetTips is called after this query, so the tips come from the provider's
                        // state at that point, before the next reference is queried.
                        if (TransactionQuery(payment.ReferenceId))
                        {
                            MySqlORM.DB.Update<OrderPayments>().Set(p => p.Tips, GetTips()).Where(p => p.Id == payment.PaymentId).ExecuteAffrows();
                            MySqlORM.DB.Update<OrderLists>().Set(p => p.Tips + GetTips()).Where(p => p.Id == payment.OrderId).ExecuteAffrows();
                            // The row is marked Success, so it leaves the pending list on later
                            // passes.
                            MySqlORM.DB.Update<OrderThirdpartyPayments>().Set(p => p.Status, (int)PayStatus.Success).Where(p => p.Id == payment.Id).ExecuteAffrows();

                            OrderPayments orderPayment = MySqlORM.DB.Select<OrderPayments>().Where(p => p.Id == payment.PaymentId).ToOne();
                            if (orderPayment != null)
                            {
                                // The payment is reloaded after the updates, so CheckPayment sees
                                // the stored tips. The client is notified only when the payment
                                // belongs to an order.
                                PaymentFunction.CheckPayment(orderPayment);
                                if (orderPayment.OrderId != 0)
                                {
                                    NotifyClient(payment.OrderId, payment.PaymentId);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    Thread.Sleep(TimeSpan.FromMinutes(1));
                }
            }
        }

        protected void NotifyClient(ulong OrderId = 0, uint? PaymentId = null, int code = 3)
        {
            // The send runs on the thread pool, so the polling loop does not wait for the socket.
            // Send errors are only written to the console.
            Task.Run(() =>
            {
                string host = ConfigurationManager.AppSettings["server_address"];
                int port = int.Parse(ConfigurationManager.AppSettings["socket_port"]);

                SocketMessage socketMessage = new SocketMessage();
                WebSocketOrder wso = new WebSocketOrder();
                wso.OrderId = OrderId;
                wso.PaymentId = PaymentId;
                // Code defaults to 3. The message carries the order and payment ids and is sent as
                // JSON.
                socketMessage.Code = code;
                socketMessage.Message = "Ok";
                socketMessage.Data = wso;

                var data = SerializeData(socketMessage);
                try
                {
                    using (var socket = new ConnectedSocket(host, port))
                    {
                        socket.Send(data);
                    }
                }catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            });
        }
        protected string SerializeData(object Value)
        {
            return JsonConvert.SerializeObject(Value);
        }
    }
}
