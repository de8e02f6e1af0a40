/*
 * Exposes clock-in and clock-out records over four HTTP routes registered in the constructor: a
 * filtered, paged GET, a POST that toggles a user's punch state, a PUT that saves an edited record
 * and a DELETE by id. The POST links two tables. A user's Punch column holds the id of their open
 * ClockInOutList row, or 0 when they are clocked out. Each POST either opens a row and stores its
 * id there, or closes that row and resets Punch to 0. Every handler answers 200 with JSON on
 * success and 400 with the exception message on any failure.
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
    public class ClockInOut : BaseRoute

    {
        string route;
 
        public ClockInOut()
        {
            // The base route is resolved once here and shared by all four handlers; POST and PUT
            // use the same path and differ only by HTTP method.
            route = GetRoutePath(this);
            // The page and perpage path segments arrive in data, while the filter keys are read
            // from the raw URL query below.
            SimpleHttp.Route.Add($"{route}/{{page}}/{{perpage}}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Drops the leading '?' and lowercases the whole query, so keys and values
                    // alike are matched and filtered in lower case; an empty query makes Remove
                    // throw, which ends in a 400.
                    string originalUrl = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = HttpUtility.ParseQueryString(originalUrl);
                    // Duplicate keys collapse into one entry whose value is the
                    // NameValueCollection's comma-joined list.
                    Dictionary<string, string> flags = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    // The defaults cover today from midnight to 23:59:59, but they only take
                    // effect when a startDate or endDate key sets isDatatime.
                    DateTime startDate = DateTime.Now.Date;
                    DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    bool isDatatime = false;
                    uint? operatorId = null;

                    JObject filterJasonObject = new JObject();
                    filterJasonObject.Add("Logic", "And");
                    JArray filtersJasonArray = new JArray();

                    foreach (var item in flags)
                    {
                        // Because the query was lowercased, keys match only lowercased names;
                        // startDate, endDate and operatorId are consumed here, and every other key
                        // becomes an equality filter.
                        if (item.Key.ToLower() == "startDate".ToLower())
                        {
                            isDatatime = true;
                            startDate = DateTime.Parse(item.Value);
                        }
                        else if (item.Key.ToLower() == "endDate".ToLower())
                        {
                            isDatatime = true;
                            endDate = DateTime.Parse(item.Value);

                            // A bare date parses to midnight, so it is pushed to 23:59:59 of that
                            // day so the range includes the whole end day; a value with a time of
                            // day is kept as given.
                            if (endDate.TimeOfDay == TimeSpan.Parse("00:00:00"))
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
                        else if (item.Key.ToLower() == "operatorId".ToLower())
                        {
                            // A value that is not an unsigned integer makes uint.Parse throw, and
                            // the request fails with 400.
                            operatorId = uint.Parse(item.Value);
                        }
                        else
                        {
                            // Each leftover key becomes one EQ condition on the field of that
                            // name, and all of them are joined with the And logic set above; for
                            // example ?name=x adds Field name, Value x.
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

                    // The JObject is round-tripped through JSON to build FreeSql's
                    // DynamicFilterInfo, with its Logic and Filters members filled.
                    var dynamicFilterInfo = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filterJasonObject.ToString());

                    // The select is a query builder: each Where, Page and OrderBy call adds to it
                    // in place, and SQL runs only at Count and ToList.
                    var select = DB.Select<ClockInOutList>();

                    if (isDatatime)
                        {
                        // Only ClockIn is tested against the range, so a record that starts inside
                        // it matches even if its ClockOut falls after it.
                        select.Where(d => d.ClockIn.Between(startDate, endDate));
                        }


                    // WhereDynamicFilter is called only when at least one extra key was given.
                    if (dynamicFilterInfo.Filters.Count > 0)
                        select.WhereDynamicFilter(dynamicFilterInfo);

                    if (operatorId.HasValue)
                    {
                        select.Where(c => c.OperatorId == operatorId);
                    }
                        

                    // The total is counted before paging, so Count reports every matching row
                    // while List holds just one page.
                    select.Count(out long totalCount);

                    // A perpage of 0 or less returns all matching rows unpaged; non-numeric page
                    // or perpage values throw and give a 400.
                    if (int.Parse(data["perpage"]) > 0)
                        select.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));

                    // Newest rows come first by Id.
                    select.OrderByDescending(c => c.Id);
                    var ClockInOutLists = select.ToList();

                    ListPageModel listPageModel = new ListPageModel
                    {
                        List = ClockInOutLists,
                        Count = totalCount,
                    };

                    string json = SerializeData(listPageModel);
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
                    // The body must be a JSON ClockInOutList; its Barcode and Id choose the path
                    // taken, and a new row keeps the other fields the client sent.
                    using (var inputStream = myRequest.InputStream)
                    using (var streamReader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        string buffer = streamReader.ReadToEnd();
                        ClockInOutList item = JsonConvert.DeserializeObject<ClockInOutList>(buffer);

                        UserList user = null;

                        // Without a barcode, the user comes from the Authorization header:
                        // GetToken's result is parsed as a uint user id for the lookup.
                        if (string.IsNullOrEmpty(item.Barcode))
                        {
                            string Auth = myRequest.Headers.Get("Authorization");

                            var userID = ralnoTia.Common.JWT_Token.GetToken(Auth);

                            user = DB.Select<UserList>().Where(u => u.Id == uint.Parse(userID)).First();
                        }
                        else
                        {
                            user = DB.Select<UserList>().Where(u => u.Barcode == item.Barcode).First();
                        }

                        // An unknown barcode or token id leaves user null and stops here with a
                        // 400.
                        if (user == null) throw new InvalidOperationException("User Error!");

                        ClockInOutList ClockInOut = null;
                        // Punch 0 means no open record: a new row gets the current time as ClockIn
                        // and no ClockOut, is saved, and the saved row's Id is written to the
                        // user's Punch so the next POST closes it.
                        if (item.Id == 0 && user.Punch == 0)
                        {
                            item.ClockIn = DateTime.Now;
                            item.ClockOut = null;
                            ClockInOut = MySqlORM.DB.GetGuidRepository<ClockInOutList>().InsertOrUpdate(item);
                            DB.Update<UserList>().Set(u => u.Punch, ClockInOut.Id).Where(u => u.Id == user.Id).ExecuteAffrows();
                        }
                        else
                        {
                            // With an open record, the row whose Id equals Punch gets ClockOut set
                            // to now and Punch is reset to 0, whatever Id the request carried; if
                            // Punch is 0 and the request Id is nonzero, nothing is written and
                            // ClockList is null in the reply.
                            if (user.Punch != 0)
                                {
                                item.ClockOut = DateTime.Now;
                                DB.Update<ClockInOutList>().Where(c => c.Id == user.Punch).Set(c => c.ClockOut, item.ClockOut).ExecuteAffrows();
                                DB.Update<UserList>().Set(u => u.Punch, 0u).Where(u => u.Id == user.Id).ExecuteAffrows();
                                // The reply carries the request body with its new ClockOut, not
                                // the row read back from the database.
                                ClockInOut = item;
                            }
                                
                        }

                        var ClockInOutModel = new ClockInOutModel();
                        ClockInOutModel.ClockList = ClockInOut;
                        // user was loaded before the updates, so its Punch in the reply is the
                        // value from before this toggle.
                        ClockInOutModel.User = user;
                        string json = SerializeData(ClockInOutModel);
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

            SimpleHttp.Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var streamReader = new System.IO.StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        string buffer = streamReader.ReadToEnd();
                        ClockInOutList item = JsonConvert.DeserializeObject<ClockInOutList>(buffer);
                        ClockInOutList ClockInOut = null;

                        // Only bodies with a nonzero Id are saved, overwriting the record with the
                        // client's ClockIn and ClockOut; with Id 0 nothing is saved and the reply
                        // is the serialized null.
                        if (item.Id != 0)
                        {
                            item.ClockIn = item.ClockIn;
                            item.ClockOut = item.ClockOut;
                            ClockInOut = MySqlORM.DB.GetGuidRepository<ClockInOutList>().InsertOrUpdate(item);
                        }


                        string json = SerializeData(ClockInOut);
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
                        ClockInOutList item = new ClockInOutList();
                        // The id segment must parse as uint or the request ends in 400; the delete
                        // is matched against an entity carrying just that Id.
                        item.Id = uint.Parse(data["id"]);

                        var delCount = DB.Delete<ClockInOutList>().Where(item).ExecuteAffrows();
                        // The reply is the number of rows removed, which is 0 when no record had
                        // that id.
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
