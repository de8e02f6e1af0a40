/*
 * Handles a POST that builds a summary report for a date range and prints it on the requesting
 * station's receipt printer, returning 200 with an empty body. The JSON body supplies payment
 * methods, operators, dates, the time-filter flag and two switches that choose which report
 * sections are computed. These values fill a ReportSummaryModel, which SummaryReport.Get turns
 * into a ReportSummaryDataModel. The print runs on a background task with the report, the model
 * and the selected operator names, and failures before that point return 400 with the exception
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models.Report;
using ralnoTia.PrintTemplate;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using ralnoTia.Service.Reports;
using System.Threading.Tasks;
using System.Printing;
using ralnoTia.Entity.User;

namespace ralnoTia.Routes.V1.Print
{
    public class PrintSummaryReport : BaseRoute
    {
        private string route;
        public PrintSummaryReport()
        {
            route = GetRoutePath(this);
            // The handler registered for POST here is named PrintReceipt but produces the summary
            // report.
            Route.Add(route, PrintReceipt, ralnoTia.Enum.ApiMethods.Method.POST.ToString());
        }
        private void PrintReceipt(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                // The station is checked before the body is read, so a missing or unknown
                // StationID fails before any parsing.
                string stationID = myRequest.Headers.Get("StationID");
                SettingStationLists myStation = null;
                if (stationID == null)
                {
                    throw new InvalidOperationException("No Station Selected!");
                }
                myStation = MySqlORM.DB.Select<SettingStationLists>()
           .Where(s => s.Id == uint.Parse(stationID)).ToOne();
                if (myStation == null)
                {
                    throw new InvalidOperationException("No Station!");
                }

                using (var body = myRequest.InputStream) // here we have data
                {
                    using (var reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                    {
                        string request = reader.ReadToEnd();
                        JObject jsonBody = JObject.Parse(request);

                        // PaymentMethod and OperatorId are required comma-separated number lists,
                        // so "1,2" gives {1, 2}; an absent key throws at ToString, and an empty
                        // string throws in Parse.
                        short[] paymentMethod = jsonBody.GetValue(nameof(Entity.Order.OrderPayments.PaymentMethod))
                                        .ToString().Split(',').Select(n => short.Parse(n)).ToArray();
                        List<uint> operatorId = jsonBody.GetValue("OperatorId").ToString().Split(',').Select(n => uint.Parse(n)).ToList();
                        // StartDate, EndDate, AmountFilter, ItemFilter and IsTimeFilter are all
                        // required, and a missing or malformed value throws, ending the request in
                        // a 400.
                        ReportSummaryModel reportSummaryModel = new ReportSummaryModel()
                        {
                            StartDate = DateTime.Parse(jsonBody.GetValue(nameof(ReportSummaryModel.StartDate)).ToString()),
                            EndDate = DateTime.Parse(jsonBody.GetValue(nameof(ReportSummaryModel.EndDate)).ToString()),
                            AmountFilter = uint.Parse(jsonBody.GetValue(nameof(ReportSummaryModel.AmountFilter)).ToString()),
                            ItemFilter = uint.Parse(jsonBody.GetValue(nameof(ReportSummaryModel.ItemFilter)).ToString()),
                            PaymentMethod = paymentMethod,
                            IsTimeFilter = bool.Parse(jsonBody.GetValue(nameof(ReportSummaryModel.IsTimeFilter)).ToString())
                        };
                        // typeFilter lists the report sections to compute. AmountFilter above 0
                        // adds four totals and ItemFilter above 0 adds eight discount, void, tax
                        // and staff sections, so AmountFilter 1 with ItemFilter 0 gives four
                        // entries and both at 0 give an empty list.
                        List<uint> typeFilter = new List<uint>();
                        if (reportSummaryModel.AmountFilter > 0)
                        {
                            typeFilter.Add((uint)ReportSummaryTypeEnum.Amount); // 營業額
                            typeFilter.Add((uint)ReportSummaryTypeEnum.GuestCount); // 顧客數量
                            typeFilter.Add((uint)ReportSummaryTypeEnum.OrderCount); // 訂單數量
                            typeFilter.Add((uint)ReportSummaryTypeEnum.TotalPayment); // 總付
                        }
                        if (reportSummaryModel.ItemFilter > 0)
                        {
                            typeFilter.Add((uint)ReportSummaryTypeEnum.DiscountItem); // 項目折扣
                            typeFilter.Add((uint)ReportSummaryTypeEnum.BillDiscount); // 帳單折扣
                            typeFilter.Add((uint)ReportSummaryTypeEnum.ItemVoid); // 項目取消
                            typeFilter.Add((uint)ReportSummaryTypeEnum.BillVoid); // 帳單取消
                            typeFilter.Add((uint)ReportSummaryTypeEnum.Overring); // 超額
                            typeFilter.Add((uint)ReportSummaryTypeEnum.Tax); // 稅
                            typeFilter.Add((uint)ReportSummaryTypeEnum.ServiceTax); // 服務稅
                            typeFilter.Add((uint)ReportSummaryTypeEnum.Staff);
                        }
                        // The model carries the same operator list that is used for the operator
                        // names below.
                        reportSummaryModel.OperatorId = operatorId;

                        ReportSummaryDataModel reportData = SummaryReport.Get(reportSummaryModel, typeFilter);

                        // Names of the cached operators whose ids were requested, passed to the
                        // print template; ids with no cached operator simply contribute no name.
                        var operators = OperatorCache.Operator.FindAll(p => operatorId.Contains(p.Id)).Select(n => n.Name).ToList();

                        // A station without a receipt printer of Receipt type gets "No Printer!"
                        // after the report has already been computed.
                        SettingPrinterLists receiptPrinter = SettingListCache.SettingPrinterLists.Find(p => p.Id == myStation.ReceiptPrinter && p.Type == (uint)PrinterTypes.Receipt);
                        if (receiptPrinter != null)
                        {
                            // The print is started and not awaited, and its exceptions never reach
                            // the catch, so the 200 response means only that the print was queued.
                            Task.Run(() =>
                            {
                                global::System.Printing.LocalPrintServer defaultQueue = new global::System.Printing.LocalPrintServer();
                                PrintQueueCollection queues = defaultQueue.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                                foreach (PrintQueue pq in queues)
                                {
                                    // The match ignores case, and each queue whose name equals the
                                    // trimmed printer name gets its own
                                    // SummaryReportPrintTemplate.
                                    if(pq.Name.ToLower() == receiptPrinter.PrinterName.Trim().ToLower())
                                    {
                                        new SummaryReportPrintTemplate(reportData, receiptPrinter, reportSummaryModel, operators);
                                    }
                                }
                            });
                        }
                        else
                        {
                            throw new InvalidOperationException("No Printer!");
                        }

                        // No report data is returned; the client gets only an empty 200.
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK).AsText("");
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while reading the station, body or report returns a 400 whose body
                // is the exception message.
                myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                GZipResponse(e.Message, myRequest, myResponse);
            }
        }
    }
}
