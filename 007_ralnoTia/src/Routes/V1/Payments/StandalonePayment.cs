/*
 * Registers a POST endpoint that records a card sale without a live terminal exchange and returns
 * the stored payment as compressed JSON. The handler turns the request body into a new
 * OrderPayments record and hands it to PaymentProcessing. PaymentProcessing fills the card fields
 * with fixed placeholder values and stores the payment inside one database transaction. In that
 * same transaction it adds the tips to the order and, for a split payment, to the split. The
 * handler then runs PaymentFunction.CheckPayment and notifies clients of the order; any exception
 * becomes a 400 reply carrying its message.
 */
using Newtonsoft.Json;
using Payment.Common.Pax;
using Payment.Models;
using SimpleHttp;
using System;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;
using static Payment.Enum.Pax.PaxEnums;

namespace ralnoTia.Routes.V1.Payments
{
    /// <summary>
    /// Its constructor does all the routing work; each instance adds its route once, using the path
    /// GetRoutePath derives for it.
    /// </summary>
    public class StandalonePayment : BasePayment
    {
        private string route;
        private string SavePath = string.Format("signature\\{0}\\", DateTime.Now.ToString("yyyyMMdd"));

        public StandalonePayment()
        {
            route = GetRoutePath(this);

            // The {station} segment reaches the handler through data["station"]; the handler also
            // reads the StationID, OperatorID and Authorization headers.
            Route.Add(this.route+"/{station}", (myRequest, myResponse,data) => {
                try
                {
                    using (Stream body = myRequest.InputStream) //here we have data
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string json = reader.ReadToEnd();
                            OrderPayments myEntity = JsonConvert.DeserializeObject<OrderPayments>(json);


                            PaymentModel data_on = new PaymentModel();
                            TerminalConfigModel config = new TerminalConfigModel();

                            // A missing OperatorID header gives 0, but a non-numeric one throws
                            // and ends in a 400. This value is passed only to NotifyClient, not
                            // stored on the payment.
                            uint operator_id = myRequest.Headers.Get("OperatorID") == null ? 0 : uint.Parse(myRequest.Headers.Get("OperatorID"));

                            var Bearer = myRequest.Headers.Get("Authorization");

                            // The token's value must parse as a uint below, because it becomes the
                            // payment's OperatorId.
                            var uuid = JWT_Token.GetToken(Bearer);
                            var stationID = data["station"];

                            Entity.Setting.SettingStationLists stationlists = null;

                            // A non-numeric station segment also throws, through uint.Parse in the
                            // query, and is reported as a 400.
                            if (stationID == null)
                            {
                                throw new InvalidOperationException("No Station Selected!");
                            }
                            else
                            {
                                stationlists = ralnoTia.Common.MySqlORM.DB.Select<Entity.Setting.SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                            }
                            
                            var orderPayment = new OrderPayments();
                            orderPayment.Type = myEntity.Type;
                            orderPayment.OrderId = myEntity.OrderId;
                            // If the StationID header is absent, int.Parse throws, so the request
                            // fails with a 400 before any database write.
                            orderPayment.Station = int.Parse(myRequest.Headers.Get("StationID"));
                            orderPayment.PaymentMethod = myEntity.PaymentMethod;
                            orderPayment.Tax = myEntity.Tax;
                            // Tips are scaled by 100, so 2.50 is stored as 250 and then passed
                            // through PaxHelper.commaAmount in PaymentProcessing.
                            orderPayment.Tips = myEntity.Tips * 100;
                            orderPayment.Cdp = myEntity.Cdp;
                            orderPayment.Gratuity = myEntity.Gratuity;
                            orderPayment.DeliveryFee = myEntity.DeliveryFee;
                            orderPayment.ServiceFee = myEntity.ServiceFee;
                            orderPayment.Discount = myEntity.Discount;
                            orderPayment.DiscountTag = myEntity.DiscountTag;
                            orderPayment.Total = myEntity.Total;
                            orderPayment.OperatorId = uint.Parse(uuid);

                            // Paid excludes the tip and uses the unscaled value: with Paid 12.50
                            // and Tips 2.50 it becomes 10.00, which later also becomes
                            // ApprovedAmount.
                            orderPayment.Paid = myEntity.Paid - myEntity.Tips;
                            orderPayment.Change = myEntity.Change;
                            // This route value is overwritten in PaymentProcessing by
                            // responseModel.StationId, so the stored station is the one from the
                            // StationID header.
                            orderPayment.Station = int.Parse(stationID);
                            orderPayment.SplitId = myEntity.SplitId;
                            orderPayment.ExtralType = myEntity.ExtralType;

                            data_on.config = config;
                            data_on.Amount = orderPayment.Paid.ToString();
                            data_on.TipAmt = orderPayment.Tips.ToString("F0");
                            data_on.EdcType = EdcType.CREDIT.ToString("G").Replace('_', ' ');
                            data_on.TransType = TransType.SALE.ToString("G").Replace('_', ' ');
                            data_on.ECRRefNum = "";

                            PaymentResponseModel responseModel = new PaymentResponseModel();

                            dynamic responseEntity = null;

                            responseModel.OrderId = orderPayment.OrderId;
                            // TerminalId -1 is copied onto the payment's Terminal field in
                            // PaymentProcessing.
                            responseModel.StationId = int.Parse(myRequest.Headers.Get("StationID"));
                            responseModel.TerminalId = -1;
                            responseModel.OperatorId = uint.Parse(uuid);

                            //交易
                            responseEntity = PaymentProcessing(responseModel, orderPayment);

                            // After PaymentProcessing, responseEntity is the responseModel whose
                            // ResponseModel field holds the inserted payment row.
                            string returnResult = SerializeData(responseEntity);

                            // This runs after the transaction has committed and receives the
                            // inserted orderPayment.
                            PaymentFunction.CheckPayment(orderPayment);

                            // Only payments tied to an order trigger a client notification;
                            // OrderId 0 skips it.
                            if (myEntity.OrderId != 0)
                            {
                                NotifyClient(myEntity.OrderId, myEntity.TableId, operator_id, 1);
                            }


                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);

                            GZipResponse(returnResult, myRequest, myResponse);//here you send result

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure, from a bad header or body to a database error, returns 400
                    // with only the exception message as its body.
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);//here you send result

                }
            }
            , ApiMethods.Method.POST.ToString());


        }

        /// <summary>
        /// Copies the ids from myEntity onto orderPayment and fills the card fields with fixed
        /// values. It then stores everything in one transaction and returns myEntity, whose
        /// ResponseModel now holds the inserted row.
        /// </summary>
        private object PaymentProcessing(PaymentResponseModel myEntity, OrderPayments orderPayment)
        {

            // An exception while copying fields is only written to debug output; processing goes
            // on with whatever was set.
            try
            {
                orderPayment.OrderId = myEntity.OrderId;
                orderPayment.Station = myEntity.StationId;
                orderPayment.Terminal = myEntity.TerminalId;
                orderPayment.OperatorId = myEntity.OperatorId;
                orderPayment.PaymentMethod = 1;

                // These fixed values are what gets stored in place of a terminal's authorization
                // data.
                orderPayment.AuthCode = "000000";
                orderPayment.RefNum = "";
                orderPayment.CardNum = "0";
                orderPayment.CardType = "";
                orderPayment.ApprovedAmount = orderPayment.Paid;
                orderPayment.Signature = "";
                orderPayment.CardTag = "";
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }

            // The tip is reformatted through commaAmount only when its string form is non-empty
            // and not exactly "0".
            var tip = orderPayment.Tips.ToString();

            if(!string.IsNullOrEmpty(tip) && tip != "0")
            {
                orderPayment.Tips = PaxHelper.commaAmount(tip);
            }

            // The insert and the tip and split updates commit or roll back together.
            ralnoTia.Common.MySqlORM.DB.Transaction(() =>
            {

                var orderPaymentItems = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<OrderPayments>().Insert(orderPayment);

                // The scaled tip is added to the order's running Tips total.
                if (orderPayment.Tips > 0)
                {
                    int pay_ret = ralnoTia.Common.MySqlORM.DB.Update<OrderLists>(myEntity.OrderId)
                        .Set(p => p.Tips + orderPayment.Tips)
                        .ExecuteAffrows();
                }


                if (orderPayment.SplitId != 0)
                {
                    var splitLists = ralnoTia.Common.MySqlORM.DB.Select<OrderSplitLists>(orderPayment.SplitId).ToOne();

                    var SplitTotal = splitLists.Amount;

                    // This sum includes the row just inserted, because it is read inside the same
                    // transaction. For example, a split of 30 with 20 already approved plus this
                    // 10 gives 30, so the split is marked with Status 1.
                    var split_RemainTotal = ralnoTia.Common.MySqlORM.DB.Select<OrderPayments>().Where(o => o.OrderId == orderPayment.OrderId).Where(o => o.SplitId == orderPayment.SplitId).Sum(o => o.ApprovedAmount);

                    if (split_RemainTotal >= SplitTotal)
                    {
                        ralnoTia.Common.MySqlORM.DB.Update<OrderSplitLists>().Set(o => o.Status == 1).Where(o => o.Id == orderPayment.SplitId).ExecuteAffrows();
                    }


                    // Split tips are added whether or not the split has just been marked with
                    // Status 1.
                    int operator_ret = ralnoTia.Common.MySqlORM.DB.Update<OrderSplitLists>().Where(s => s.Id == orderPayment.SplitId)
                        .Set(o => o.Tips + orderPayment.Tips)
                        .ExecuteAffrows();

                }

                // The inserted entity is attached here, so the caller serializes it as part of the
                // reply.
                myEntity.ResponseModel = orderPaymentItems;
                

            });

            return myEntity;
        }

        

    }

}
