/*
 * Exposes gift-card history rows over HTTP: a paged listing, a filtered listing, a single read,
 * create, update and delete, all under one route prefix. The filter handler builds the same
 * And-joined equality filter with an optional CreatedAt range as the card listing, but returns
 * every match without paging. Create and update write the posted row directly and do not change
 * any card balance. Every handler sends its body through GZipResponse and turns any exception into
 * a 400 carrying the exception message.
 */
namespace ralnoTia.Routes.V1.Common;
using SimpleHttp;
using Newtonsoft.Json;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Enum;
using System.Collections.Generic;
using System;
using System.IO;
using FreeSql.Internal.Model;
using ralnoTia.Entity.Common;
using ralnoTia.Entity;
using ralnoTia.Models;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Collections.Specialized;
using System.Linq;
using FreeSql;
/// <summary>
/// Handlers are registered once in the constructor. {page}, {perpage} and {id} are read from the
/// data dictionary passed to each handler.
/// </summary>
public class GiftCardHistory : BaseRoute
{
    string route;
    public GiftCardHistory()
    {
        // This must be set before the Route.Add calls, since every handler path is built from it.
        route = GetRoutePath(this);
        //分页获取
        Route.Add(route + "/{page}/{perpage}", (myRequest, myResponse, data) =>
        {
            try
            {


                var select = MySqlORM.DB.Select<GiftCardHistories>();

                // Counts all history rows before paging. Only the entity list is put in the
                // response.
                select.Count(out long totalrecords);
                // FreeSql pages from 1, so page 2 with perpage 20 returns rows 21 to 40 in
                // descending Id order. Unlike the card listing, perpage is not checked for zero
                // here, and a non-numeric value throws and gives a 400.
                List<GiftCardHistories> entities = select.Page(int.Parse(data["page"]), int.Parse(data["perpage"])).OrderByDescending(d => d.Id).ToList();

                string jsontext = SerializeData(entities);
                myResponse.WithContentType("application/json");
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.OK);
                GZipResponse(jsontext, myRequest, myResponse);
            }
            catch (Exception ex)
            {
                myResponse.WithContentType("application/json");
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.BadRequest);
                GZipResponse(ex.Message, myRequest, myResponse);
            }
        }, ApiMethods.Method.GET.ToString());

        //过滤
        Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) =>
        {
            try
            {

                // Drops the leading '?' and lowercases the query, so keys and values reach the
                // filter in lower case. An empty query makes Remove throw.
                var query = myRequest.Url.Query.Remove(0, 1).ToLower();
                NameValueCollection dict = System.Web.HttpUtility.ParseQueryString(query);

                Dictionary<string, string> mydict = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

                // The default window is all of today. It is used only when startDate or endDate is
                // sent, and a missing bound keeps its default. For example, sending only a
                // startDate from an earlier day gives a range up to 23:59:59 today.
                DateTime startDate = DateTime.Now.Date, endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                bool isDate = false;
                //组合过滤器
                JObject filtersJObject = new JObject();
                filtersJObject.Add("Logic", "And");//And Or

                JArray filters = new JArray();
                foreach (var item in mydict)
                {
                    if (item.Key.ToLower() == "startDate".ToLower())//开始日期
                    {
                        isDate = true;//启用日期过滤
                        startDate = DateTime.Parse(item.Value);
                    }

                    else if (item.Key.ToLower() == "endDate".ToLower())//结束日期
                    {
                        isDate = true;//启用日期过滤
                                      //结束日期 如果是00点则加上一天
                        if (DateTime.Parse(item.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
                        {
                            endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
                        }
                        else
                        {
                            endDate = DateTime.Parse(item.Value);
                        }
                    }
                    else
                    {
                        // Other keys become equality conditions on the field with that name, and
                        // these are joined with And.
                        JObject c1 = new JObject { { "Field", item.Key }, { "Operator", "EQ" }, { "Value", item.Value } };
                        filters.Add(c1);
                    }

                }



                filtersJObject.Add("Filters", filters);


                //反序列化成过滤器结构
                DynamicFilterInfo dyfilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filtersJObject.ToString());




                //过滤条件
                var select = MySqlORM.DB.Select<GiftCardHistories>();
                if (isDate)
                    select.Where(d => d.CreatedAt.Between(startDate, endDate));//查询过滤日期




                // Skipped when only date keys were sent, leaving just the date range or no
                // condition at all.
                if (dyfilter.Filters.Count > 0)//只有过滤有数据了才进行过滤检查
                    select.WhereDynamicFilter(dyfilter);//动态过滤








                select.OrderByDescending(d => d.Id);


                // No paging here: the full matching set is returned, newest Id first.
                List<GiftCardHistories> entities = select.ToList();

                string jsontext = SerializeData(entities);
                myResponse.WithContentType("application/json");
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.OK);
                GZipResponse(jsontext, myRequest, myResponse);
            }
            catch (Exception ex)
            {
                myResponse.WithContentType("application/json");
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.BadRequest);
                GZipResponse(ex.Message, myRequest, myResponse);
            }
        }, ApiMethods.Method.GET.ToString());

        //获取
        Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
        {
            try
            {
                // No match gives a null entity, still answered with status 200.
                GiftCardHistories entities = MySqlORM.DB.Select<GiftCardHistories>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();


                string jsontext = SerializeData(entities);
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.OK);
                GZipResponse(jsontext, myRequest, myResponse);
            }
            catch (Exception ex)
            {
                myResponse.WithContentType("application/json");
                myResponse.WithCORS();
                myResponse.WithCode(HttpStatusCode.BadRequest);
                GZipResponse(ex.Message, myRequest, myResponse);
            }
        }, ApiMethods.Method.GET.ToString());


        //新增
        Route.Add(route, (myRequest, myResponse, data) =>
        {
            try
            {
                using (var requestStream = myRequest.InputStream)
                using (var memoryStream = new StreamReader(requestStream, myRequest.ContentEncoding))
                {
                    string json = memoryStream.ReadToEnd();
                    GiftCardHistories myModel = JsonConvert.DeserializeObject<GiftCardHistories>(json);
                    // Negative amounts are refused, while zero is accepted.
                    if (myModel.Amount < 0) throw new InvalidOperationException($"Amount Error!");
                    // Stored as posted, with Balance and CardId taken from the body, and the
                    // related card's amount is not touched.
                    GiftCardHistories giftCardHistory = MySqlORM.DB.GetGuidRepository<GiftCardHistories>().InsertOrUpdate(myModel);

                    string jsontext = SerializeData(giftCardHistory);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsontext, myRequest, myResponse);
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
        Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
        {
            try
            {
                using (var requestStream = myRequest.InputStream)
                using (var memoryStream = new StreamReader(requestStream, myRequest.ContentEncoding))
                {
                    string json = memoryStream.ReadToEnd();
                    GiftCardHistories myModel = JsonConvert.DeserializeObject<GiftCardHistories>(json);
                    // The {id} path segment is not read. The row written is chosen by the Id in
                    // the body through the insert-or-update.
                    if (myModel.Amount < 0) throw new InvalidOperationException($"Amount Error!");
                    GiftCardHistories giftCardHistories = MySqlORM.DB.GetGuidRepository<GiftCardHistories>().InsertOrUpdate(myModel);

                    string jsontext = SerializeData(giftCardHistories);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsontext, myRequest, myResponse);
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
        Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
        {
            try
            {
                using (var requestStream = myRequest.InputStream)
                using (var memoryStream = new StreamReader(requestStream, myRequest.ContentEncoding))
                {


                    GiftCardHistories model = new GiftCardHistories();
                    // Deletes by primary key and returns the affected row count, which is 0 if
                    // nothing matched.
                    model.Id = uint.Parse(data["id"]);
                    int rows = MySqlORM.DB.Delete<GiftCardHistories>().Where(model).ExecuteAffrows();
                    string jsontext = SerializeData(rows);

                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsontext, myRequest, myResponse);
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
