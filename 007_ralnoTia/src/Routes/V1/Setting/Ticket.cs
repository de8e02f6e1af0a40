/*
 * Manages the ticket-number settings, read as a single row. GET returns that row and, once its
 * reset time has passed, rolls the reset time forward and restarts the current number from the
 * initial one. POST inserts-or-updates the whole row from JSON, PUT changes only the fields sent
 * with non-default values, and DELETE removes a row by id. All handlers answer through
 * GZipResponse, writes rebuild the settings cache via InitCacheList.InitSetting, and exceptions
 * become 400 responses carrying the message.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.IO;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Setting
{
    public class Ticket : BaseRoute
    {
        /// <summary>
        /// Shared path from GetRoutePath(this); GET, POST and PUT use it bare, and only DELETE adds
        /// "/{id}".
        /// </summary>
        private string route;
        public Ticket()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Only one ticket row is read; this handler ignores any others.
                    SettingTickets ticket = MySqlORM.DB.Select<SettingTickets>().ToOne();

                    // The reset happens only when now is strictly later than ResetTime.
                    if (DateTime.Compare(DateTime.Now, ticket.ResetTime) > 0)
                    {
                        // gap.Days counts whole days, so the new reset time is the first same
                        // clock time after now. With ResetTime day 1 08:00 and now day 3 10:00,
                        // the gap is 2d 2h, Days is 2, and the new ResetTime is day 4 08:00. With
                        // now at day 1 09:00, Days is 0 and the new value is day 2 08:00.
                        TimeSpan gap = DateTime.Now.Subtract(ticket.ResetTime);
                        // Each == expression passed to Set acts as the column assignment;
                        // t.InitNumber on the right copies the row's own column into
                        // CurrentNumber.
                        MySqlORM.DB.Update<SettingTickets>(ticket.Id)
                        .Set(t => t.ResetTime == ticket.ResetTime.AddDays(gap.Days + 1))
                        .Set(t => t.CurrentNumber == t.InitNumber).ExecuteAffrows();
                    }
                    var response = SerializeData(ticket);

                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.OK);
                    GZipResponse(response, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    var response = ex.Message;
                    GZipResponse(response, myRequest, myResponse);
                }
                finally
                {
                }
            }, ApiMethods.Method.GET.ToString());

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var streamReader = new StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        string jsonBody = streamReader.ReadToEnd();
                        // POST writes the full deserialized row through InsertOrUpdate, unlike PUT
                        // below, which sets only selected columns.
                        var myObj = JsonConvert.DeserializeObject<SettingTickets>(jsonBody);

                        var result = MySqlORM.DB.GetGuidRepository<SettingTickets>().InsertOrUpdate(myObj);
                        var response = SerializeData(result);

                        // The cache is refreshed only after the write returns without throwing.
                        InitCacheList.InitSetting();
                        myResponse.WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(response, myRequest, myResponse);
                    }

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    var response = ex.Message;
                    GZipResponse(response, myRequest, myResponse);
                }
                finally
                {
                }
            }, ApiMethods.Method.POST.ToString());

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var streamReader = new StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        string jsonBody = streamReader.ReadToEnd();
                        var items = JsonConvert.DeserializeObject<SettingTickets>(jsonBody);

                        // The update targets the Id from the body, and each Set below is added
                        // only when its field differs from the default, which gives a partial
                        // update.
                        var query = MySqlORM.DB.Update<SettingTickets>(items.Id);
                        // Because 0 means "not sent", this route cannot set InitNumber or
                        // CurrentNumber to 0; a body of {"Id":1,"CurrentNumber":50} changes only
                        // CurrentNumber.
                        if (items.InitNumber != 0)
                        {
                            query.Set(t => t.InitNumber == items.InitNumber);
                        }
                        if (items.CurrentNumber != 0)
                        {
                            query.Set(t => t.CurrentNumber == items.CurrentNumber);
                        }
                        // A ResetTime missing from the JSON deserializes to default(DateTime) and
                        // leaves the column unchanged.
                        if (items.ResetTime != default(DateTime))
                        {
                            query.Set(t => t.ResetTime == items.ResetTime);
                        }
                        

                        // The affected-row count becomes the response body.
                        var result = query.ExecuteAffrows();
                        
                        var response = SerializeData(result);

                        InitCacheList.InitSetting();
                        myResponse.WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(response, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    var response = ex.Message;
                    GZipResponse(response, myRequest, myResponse);
                }
                finally
                {
                }

            }, ApiMethods.Method.PUT.ToString());

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var inputStream = myRequest.InputStream)
                    using (var streamReader = new StreamReader(inputStream, myRequest.ContentEncoding))
                    {
                        // Only Id is set, so the delete matches by that key; a path segment that
                        // uint.Parse rejects gives a 400.
                        var items = new SettingTickets { Id = uint.Parse(data["id"]) };

                        var result = MySqlORM.DB.Delete<SettingTickets>().Where(items).ExecuteAffrows();
                        // An id with no matching row returns 0 with status 200.
                        var response = SerializeData(result);

                        InitCacheList.InitSetting();
                        myResponse.WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(response, myRequest, myResponse);
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);

                    var response = ex.Message;
                    GZipResponse(response, myRequest, myResponse);
                }
                finally
                {

                }
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
