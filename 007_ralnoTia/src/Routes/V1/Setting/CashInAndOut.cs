/*
 * Registers HTTP handlers that read and change SettingCashHistory rows: a paged, filtered list, a
 * lookup of one row, and create, update and delete. Each handler is a lambda added to
 * SimpleHttp.Route while the constructor runs, keyed by a path template and an HTTP method, so the
 * three handlers on {route}/{id} are told apart by method alone. A handler that succeeds answers
 * 200 with the SerializeData result passed to GZipResponse. Anything that throws inside a
 * handler's try block gives 400 with the exception message as the body. The write handlers call
 * InitCacheList.InitSetting only after the database call returns, so a write that throws leaves
 * the cache untouched.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using SimpleHttp;
using ralnoTia.Common;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using FreeSql.Internal.Model;
namespace ralnoTia.Routes.V1.Setting
{
    public class CashInAndOut : BaseRoute
    {
        private string route;
        public CashInAndOut()
        {
            // GetRoutePath must run first because every template below interpolates route.
            route = GetRoutePath(this);
            #region 通用查询
            // Lists rows for {route}/{page}/{perpage}/filter?..., where query keys become equality
            // filters joined with AND, while operatorid and the date window are handled apart from
            // them.
            SimpleHttp.Route.Add($@"{route}/{{page}}/{{perpage}}/filter?{{query}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    //过滤同名关键词
                    string parameter = myRequest.Url.Query.Remove(0, 1).ToLower();
                    // Remove(0, 1) drops the leading '?' of Url.Query. Lowercasing the whole
                    // string makes keys and values lowercase before matching. ParseQueryString
                    // joins a repeated key's values with commas, so a=1&a=2 yields one entry
                    // "1,2".
                    NameValueCollection dict = HttpUtility.ParseQueryString(parameter);
                    // Enumerating the collection yields each distinct key once, giving one
                    // dictionary entry per key.
                    Dictionary<string, string> wheres = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);
                    List<uint> operatorId = null;
                    //默认页数
                    int page = 1;
                    //默认每页数量
                    int perpage = 20;
                    //计算日期初始化
                    var startDate = DateTime.Now.Date;
                    // The default window is all of today, from 00:00:00 through 23:59:59, and is
                    // used when startdate or enddate is absent.
                    var endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    JObject jo = new JObject();
                    jo.Add("Logic", "And");
                    JArray ja = new JArray();
                    foreach (var kv in wheres)
                    {
                        switch (kv.Key.ToLower())
                        {
                            case "startdate":
                                startDate = DateTime.Parse(kv.Value);
                                break;
                            case "enddate":
                                // An enddate whose time is midnight is widened to 23:59:59 of that
                                // day so the whole day counts. An enddate carrying a time is used
                                // as given.
                                if (DateTime.Parse(kv.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                                {
                                    endDate = DateTime.Parse(kv.Value).AddDays(1).AddSeconds(-1);
                                }
                                else
                                {
                                    endDate = DateTime.Parse(kv.Value);
                                }
                                break;
                            case "operatorid":
                                // The value is a '|'-separated list, so "3|7" gives [3, 7]. Any
                                // part that isn't a number makes uint.Parse throw, and the request
                                // returns 400.
                                operatorId = kv.Value.Split('|').Select(n => uint.Parse(n)).ToList();
                                break;
                            default:
                                // Every other key becomes an EQ filter on the field of that
                                // lowercased name, with the raw string as the value.
                                JObject jo1 = new JObject() { { "Field", kv.Key }, { "Operator", "EQ" }, { "Value", kv.Value } };
                                ja.Add(jo1);
                                break;
                        }
                    }
                    // page and perpage come from the route segments. The defaults 1 and 20 apply
                    // only when a segment is missing.
                    if (data["page"] != null)
                    {
                        page = int.Parse(data["page"]);
                    }
                    if (data["perpage"] != null)
                    {
                        perpage = int.Parse(data["perpage"]);
                    }
                    jo.Add("Filters", ja);
                    // The filter is assembled as JSON in the shape DynamicFilterInfo expects, and
                    // Logic "And" requires every equality filter to match.
                    var filters = JsonConvert.DeserializeObject<DynamicFilterInfo>(jo.ToString());
                    var select = MySqlORM.DB.Select<SettingCashHistory>();
                    // WhereDynamicFilter is applied only when at least one equality filter was
                    // collected.
                    if (filters.Filters.Count > 0)
                        select.WhereDynamicFilter(filters);

                    if (operatorId != null && operatorId.Any())
                    {
                        select.Where(o => operatorId.Contains(o.OperatorId));
                    }
                    // Between is inclusive at both ends, which is why the end bound is 23:59:59
                    // rather than the next midnight.
                    select.Where(d => d.CreatedAt.Between(startDate, endDate));

                    //倒叙
                    select.OrderByDescending(o => o.Id);
                    select.Count(out var count);
                    //分页
                    select.Page(page, perpage);
                    // Paging is 1-based: page 3 with perpage 20 skips 40 rows and returns the next
                    // 20, highest Id first.
                    var result = select.ToList();
                    string results = SerializeData(result);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(results, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            #endregion
            #region getById
            SimpleHttp.Route.Add($@"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The id segment is parsed as ulong. A non-number throws and yields 400.
                    var getById = MySqlORM.DB.Select<SettingCashHistory>().Where(ul => ul.Id == ulong.Parse(data["id"])).OrderByDescending(o => o.Id).ToOne();
                    string result = SerializeData(getById);
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(result, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());
            #endregion

            #region POST
            // Creates or updates a row from the JSON body. InsertOrUpdate chooses insert or update
            // from the entity's primary key.
            SimpleHttp.Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string postbackParamatersString = reader.ReadToEnd();
                            SettingCashHistory model_post = JsonConvert.DeserializeObject<SettingCashHistory>(postbackParamatersString);

                            SettingCashHistory ret = MySqlORM.DB.GetGuidRepository<SettingCashHistory>().InsertOrUpdate(model_post);
                            // The row is read again by Id so the response holds what the database
                            // stored, including values it filled in itself.
                            ret = MySqlORM.DB.Select<SettingCashHistory>(ret.Id).ToOne();
                            string result = SerializeData(ret);

                            //reset InitCacheList
                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(result, myRequest, myResponse);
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
            #endregion

            #region PUT
            // The row to change is chosen by the Id inside the JSON body, and the {id} segment is
            // not read here. The InsertOrUpdate result is returned without being read again.
            SimpleHttp.Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            string postbackParamatersString = reader.ReadToEnd();
                            SettingCashHistory model_post = JsonConvert.DeserializeObject<SettingCashHistory>(postbackParamatersString);

                            SettingCashHistory ret = MySqlORM.DB.GetGuidRepository<SettingCashHistory>().InsertOrUpdate(model_post);

                            string result = SerializeData(ret);

                            //reset InitCacheList
                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(result, myRequest, myResponse);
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
            #endregion

            #region DELETE
            // Deletes by the {id} segment. The request body is not read.
            SimpleHttp.Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream body = myRequest.InputStream)
                    {
                        using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                        {
                            SettingCashHistory model_delete = new SettingCashHistory();
                            // Only Id is set, so Where(model_delete) matches on the primary key. A
                            // non-numeric or negative id makes uint.Parse throw.
                            model_delete.Id = uint.Parse(data["id"]);

                            // The response body is the affected-row count, which is 0 when no row
                            // had that Id.
                            var deletedCount = MySqlORM.DB.Delete<SettingCashHistory>().Where(model_delete).ExecuteAffrows();

                            string result = SerializeData(deletedCount);

                            //reset InitCacheList
                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(result, myRequest, myResponse);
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
            #endregion
        }
    }
}
