/*
 * Prints a shift summary for one transaction group on the calling station's receipt printer. The
 * POST body supplies the group id, an optional operator and an optional station. Four queries
 * follow: cash history, lottery history, sold lottery order items and paid order payments, each
 * narrowed to the group and, when given, the station. Their results are stored on the same
 * ReportShiftModel, which SummaryReportForShiftPrintTemplate prints on a background task for every
 * print queue matching the station's receipt printer. The reply is 200 with a serialized
 * dictionary, or 400 with the message when the station, group, printer or cash history is missing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Printing;
using System.Threading.Tasks;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using SimpleHttp;
using ralnoTia.Models.Report;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.PrintTemplate;
using Newtonsoft.Json;
using FreeSql;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintShiftSummaryReport : BaseRoute
    {
        string route;

        public PrintShiftSummaryReport()
        {
            route = GetRoutePath(this);
            
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream receiveStream = myRequest.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, myRequest.ContentEncoding))
                        {
                            string documentContents = readStream.ReadToEnd();
                            // A body that cannot be read as ReportShiftModel throws, and the reply
                            // is 400.
                            var reportSummaryModel = JsonConvert.DeserializeObject<ReportShiftModel>(documentContents);

                            var stationID = myRequest.Headers.Get("StationID");
                            if (stationID == null)
                            {
                                throw new InvalidOperationException("No Station Selected!");
                            }
                            // The StationID header only chooses the printer; the body's StationId
                            // is what filters the data.
                            SettingStationLists myStation = MySqlORM.DB.Select<SettingStationLists>().Where(s => s.Id == uint.Parse(stationID)).ToOne();
                            if (myStation == null)
                            {
                                throw new InvalidOperationException("No Station!");
                            }

                            var transactionGroupId = reportSummaryModel.TransactionGroupId;

                            // A zero group id is rejected here, so every later transactionGroupId
                            // != 0 test is true and the group filter is always applied.
                            if (transactionGroupId==0)
                            {
                                throw new InvalidOperationException("Transaction Id Not Found!");
                            }
                            
                            var totals = new Dictionary<string, decimal>();
                                
                            uint operatorId = 0;
                            string operators = null;
                            
                            var sqlCashHistory = MySqlORM.DB.Select<SettingCashHistory>();
                            // Only cash history is narrowed by operator; the lottery, item and
                            // payment queries ignore it. The display name comes from OperatorCache
                            // and stays null for an unknown id.
                            if (reportSummaryModel.OperatorId != 0)
                            {
                                operatorId = reportSummaryModel.OperatorId;
                                sqlCashHistory.Where(d=>d.OperatorId==operatorId);
                                if (OperatorCache.Operator.Find(p => p.Id==operatorId) != null)
                                {
                                    operators = OperatorCache.Operator.Find(p => p.Id==operatorId)?.Name;
                                }
                            }
                            
                            // A StationId of 0 or less means all stations, here and in the three
                            // queries below.
                            if (reportSummaryModel.StationId> 0)
                            {
                                sqlCashHistory.Where(o =>o.StationId == reportSummaryModel.StationId );
                            }
                            
                            if (transactionGroupId != 0)
                            {
                                sqlCashHistory.Where(o =>o.TransactionGroupId == reportSummaryModel.TransactionGroupId);
                            }
                            
                            // This list is both report data and the basis of the "No Data!" check
                            // further down.
                            var cashHistoryList = sqlCashHistory.ToList();
                            reportSummaryModel.CashHistory = cashHistoryList;
                            
                            // Lottery history is filtered by station and group only.
                            var sqlLotteryOut = MySqlORM.DB.Select<SettingLotteryHistory>();
                            
                            if (reportSummaryModel.StationId > 0)
                            {
                                sqlLotteryOut.Where(o =>o.StationId == reportSummaryModel.StationId );
                            }
                            
                            if (transactionGroupId != 0)
                            {
                                sqlLotteryOut.Where(o =>o.TransactionGroupId == reportSummaryModel.TransactionGroupId);
                            }
                            
                            var lotteryHistoryList = sqlLotteryOut.ToList();
                            reportSummaryModel.LotteryOut = lotteryHistoryList;
                            
                            var sqlLotteryIn = MySqlORM.DB.Select<OrderItems>();
                            // Only order items with both Status 1 and ItemStyle 1 are counted as
                            // lottery sales.
                            sqlLotteryIn.Where(l => l.Status == 1).Where(l => l.ItemStyle == 1);
 
                            if (reportSummaryModel.StationId > 0)
                            {
                                sqlLotteryIn.Where(o =>o.StationId == reportSummaryModel.StationId );
                            }
                            
                            if (transactionGroupId != 0)
                            {
                                sqlLotteryIn.Where(o =>o.TransactionGroupId == reportSummaryModel.TransactionGroupId);
                            }
                            
                            var lotteryInList = sqlLotteryIn.ToList();
                            reportSummaryModel.LotteryIn = lotteryInList;

                            var sqlOrderPayments = MySqlORM.DB.Select<OrderPayments>();
                            
                            if (reportSummaryModel.StationId > 0)
                            {
                                // OrderPayments keeps its station in a column named Station rather
                                // than StationId.
                                sqlOrderPayments.Where(o =>o.Station == reportSummaryModel.StationId );
                            }
                            
                            if (transactionGroupId != 0)
                            {
                                sqlOrderPayments.Where(o =>o.TransactionGroupId == reportSummaryModel.TransactionGroupId);
                            }
                            
                            // Only payments with Status 1 are included. All Where conditions here
                            // are ANDed, so their order does not change the result.
                            sqlOrderPayments.Where(o =>o.Status == 1);
                            
                            var orderPayments = sqlOrderPayments.ToList();
                            
                            reportSummaryModel.OrderPayments = orderPayments;

                            // All four queries have already run by this point, even when no
                            // printer is configured.
                            var receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == (int)PrinterType.Receipt);
                            
                            if (receiptPrinter != null)
                            {
                                // An empty cash history stops the report with 400 "No Data!", but
                                // empty lottery or payment lists do not. This check is reached
                                // only when a printer exists.
                                if (!cashHistoryList.Any())
                                {
                                    throw new InvalidOperationException("No Data!");
                                }
                                
                                // Printing is queued without waiting, so the 200 reply may go out
                                // before printing ends, and print errors are not reported to the
                                // caller.
                                Task.Run(() =>
                                {
                                    var server = new LocalPrintServer();
                                    var queues = server.GetPrintQueues(new[]
                                        {EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections});

                                    foreach (var n in queues)
                                    {
                                        // Queues match case-insensitively against the trimmed
                                        // configured name, and each match gets its own template.
                                        if (n.Name.ToLower() == receiptPrinter.PrinterName.Trim().ToLower())
                                        {
                                            // The template receives the whole model plus the
                                            // operator name, which is null when no operator was
                                            // given.
                                            new SummaryReportForShiftPrintTemplate(reportSummaryModel,
                                                receiptPrinter, operators);
                                        }
                                    }
                                });
                            }
                            else
                            {
                                throw new InvalidOperationException("No Printer!");
                            }
                            
                            var json = SerializeData(totals);
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            },ApiMethods.Method.POST.ToString());
        }
    }
}
