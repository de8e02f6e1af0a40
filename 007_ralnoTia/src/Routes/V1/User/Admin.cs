/*
 * Registers the admin account endpoints: a GET filter search, a GET by id, a POST create, a PUT
 * create-or-update and a DELETE. Each is built in the constructor, and handlers are told apart by
 * path and HTTP method. Bodies are read as JSON into AdminList, and passwords are stored only as
 * salted hashes from Encrypt. The database is reached through MySqlORM.DB. Every handler answers
 * through GZipResponse and turns any exception into a 400 carrying the exception message.
 */
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.User;
using ralnoTia.Enum;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FreeSql.Internal.Model;

namespace ralnoTia.Routes.V1.User
{
    public class Admin : BaseRoute
    {
        private string route;
        public Admin()
        {
            route = GetRoutePath(this);

            // Filter search: every query pair becomes an equality condition, and all conditions
            // are joined with And, so ?name=bob&status=1 returns admins whose name is bob and
            // whose status is 1.
            Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) => {
                try
                {
                    // Drops the leading '?' and lowercases the whole string, so both field names
                    // and values are matched in lower case.
                    var query = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(query);
                    // A key repeated in the query keeps one entry, whose value is the repeated
                    // values joined by commas, as NameValueCollection returns them.
                    var queryParams = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

                    var filterObj = new JObject();
                    filterObj.Add("Logic", "And");
                    var f_array = new JArray();
                    foreach (var q in queryParams)
                    {
                        var filter = new JObject
                        {
                            { "Field", q.Key },
                            { "Operator", "EQ" },
                            { "Value",  q.Value }
                        };
                        f_array.Add(filter);
                    }
                    filterObj.Add("Filters", f_array);
                    // The JObject mirrors DynamicFilterInfo's shape (Logic, plus Filters of
                    // Field/Operator/Value), so one deserialize yields a filter the ORM can apply.
                    var dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterObj.ToString());

                    var users = MySqlORM.DB.Select<AdminList>();
                    // With no pairs the filter is skipped and every admin row is returned.
                    if (dynamicFilter.Filters.Count > 0)
                    {
                        users.WhereDynamicFilter(dynamicFilter);
                    }

                    var items = users.ToList();
                    var returnValue = SerializeData(items);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(returnValue, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // This is the same path as the PUT and DELETE below; the method string passed last
            // decides which handler runs.
            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    // The id must parse as ulong; a bad id throws while the query is built and
                    // ends as a 400.
                    var admin = MySqlORM.DB.Queryable<AdminList>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    var returnValue = SerializeData(admin);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(returnValue, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    using (var myStream = myRequest.InputStream)
                    using (var streamReader = new System.IO.StreamReader(myStream, myRequest.ContentEncoding))
                    {
                        var receivePostData = streamReader.ReadToEnd();
                        var items = JsonConvert.DeserializeObject<AdminList>(receivePostData);
                        // Only Name, Pin and Password are taken from the body; a fresh salt is
                        // made first because the hash below is computed from it.
                        AdminList newAdmin = new AdminList
                        {
                            Salt = Encrypt.CreateSalt(),
                            Name = items.Name,
                            Pin = items.Pin.ToString(),
                        };
                        newAdmin.Password = Encrypt.EncryptPwd(items.Password, newAdmin.Salt);

                        // The repository insert returns the entity it stored, and that entity is
                        // echoed back to the client.
                        var admin = MySqlORM.DB.GetGuidRepository<AdminList>().Insert(newAdmin);
                        var returnValue = SerializeData(admin);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(returnValue, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    using (var myStream = myRequest.InputStream)
                    using (var streamReader = new System.IO.StreamReader(myStream, myRequest.ContentEncoding))
                    {
                        var receivePostData = streamReader.ReadToEnd();
                        var items = JsonConvert.DeserializeObject<AdminList>(receivePostData);
                        // The path id wins over any id in the body, and a new salt is generated on
                        // every update.
                        AdminList newAdmin = new AdminList
                        {
                            Id = ulong.Parse(data["id"]),

                            Salt = Encrypt.CreateSalt(),
                            Name = items.Name,

                            Pin = items.Pin.ToString(),
                            Status = items.Status,
                        };

                        // With a new password the hash is rebuilt from the new salt. Without one,
                        // the stored salt and hash are both copied back, since pairing the new
                        // salt with the old hash would stop the old password from verifying. If no
                        // row has this id, Password stays unset.
                        if (!string.IsNullOrEmpty(items.Password))
                        {
                            newAdmin.Password = Encrypt.EncryptPwd(items.Password, newAdmin.Salt);
                        }
                        else
                        {
                            var existing = MySqlORM.DB.Queryable<AdminList>().Where(ul => ul.Id == newAdmin.Id).ToOne();
                            if (existing != null)
                            {
                                newAdmin.Salt = existing.Salt;
                                newAdmin.Password = existing.Password;
                            }
                        }

                        // InsertOrUpdate writes a new row when the id is absent and updates the
                        // row when it exists.
                        var admin = MySqlORM.DB.GetGuidRepository<AdminList>().InsertOrUpdate(newAdmin);
                        var returnValue = SerializeData(admin);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(returnValue, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    // The body stream is opened but never read; only the path id is used.
                    using (var myStream = myRequest.InputStream)
                    using (var streamReader = new System.IO.StreamReader(myStream, myRequest.ContentEncoding))
                    {
                        AdminList newAdmin = new AdminList
                        {
                            Id = ulong.Parse(data["id"]),
                        };
                        // Where(entity) matches by the primary key set above; the reply is the
                        // deleted-row count, which is 0 when no admin had that id.
                        var admin = MySqlORM.DB.Delete<AdminList>().Where(newAdmin).ExecuteAffrows();
                        var returnValue = SerializeData(admin);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                        GZipResponse(returnValue, myRequest, myResponse);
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
