/*
 * Exposes gift-card records over HTTP. The constructor registers handlers for a filtered listing,
 * a single read, create/top-up, adjustment and delete, all under one route prefix. Create and
 * adjustment find the stored card by its Card value and add the request amount to the stored
 * amount. They then write the new balance and a GiftCardHistories row in one transaction, so card
 * totals and history move together. Every handler sends its body through GZipResponse and turns
 * any exception into a 400 carrying the exception message.
 */
using FreeSql;
using FreeSql.DataAnnotations;
#pragma warning disable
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
/// <summary>
/// Handlers are registered once, in the constructor. Path placeholders such as {page}, {perpage}
/// and {id} arrive through the data dictionary each handler receives.
/// </summary>
public class GiftCard : BaseRoute
{
    string route;
    public GiftCard()
    {
        // Every handler path below is built from this prefix, so it must be set before any
        // Route.Add call.
        route = GetRoutePath(this);
        //过滤
        Route.Add(route + "/{page}/{perpage}/filter?{query}", (myRequest, myResponse, data) =>
        {
            try
            {

                // Remove(0, 1) drops the leading '?', and an empty query string makes it throw,
                // which ends in a 400. The whole string is lowercased, so both keys and values
                // reach the filter in lower case.
                var query = myRequest.Url.Query.Remove(0, 1).ToLower();
                NameValueCollection dict = System.Web.HttpUtility.ParseQueryString(query);

                // Copies the parsed pairs into a dictionary. A key repeated in the URL already has
                // its values joined into one entry by the parser.
                Dictionary<string, string> mydict = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

                // The default window is today from 00:00:00 to 23:59:59. It is applied only when a
                // startDate or endDate key is present, and if just one is sent the other keeps its
                // default.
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
                        // Every key other than the two dates becomes an equality condition on the
                        // field of that name, and all conditions are joined with And.
                        JObject c1 = new JObject { { "Field", item.Key }, { "Operator", "EQ" }, { "Value", item.Value } };
                        filters.Add(c1);
                    }

                }



                filtersJObject.Add("Filters", filters);


                //反序列化成过滤器结构
                DynamicFilterInfo dyfilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filtersJObject.ToString());




                //过滤条件
                var select = MySqlORM.DB.Select<GiftCards>();
                if (isDate)
                    select.Where(d => d.CreatedAt.Between(startDate, endDate));//查询过滤日期




                // With no field conditions the dynamic filter is skipped, leaving only the
                // optional date range.
                if (dyfilter.Filters.Count > 0)//只有过滤有数据了才进行过滤检查
                    select.WhereDynamicFilter(dyfilter);//动态过滤





                // The count is taken before paging, so Count is the number of matching rows across
                // all pages, not the size of this page.
                select.Count(out long totalrecords);//查询结果总数量


                //只有分页size大于0时，才进行分页
                if (int.Parse(data["perpage"]) > 0)
                    select.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));//分页


                // Highest Id first, and this order is applied together with the page window when
                // the query runs.
                select.OrderByDescending(c => c.Id);//按Id倒序排序

                List<GiftCards> entities = select.ToList();//返回结果

                ListPageModel listPageModel = new ListPageModel();
                listPageModel.List = entities;
                listPageModel.Count = totalrecords;
                // Amount is summed over every GiftCards row with a fresh select, so it does not
                // follow the date or field filters.
                listPageModel.Amount = MySqlORM.DB.Select<GiftCards>().Sum(t=>t.Amount) ;

                string jsontext = SerializeData(listPageModel);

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
                // ToOne yields null when no row matches, and that is still answered with 200. A
                // non-numeric id throws and gives a 400.
                GiftCards entity = MySqlORM.DB.Select<GiftCards>().Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
               

                string jsontext = SerializeData(entity);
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
                    GiftCards myModel = JsonConvert.DeserializeObject<GiftCards>(json);
                    // Negative amounts are refused, while zero passes.
                    if (myModel.Amount < 0) throw new InvalidOperationException($"Amount Error!");

                    GiftCards giftCard = new GiftCards();

                    decimal balance = 0m;
                   

                    // Top-up is keyed by Card, and an existing card supplies its Id and stored
                    // amount. For example, stored 50 plus request 20 gives balance 70: history
                    // records Amount 20 and Balance 70, and the card is saved with Amount 70.
                    var find = MySqlORM.DB.GetRepository<GiftCards>().Where(c=>c.Card==myModel.Card).First();
                    if ( find== null)
                    {
                        // A new card starts with the requested amount as its balance.
                        balance=myModel.Amount;
                      
                    }
                    else
                    {
                        balance =find.Amount+ myModel.Amount;
                        // Copying the stored Id makes the upsert update that row instead of adding
                        // a second row with the same Card.
                        myModel.Id = find.Id;
                      
                    }

                    GiftCardHistories giftCardHistory = new GiftCardHistories();
                    giftCardHistory.Type = myModel.Type;
                    giftCardHistory.Card = myModel.Card;
                    giftCardHistory.Balance = balance;
                    giftCardHistory.Amount =myModel.Amount;
                    // No order or payment is attached to a top-up, so both ids are stored as 0.
                    giftCardHistory.OrderId = 0;
                    giftCardHistory.PaymentId = 0;
                    // This must come after the history Amount is taken, since it overwrites the
                    // request amount with the new balance.
                    myModel.Amount = balance;
                    // The card save and the history insert share one transaction, so a failure in
                    // either leaves neither written.
                    MySqlORM.DB.Transaction(() =>
                    {
                        giftCard = MySqlORM.DB.GetGuidRepository<GiftCards>().InsertOrUpdate(myModel);
                        // CardId is read from myModel after the upsert, and the history row is
                        // written only when that Id is nonzero.
                        giftCardHistory.CardId = myModel.Id;
                        if(myModel.Id!=0)
                        MySqlORM.DB.GetRepository<GiftCardHistories>().Insert(giftCardHistory);
                    });




                    string jsontext = SerializeData(giftCard);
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
                    GiftCardModel myModel = JsonConvert.DeserializeObject<GiftCardModel>(json);
                    // The body wraps the card and the history details. A missing GiftCard or a
                    // negative amount is refused, and a missing GiftCardHistory throws when read
                    // below, which also ends in a 400.
                    if (myModel.GiftCard== null || myModel.GiftCard.Amount < 0) throw new InvalidOperationException($"Amount Error!");

                    GiftCards entity = new GiftCards();
                    
                    // The card is found by its Card value, not by the {id} path segment, and it
                    // must already exist.
                    var find = MySqlORM.DB.GetRepository<GiftCards>().Where(c=>c.Card ==myModel.GiftCard.Card).First();

                    if (find==null)
                        throw new InvalidOperationException($"Card Error!");
                    // The request amount is added to the stored amount. For example, stored 70
                    // plus 30 gives 100 as both the history Balance and the new stored amount.
                    decimal balance = find.Amount + myModel.GiftCard.Amount;

                    GiftCardHistories giftCardHistory = new GiftCardHistories();
                    giftCardHistory.Card = myModel.GiftCard.Card;
                    giftCardHistory.Balance = balance;
                    giftCardHistory.Amount = myModel.GiftCard.Amount;
                    giftCardHistory.Price = myModel.GiftCardHistory.Price;
                    giftCardHistory.OrderId = myModel.GiftCardHistory.OrderId;
                    giftCardHistory.PaymentId = myModel.GiftCardHistory.PaymentId;
                    giftCardHistory.Type = myModel.GiftCardHistory.Type;
                    giftCardHistory.CardId = myModel.GiftCardHistory.CardId;
                    // Same ordering as in create: the history keeps the request amount, and the
                    // card gets the balance.
                    myModel.GiftCard.Amount = balance;
                    MySqlORM.DB.Transaction(() =>
                    {
                        // The upsert uses the Id carried inside the body's GiftCard, while the
                        // balance was computed from the row matched by Card.
                        entity = MySqlORM.DB.GetGuidRepository<GiftCards>().InsertOrUpdate(myModel.GiftCard);
                        MySqlORM.DB.GetRepository<GiftCardHistories>().Insert(giftCardHistory);


                    });

                    string jsontext = SerializeData(entity);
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


                    GiftCards model = new GiftCards();
                    // Deletes by primary key, and the response body is the affected row count, 0
                    // when no card has that Id. An id that is not a valid uint throws and gives a
                    // 400.
                    model.Id = uint.Parse(data["id"]);
                    int rows = MySqlORM.DB.Delete<GiftCards>().Where(model).ExecuteAffrows();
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
