/*
 * Serves reading and creating online-order payment records. The GET route returns the payment with
 * the given id only when its status is 1. The POST route copies fields from the JSON body into a
 * new payment, taking the station and operator from the request headers. In one transaction it
 * then adds any tip to the order's tip total, inserts the payment and stores the new payment id on
 * the order. Both routes answer errors with 400 and the exception message.
 */
using Payment;
using Payment.Common.Pax;
using Payment.Models;
using System;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Enum;
using SimpleHttp;
using Newtonsoft.Json;
using FreeSql;

namespace ralnoTia.Routes.V1.Payments
{
    public class OnlineOrderPayment : BasePayment
    {
        private string route;
        public OnlineOrderPayment()
        {
            route = GetRoutePath(this);
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // A non-numeric id makes ulong.Parse throw, which is reported as a 400. An id
                    // whose row does not have status 1 makes ToOne return null.
                    var response = MySqlORM.DB.Select<OnlineOrderPayments>()
                        .Where(ul => ul.Id == ulong.Parse(data["id"]))
                        .Where(p => p.Status == 1)
                        .ToOne();
                    string serializeObject = SerializeData(response);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(serializeObject, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                 try
                 {
                     using (var body = myRequest.InputStream) // here we have data
                     {
                         using (var reader = new StreamReader(body, myRequest.ContentEncoding))
                         {
                             string json = reader.ReadToEnd();
                             OnlineOrderPayments payment = JsonConvert.DeserializeObject<OnlineOrderPayments>(json);
                             string tok = myRequest.Headers.Get("Authorization");
                             string token = JWT_Token.GetToken(tok);
                             TerminalConfigModel terminalConfig = new TerminalConfigModel();
                             string stationID = myRequest.Headers.Get("StationID");
                             if (stationID == null)
                             {
                                 throw new InvalidOperationException("No Station Selected!");
                             }
                             OnlineOrderPayments orderpayment = new OnlineOrderPayments();
                             orderpayment.OrderId = payment.OrderId;
                             orderpayment.SplitId = payment.SplitId;
                             orderpayment.Type = payment.Type;
                             // Station is set here and again below from the same header, so both
                             // give the same value. The null check above catches a missing header,
                             // while a non-numeric one throws.
                             orderpayment.Station = int.Parse(myRequest.Headers.Get("StationID"));
                             orderpayment.PaymentMethod = payment.PaymentMethod;
                             orderpayment.Tax = payment.Tax;
                             orderpayment.Tips = payment.Tips;
                             orderpayment.Cdp = payment.Cdp;
                             orderpayment.DeliveryFee = payment.DeliveryFee;
                             orderpayment.ServiceFee = payment.ServiceFee;
                             orderpayment.Discount = payment.Discount;
                             orderpayment.DiscountTag = payment.DiscountTag;
                             orderpayment.Total = payment.Total;
                             // The operator is the id read from the Authorization token, which
                             // must parse as uint.
                             orderpayment.OperatorId = uint.Parse(token);
                             // Paid is stored without the tip, while ApprovedAmount keeps the full
                             // amount received. Example: Paid 23 with Tips 3 stores Paid 20 and
                             // ApprovedAmount 23.
                             orderpayment.Paid = payment.Paid - payment.Tips;
                             orderpayment.Change = payment.Change;
                             orderpayment.Station = int.Parse(stationID);
                             // The terminal id is set to -1 rather than taken from the request.
                             orderpayment.Terminal = -1;
                             orderpayment.ApprovedAmount = payment.Paid;
                             orderpayment.CardNum = payment.CardNum;
                             orderpayment.ExtralType = payment.ExtralType;
                             // This object is replaced inside the transaction by the inserted
                             // entity. If the transaction throws, the catch block answers instead
                             // and this empty object is never sent.
                             OnlineOrderPayments myEntity = new OnlineOrderPayments();


                             // All three writes share one transaction, so the order's tip total,
                             // the payment row and the order's Payid change together or not at
                             // all. The tip is added only when it is positive, so a zero or
                             // negative tip leaves the order total unchanged.
                             MySqlORM.DB.Transaction(() =>
                             {
                                 //app POS save adjusted tips process
                                 if (payment.Tips > 0)
                                 {
                                     MySqlORM.DB.Update<OnlineOrders>()
                                         .Set(o => o.Tips + payment.Tips)
                                         .Where(o => o.Id == payment.OrderId)
                                         .ExecuteAffrows();
                                 }
                                 // Insert returns the stored entity, whose Id is written to the
                                 // order's Payid and returned to the caller.
                                 myEntity = MySqlORM.DB.GetGuidRepository<OnlineOrderPayments>().Insert(orderpayment);
                                 
                                 // Payid holds the id as a string and points to the payment most
                                 // recently inserted for the order.
                                 MySqlORM.DB.Update<OnlineOrders>()
                                     .Set(o => o.Payid, myEntity.Id.ToString())
                                     .Where(o => o.Id == payment.OrderId)
                                     .ExecuteAffrows();
                             });

                             string serializeObject = SerializeData(myEntity);

                             myResponse.WithContentType("application/json");
                             myResponse.WithCORS();
                             myResponse.WithCode(HttpStatusCode.OK);
                             GZipResponse(serializeObject, myRequest, myResponse);
                         }
                     }
                 }
                 catch (Exception e)
                 {
                     myResponse.WithContentType("application/json");
                     myResponse.WithCORS();
                     myResponse.WithCode(HttpStatusCode.BadRequest);
                     GZipResponse(e.Message, myRequest, myResponse);
                 }
            }, ApiMethods.Method.POST.ToString());
        }
    }
}
