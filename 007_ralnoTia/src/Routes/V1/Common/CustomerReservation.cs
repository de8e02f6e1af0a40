/*
 * Serves reservation records through five routes set up in the constructor: a paged list, a
 * filtered list for a time window, a POST and a PUT that both save the body through
 * InsertOrUpdate, and a DELETE by id. The filtered GET turns the query string into And-joined EQ
 * conditions. It also applies a ReserveTime range and an optional set of Status values. Each
 * handler replies 200 with JSON on success or 400 with the exception message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.User;
using ralnoTia.Enum;
using ralnoTia.Models;
using static ralnoTia.Common.MySqlORM;
using static SimpleHttp.ResponseExtensions;
using ralnoTia.Entity.Common;
using System.Web;
using ralnoTia.Helper;

namespace ralnoTia.Routes.V1.Common
{
    public class CustomerReservation : BaseRoute

    {
        string route;
 
        public CustomerReservation()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add($"{route}/{{page}}/{{perpage}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The reply holds only this page's rows, newest Id first; page and perpage
                    // must parse as int, or the call fails with 400.
                    var reservationDetailLists = DB.Select<Reservation>().Count(out long pageCount).Page(int.Parse(data["page"]), int.Parse(data["perpage"])).OrderByDescending(c => c.Id).ToList();

                    string json = SerializeData(reservationDetailLists);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            SimpleHttp.Route.Add($"{route}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    short[] reservationStatus = null;
                    // The whole query is lowercased after its '?' is dropped, so keys match
                    // lowercased names and filter values are lowercased too; an empty query makes
                    // Remove throw and yields a 400.
                    string originalUrl = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(originalUrl);
                    Dictionary<string, string> flags = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    // This window of today 00:00 to 23:59:59 is always applied, so a filter
                    // without startDate and endDate returns only today's reservations.
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

                    JObject filterJasonObject = new JObject();
                    filterJasonObject.Add("Logic", "And");
                    JArray filtersJasonArray = new JArray();

                    foreach (var item in flags)
                    {

                        if (item.Key.ToLower() == "startDate".ToLower())
                        {
                            startDate = DateTime.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == "Status".ToLower())
                        {
                            // Status takes a pipe-separated list, so 1|3 gives {1, 3}; any part
                            // that is not a valid short makes the request fail with 400.
                            reservationStatus = item.Value.Split('|').Select(n => short.Parse(n)).ToArray();
                        }
                        else if (item.Key.ToLower() == "endDate".ToLower())
                        {
                            endDate = DateTime.Parse(item.Value);

                            // An endDate with no time of day is moved to 23:59:59 of that day so
                            // the whole day is included; one with a time is used as is.
                            if(endDate.TimeOfDay == TimeSpan.Parse("00:00:00"))
                            {
                                endDate = DateTime.Parse(item.Value);
                                endDate = endDate.AddDays(1);
                                endDate = endDate.AddSeconds(-1);
                            }
                            else
                            {
                                endDate = DateTime.Parse(item.Value);
                            }
                            
                        }
                        else
                        {
                            // Any other key becomes an EQ condition on the field of that name,
                            // joined to the rest with And.
                            JObject filtersItemJasonObject = new JObject
                            {
                                { "Field",item.Key},
                                { "Operator", "EQ"},
                                { "Value", item.Value}
                            };

                            filtersJasonArray.Add(filtersItemJasonObject);
                        }
                    }

                    filterJasonObject.Add("Filters", filtersJasonArray);

                    // Round-tripping through JSON turns the built object into FreeSql's
                    // DynamicFilterInfo.
                    var dynamicFilterInfo = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filterJasonObject.ToString());

                    var select = DB.Select<Reservation>();
                         // ReserveTime must fall inside the window on every call; the builder is
                         // changed in place, so the discarded return value loses nothing.
                         select.Where(d => d.ReserveTime.Between(startDate, endDate));

                    if(reservationStatus != null)
                    {
                        // Keeps only rows whose Status is one of the listed values.
                        select.Where(o => reservationStatus.Contains(o.Status));
                    }

                    // The dynamic filter is added only when at least one extra key was given.
                    if (dynamicFilterInfo.Filters.Count > 0)
                        select.WhereDynamicFilter(dynamicFilterInfo);

                    // Ordering is added ReserveTime first, then Id descending; no paging is
                    // applied here, so the reply holds every match.
                    select.OrderBy(c => c.ReserveTime);
                    select.OrderByDescending(c => c.Id);
                    var reservationLists = select.ToList();

                    string json = SerializeData(reservationLists);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            SimpleHttp.Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var streamReader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        // The body is saved through InsertOrUpdate, and the reply is the entity
                        // that call returns.
                        string buffer = streamReader.ReadToEnd();
                        Reservation item = JsonConvert.DeserializeObject<Reservation>(buffer);
                        var cr = DB.GetRepository<Reservation>().InsertOrUpdate(item);

                        string json = SerializeData(cr);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            SimpleHttp.Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var streamReader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        string buffer = streamReader.ReadToEnd();
                        // The whole body is deserialized and saved through InsertOrUpdate, and the
                        // returned entity is sent back.
                        Reservation cr = JsonConvert.DeserializeObject<Reservation>(buffer);
                        var crList = MySqlORM.DB.GetGuidRepository<Reservation>().InsertOrUpdate(cr);

                        string json = SerializeData(crList);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());

            SimpleHttp.Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var streamReader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        Reservation item = new Reservation();
                        // The id segment must parse as uint; the delete matches the entity holding
                        // just that Id, and the reply is the count of removed rows, 0 when none
                        // matched.
                        item.Id = uint.Parse(data["id"]);

                        var delCount = DB.Delete<Reservation>().Where(item).ExecuteAffrows();
                        string json = SerializeData(delCount);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(json, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());




        }
    }
}
