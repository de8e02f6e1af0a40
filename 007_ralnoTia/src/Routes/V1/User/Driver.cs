/*
 * Exposes endpoints over the DriverList table: listing all rows, filtering by query-string
 * equality, and fetching, creating, replacing and deleting one row by id. The constructor
 * registers every handler with SimpleHttp under the path GetRoutePath returns, so the routes exist
 * once an instance is built. Each handler reads from or writes to MySqlORM.DB, serializes the
 * result with SerializeData and hands it to GZipResponse with status 200. Any exception, from
 * parsing an id to a database error, is caught inside its handler and the message is sent back
 * with status 400. Create and update hash the password with a per-row salt from Encrypt.
 */
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.User;
using ralnoTia.Enum;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.User
{
    /// <summary>
    /// Routes are registered as a side effect of construction, so each new instance calls Route.Add
    /// again for the same patterns.
    /// </summary>
    public class Driver : BaseRoute
    {
        /// <summary>
        /// Base path computed once in the constructor and used as the prefix of every registered
        /// pattern.
        /// </summary>
        string route = string.Empty;
        public Driver()
        {
            // Must run before the Route.Add calls below, since every pattern is built from it.
            route = GetRoutePath(this);
            //查询数据列表
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Loads the whole table with no paging, so the response grows with the row
                    // count.
                    var list = MySqlORM.DB.Queryable<DriverList>().ToList();
                    string jsonStr = SerializeData(list);

                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            //多参数查询列表
            SimpleHttp.Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // Url.Query starts with '?', which Remove drops; with no query at all Query is
                    // empty and Remove throws, which the catch turns into a 400. The whole string
                    // is lower-cased, so field names and values both reach the filter in lower
                    // case.
                    var query = myRequest.Url.Query.Remove(0, 1).ToLower();
                    NameValueCollection dict = System.Web.HttpUtility.ParseQueryString(query);
                    // ParseQueryString joins repeated keys with commas, so "a=1&a=2" yields one
                    // entry whose value is "1,2".
                    Dictionary<string, string> queryList = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    // Builds the JSON shape of DynamicFilterInfo: each query pair becomes an EQ
                    // condition and all are joined with And, e.g. "name=tom&phone=1" gives name EQ
                    // tom And phone EQ 1.
                    JObject filtersObj = new JObject();
                    filtersObj.Add("Logic", "And");
                    JArray jArray = new JArray();
                    foreach (KeyValuePair<string, string> apiParam in queryList)
                    {
                        JObject arrObj = new JObject
                        {
                            { "Field", apiParam.Key },
                            { "Operator","EQ" },
                            { "Value", apiParam.Value }
                        };
                        jArray.Add(arrObj);
                    }
                    filtersObj.Add("Filters", jArray);
                    var filters = Newtonsoft.Json.JsonConvert.DeserializeObject<DynamicFilterInfo>(filtersObj.ToString());
                    var filterCommond = MySqlORM.DB.Select<DriverList>();

                    // With no conditions, such as a bare "?", the filter is skipped and the select
                    // returns all rows.
                    if (filters.Filters.Count > 0)
                    {
                        filterCommond.WhereDynamicFilter(filters);
                    }

                    var list = filterCommond.ToList();
                    string jsonStr = SerializeData(list);

                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            //查询ID
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // A non-numeric or out-of-range id makes ulong.Parse throw, giving a 400; a
                    // missing row leaves userList null, which is still serialized and sent with
                    // 200.
                    DriverList userList = MySqlORM.DB.Queryable<DriverList>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
                    string jsonStr = SerializeData(userList);

                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            //添加
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var postData = myRequest.InputStream)
                    {
                        using (var buer = new StreamReader(postData, myRequest.ContentEncoding))
                        {
                            var jsonString = buer.ReadToEnd();//读取body内容
                            // A body of "null" leaves items null, so the next statement throws and
                            // the request ends with 400.
                            var items = Newtonsoft.Json.JsonConvert.DeserializeObject<DriverList>(jsonString);

                            // Only Name, Phone and Email are copied from the body; any Id, Status
                            // or Salt sent by the client is ignored and Salt is freshly generated.
                            var drive = new DriverList
                            {
                                Salt = ralnoTia.Common.Encrypt.CreateSalt(),

                                Name = items.Name,
                                Phone = items.Phone,
                                Email = items.Email
                            };
                            // Salt must already be set because the hash is computed from it; the
                            // salt used here is the one stored with the row.
                            drive.Password = ralnoTia.Common.Encrypt.EncryptPwd(items.Password, drive.Salt);
                            // The repository returns the inserted entity, which is what the
                            // response serializes.
                            var drives = MySqlORM.DB.GetGuidRepository<DriverList>().Insert(drive);
                            string jsonStr = SerializeData(drives);

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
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
            }, ApiMethods.Method.POST.ToString());
            //修改
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var postData = myRequest.InputStream)
                    {
                        using (var buer = new StreamReader(postData, myRequest.ContentEncoding))
                        {
                            var jsonString = buer.ReadToEnd();//读取body内容
                            var items = Newtonsoft.Json.JsonConvert.DeserializeObject<DriverList>(jsonString);
                            // The id comes from the URL, not the body, and every field is taken
                            // from the body, so fields the client omits are written as their
                            // defaults. Unlike create, Status is accepted here.
                            var drive = new DriverList
                            {
                                Id = ulong.Parse(data["id"]),
                                Salt = ralnoTia.Common.Encrypt.CreateSalt(),
                                Name = items.Name,
                                Email = items.Email,
                                Phone = items.Phone,

                                Status = items.Status
                            };

                            // A new password is hashed with the salt just generated; a blank one
                            // keeps the stored salt and hash together, since pairing the new salt
                            // with the old hash would no longer match.
                            if (!string.IsNullOrEmpty(items.Password))
                            {
                                drive.Password = ralnoTia.Common.Encrypt.EncryptPwd(items.Password, drive.Salt);
                            }
                            else
                            {
                                var existing = MySqlORM.DB.Select<DriverList>().Where(d => d.Id == drive.Id).ToOne();
                                // When no row has this id, Password stays unset, the fresh salt is
                                // kept, and InsertOrUpdate below inserts a new row.
                                if (existing != null)
                                {
                                    drive.Salt = existing.Salt;
                                    drive.Password = existing.Password;
                                }
                            }

                            // Updates the row when the primary key exists, otherwise inserts it;
                            // the returned entity is serialized.
                            var drives = MySqlORM.DB.GetGuidRepository<DriverList>().InsertOrUpdate(drive);
                            string jsonStr = SerializeData(drives);

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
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
            }, ApiMethods.Method.PUT.ToString());
            //删除
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var postData = myRequest.InputStream)
                    {
                        using (var buer = new StreamReader(postData, myRequest.ContentEncoding))
                        {
                            // Only the Id is set; Where with an entity matches on its primary key,
                            // and the request body is never read.
                            var drive = new DriverList
                            {
                                Id = ulong.Parse(data["id"])
                            };

                            int delete = MySqlORM.DB.Delete<DriverList>().Where(drive).ExecuteAffrows();
                            // Sends the number of deleted rows, 0 when the id did not exist.
                            string jsonStr = SerializeData(delete);

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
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
            }, ApiMethods.Method.DELETE.ToString());
        }

    }
}
