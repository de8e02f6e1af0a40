/*
 * Registers a GET endpoint that closes the card batch on the terminal linked to a station and
 * records what the batch covered. The station ID from the path selects a SettingStationLists row,
 * whose Terminal field picks the terminal profile used to build the payment connection. The
 * dynamic "batch" connection's CloseBatch is called first. Only when that reports success are
 * unbatched card payments totalled into a new BatchHistories row and stamped with its ID. The
 * terminal's response, carrying the new BatchId when one was made, is returned as gzipped JSON,
 * and any exception becomes a 400 carrying its message.
 */
using FreeSql;
using Payment;
using Payment.Models;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.BLL;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Payments {
    public class BatchStation : BaseRoute {
        string route;
        public BatchStation() {
            route = GetRoutePath(this);
            Route.Add(route + "/{StationID}", (myRequest, myResponse, data) =>
            {
                try
                {
                    string authorization = myRequest.Headers.Get("Authorization");
                    string operatorID = JWT_Token.GetToken(authorization);
                    // uint.Parse throws on a non-numeric or negative path value; the catch below
                    // turns that into a 400.
                    uint StationID = uint.Parse(data["StationID"]);

                    SettingTerminalLists myTerminalProfile = null;
                    SettingStationLists myStation = null;
                    // Zero is rejected explicitly, so the lookups below never run for it.
                    if (StationID == 0)
                    {
                        throw new InvalidOperationException("No Station Selected!");
                    }
                    myStation = MySqlORM.DB.Select<SettingStationLists>()
                        .Where(s => s.Id == StationID).ToOne();

                    myTerminalProfile = MySqlORM.DB.Select<SettingTerminalLists>()
                       .Where(t => t.Id == myStation.Terminal).ToOne();

                    if (myTerminalProfile == null)
                    {
                        throw new InvalidOperationException("No Terminal Selected!");
                    }
                    PaymentModel myTerminal = new PaymentModel();
                    TerminalConfigModel terminalConfig = new TerminalConfigModel();
                    terminalConfig.Ip = myTerminalProfile.Ip;
                    terminalConfig.Port = myTerminalProfile.Port;
                    terminalConfig.CommunicationType = myTerminalProfile.CommunicationType;
                    terminalConfig.TimeOut = myTerminalProfile.TimeOut;
                    myTerminal.config = terminalConfig;
                    // The ECR reference number is always the fixed value "1" for this call.
                    myTerminal.ECRRefNum = "1";

                    Payment.TerminalPayment terminalMethod = new Payment.TerminalPayment(myTerminal, myTerminalProfile.Manufacturer, myTerminalProfile.Model);
                    // getTerminal returns a dynamic object, so CloseBatch is bound at run time. A
                    // result that is not a BatchResponseModel fails the cast and ends in a 400.
                    dynamic terminalConnection = terminalMethod.getTerminal("batch");

                    // CloseBatch
                    BatchResponseModel CloseBatchResponse = (BatchResponseModel)terminalConnection.CloseBatch();

                    // Only the response code "1" triggers batch bookkeeping. Any other code is
                    // serialized back unchanged with a 200.
                    if (CloseBatchResponse.ResponseCode == "1")
                    {
                        BatchHistories myBatchHistory = new BatchHistories();
                        //get orderpayment
                        List<OrderPayments> orderPayments = MySqlORM.DB.Select<OrderPayments>()
                            .Where(o => o.BatchId == 0)
                            .Where(o => o.Terminal == myTerminalProfile.Id)
                            .Where(o => o.PaymentMethod == 1) // 刷卡的方式
                            .Where(o => o.Status == 1) // 已付款
                            .ToList();
                        // With no matching payments, no history row is written and the response's
                        // BatchId is left as the terminal returned it.
                        if (orderPayments.Any())
                        {
                            myBatchHistory.OperatorId = uint.Parse(operatorID);
                            myBatchHistory.StationId = 0;
                            myBatchHistory.TerminalId = myTerminalProfile.Id;
                            myBatchHistory.Tips = orderPayments.Sum(r => r.Tips);
                            // Amount includes tips. For example, payments (Paid 10, Tips 2) and
                            // (Paid 20, Tips 3) give Tips 5, Amount 35 and Transaction 2.
                            myBatchHistory.Amount = orderPayments.Sum(r => r.Paid + r.Tips);
                            myBatchHistory.Transaction = orderPayments.Count();

                            // The returned entity carries the generated Id, which is needed to
                            // stamp the payments and the response.
                            var myBatch = MySqlORM.DB.GetGuidRepository<BatchHistories>().InsertOrUpdate(myBatchHistory);
                            CloseBatchResponse.BatchId = myBatch.Id;

                            // In FreeSql's Set, the == expression assigns BatchId. The update
                            // targets rows by the same four filters as the select above. Once
                            // stamped, those rows no longer have BatchId 0, so a later batch close
                            // skips them.
                            MySqlORM.DB.Update<OrderPayments>()
                                .Set(o => o.BatchId == myBatch.Id)
                                .Where(o => o.BatchId == 0)
                                .Where(o => o.Terminal == myTerminalProfile.Id)
                                .Where(o => o.PaymentMethod == 1)
                                .Where(o => o.Status == 1) // 已付款
                                .ExecuteAffrows();
                        }
                    }

                    string SerializedData = SerializeData(CloseBatchResponse);

                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);
                    GZipResponse(SerializedData, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Every failure, including parse errors and terminal errors, is reported as a
                    // 400 whose body is the exception message.
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
        }
    }
}
