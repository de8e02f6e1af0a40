/*
 * Closes a station's shift by stamping one new group id on every still-ungrouped order item,
 * lottery history, cash history and payment row of that station, and returns that id. The id is
 * built from the station id and the current time. All four updates run in one transaction so that
 * they commit together. Rows already stamped are left alone, so each row belongs to exactly one
 * settlement.
 */
using System;
using System.IO;

using System.Net;
using System.Collections.Generic;

using Newtonsoft.Json;

using SimpleHttp;

using ralnoTia.Common;
using ralnoTia.Enum;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;

using FreeSql;

namespace ralnoTia.Routes.V1.Payments
{
    public class SettleShift : BasePayment
    {
        private String route;

        public SettleShift()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var sr = new StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        String jwtToken = myRequest.Headers.Get("Authorization");
                        String userID = JWT_Token.GetToken(jwtToken);
                        String stationID = myRequest.Headers.Get("StationID");

                        if (stationID == null) throw new InvalidOperationException("No Station Selected!");

                        // Example: station "12" becomes "12" followed by the 14 timestamp digits,
                        // a 16-digit number. Station ids of up to five digits always fit in a
                        // ulong; longer ones can overflow and end as a 400. Two settlements by the
                        // same station in the same second get the same id.
                        ulong transactionGroupId = ulong.Parse(stationID + DateTime.Now.ToString("yyyyMMddHHmmss"));

                        // Wrapping all four updates in one transaction keeps the tables
                        // consistent, so no table is left stamped while another is not.
                        MySqlORM.DB.Transaction(() =>
                        {
                            // A TransactionGroupId of 0 marks a row not yet settled; after this
                            // runs those rows carry the new id and a later settlement skips them.
                            MySqlORM.DB.Update<OrderItems>()
                                .Where(o => o.StationId == uint.Parse(stationID))
                                .Where(o => o.TransactionGroupId == 0)
                                .Set(o => o.TransactionGroupId, transactionGroupId)
                                .ExecuteAffrows();

                            MySqlORM.DB.Update<SettingLotteryHistory>()
                                .Where(o => o.StationId == uint.Parse(stationID))
                                .Where(o => o.TransactionGroupId == 0)
                                .Set(o => o.TransactionGroupId, transactionGroupId)
                                .ExecuteAffrows();

                            MySqlORM.DB.Update<SettingCashHistory>()
                                .Where(o => o.StationId == uint.Parse(stationID))
                                .Where(o => o.TransactionGroupId == 0)
                                .Set(o => o.TransactionGroupId, transactionGroupId)
                                .ExecuteAffrows();

                            // Payments filter on their Station column, while the other three
                            // tables use StationId.
                            MySqlORM.DB.Update<OrderPayments>()
                                .Where(o => o.Station == uint.Parse(stationID))
                                .Where(o => o.TransactionGroupId == 0)
                                .Set(o => o.TransactionGroupId, transactionGroupId)
                                .ExecuteAffrows();
                        });

                        // The body is the bare group id as a string, which the caller can use to
                        // find the rows of this shift.
                        string result_content = transactionGroupId.ToString();
                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);

                        GZipResponse(result_content, myRequest, myResponse);
                    }
                }
                catch (Exception se)
                {
                    // Parse errors, including a missing or non-numeric StationID, and database
                    // errors come back as 400 with the message.
                    myResponse
                        .WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    GZipResponse(se.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());
        }
    }
}
