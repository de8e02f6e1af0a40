/*
 * Manages modifier categories over HTTP. A filter GET turns query-string pairs into a FreeSql
 * dynamic filter, and an id GET loads one active category with its items, their ITP entries and
 * printers, plus its MODIFY_CATEGORY language rows. POST saves a category and its language rows.
 * DELETE removes a category, its items and the rows tied to those items inside one transaction.
 * Both write handlers rebuild the menu, setting and common caches afterwards, and every handler
 * reports failures as a 400 carrying the exception message.
 */
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Setting;
using ralnoTia.Enum;
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ralnoTia.GlobalCache;
using FreeSql.Internal.Model;
using FreeSql.Internal;

namespace ralnoTia.Routes.V1.Menus 
{
   public class ModifyCategory : BaseRoute
   {
      private string route;

      public ModifyCategory() 
      {
         route = GetRoutePath(this);

         // Query-string pairs become equality filters combined with And: ?Status=1&Name=Tea gives
         // one filter with Field status and Value 1, and another with Field name and Value tea.
         Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) => 
         {
            try
            {
               // Url.Query begins with '?', which Remove(0, 1) strips; on an empty query Remove
               // throws and the request gets a 400. ToLower lowercases field names and values
               // alike before they reach the filter.
               var query = myRequest.Url.Query.Remove(0, 1).ToLower();

               var dict = HttpUtility.ParseQueryString(query);

               // The collection indexer joins repeated keys with commas, so ?a=1&a=2 yields one
               // filter whose Value is "1,2".
               var dictT = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

               JObject whereConfigure = new JObject();

               whereConfigure.Add("Logic", "And");

               JArray whereQueryArray = new JArray();

               foreach(var kv in dictT)
               {
                  JObject query1 = new JObject
                  {
                     {"Field", $"{kv.Key}"},
                     {"Operator", "EQ"},
                     {"Value", $"{kv.Value}"}
                  };

                  whereQueryArray.Add(query1);
               }

               whereConfigure.Add("Filters", whereQueryArray);

               // The filter is written as JSON and deserialized, so the strings "And" and "EQ"
               // bind to the logic and operator of FreeSql's DynamicFilterInfo.
               FreeSql.Internal.Model.DynamicFilterInfo info = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(whereConfigure.ToString());

               var _t = MySqlORM.DB.Select<ModifyCategories>();

               // With no pairs, WhereDynamicFilter is skipped and every category is selected.
               if(info.Filters.Count > 0)
               {
                  _t.WhereDynamicFilter(info);
               }

               List<ModifyCategories> whereResult = _t.ToList();

               var dataTo = GetModifyItems(whereResult);

               var resultJson = SerializeData(dataTo);

               myResponse.WithContentType("application/json");
               myResponse.WithCORS();
               myResponse.WithCode(HttpStatusCode.OK);

               GZipResponse(resultJson, myRequest, myResponse);
            }
            catch (Exception e)
            {
               myResponse.WithContentType("application/json");
               myResponse.WithCORS();
               myResponse.WithCode(HttpStatusCode.BadRequest);
               GZipResponse(e.Message, myRequest, myResponse);
            }
         }, ApiMethods.Method.GET.ToString());

         Route.Add(route + "/{id}", (myRequest, myResponse, data) => 
         {
            try
            {
               // Only a category with Status 1 is returned. IncludeMany loads its ModifyItemLists,
               // each item's ITP entries and each entry's Printer before ToOne returns.
               var getOne = MySqlORM.DB.Select<ModifyCategories>()
                                       .Where(m => (int?)m.Status == 1)
                                       .Where(ul => ul.Id == ulong.Parse(data["id"]))
                                       .IncludeMany(m => m.ModifyItemLists, then => then
                                          .IncludeMany(p => p.ITP, then2 => then2
                                          .Include(a => a.Printer)))
                                       .ToOne();

               // ToOne yields null when no active category has that id, so this line throws and
               // the request becomes a 400.
               getOne.Language = CommonCache.LanguageList.Where(c => c.RefId == getOne.Id)
                                                   .Where(c => c.FormSlug == (byte)Entity.FormLanguage.FormTypeEnum.MODIFY_CATEGORY)
                                                   .ToList();

               var resultJson = SerializeData(getOne);

               myResponse.WithCORS();
               myResponse.WithCode(HttpStatusCode.OK);

               GZipResponse(resultJson, myRequest, myResponse);
            }
            catch (Exception e)
            {
               myResponse.WithContentType("application/json");
               myResponse.WithCORS();
               myResponse.WithCode(HttpStatusCode.BadRequest);
               GZipResponse(e.Message, myRequest, myResponse);
            }
         }, ApiMethods.Method.GET.ToString());

         // Creates or updates one category from the JSON body.
         Route.Add(route, (myRequest, myResponse, data) => 
         {
            try 
            {
               using(Stream body = myRequest.InputStream)
               {
                  using(StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                  {
                     var getBodyString = reader.ReadToEnd();
                     var items = JsonConvert.DeserializeObject<ModifyCategories>(getBodyString);

                     // InsertOrUpdate chooses insert or update by primary key and returns the
                     // saved category, whose Id the language rows below reuse.
                     var dataMet = MySqlORM.DB.GetGuidRepository<ModifyCategories>()
                                             .InsertOrUpdate(items);

                     var listTemp = new List<LanguageList>();

                     if (items.Language != null)
                     {
                        foreach (var l in items.Language)
                        {
                           // A RefId of 0 means the row belongs to this category and takes its Id:
                           // a new category saved as 30 gives such rows RefId 30. The row's
                           // FormSlug comes from the body, and the id GET shows only rows whose
                           // FormSlug is MODIFY_CATEGORY.
                           if (l.RefId == 0)
                           {
                              l.RefId = dataMet.Id;
                           }

                           var _t = MySqlORM.DB.GetGuidRepository<LanguageList>()
                                             .InsertOrUpdate(l);

                           listTemp.Add(_t);
                        }

                        dataMet.Language = listTemp;

                     }

                     // Caches are reloaded only once every write above has succeeded; an exception
                     // goes straight to the catch without reloading.
                     InitCacheList.InitMenus();
                     InitCacheList.InitSetting();  
                     InitCacheList.InitCommon();
         
                     var resultJson = SerializeData(dataMet);

                     myResponse.WithContentType("application/json");
                     myResponse.WithCORS();
                     myResponse.WithCode(HttpStatusCode.OK);

                     GZipResponse(resultJson, myRequest, myResponse);
                  }
               }
            }
            catch(Exception e)
            {
               myResponse.WithContentType("application/json");
               myResponse.WithCORS();
               myResponse.WithCode(HttpStatusCode.BadRequest);
               GZipResponse(e.Message, myRequest, myResponse);
            }
         }, ApiMethods.Method.POST.ToString());

         // Deletes a category and cascades to its modifier items, clearing each dependent table
         // with its own query.
         Route.Add(route + "/{id}", (myRequest, myResponse, data) => 
         {
            try 
            {
               using(Stream body = myRequest.InputStream)
               {
                  using(StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                  {
                     var modifyCategory = new ModifyCategories();

                     // A bad id makes uint.Parse throw before the transaction starts.
                     modifyCategory.Id = uint.Parse(data["id"]);

                     int result = 0;

                     // All deletes share one transaction, so if any of them fails none are kept
                     // and the catch answers 400.
                     MySqlORM.DB.Transaction(() =>
                     {

                        // Where on the entity matches by primary key, so result counts only
                        // category rows: 0 or 1.
                        result = MySqlORM.DB.Delete<ModifyCategories>()
                                             .Where(modifyCategory)
                                             .ExecuteAffrows();

                        MySqlORM.DB.Delete<LanguageList>()
                                 .Where(l => l.RefId == modifyCategory.Id)
                                 .Where(l => l.FormSlug == (byte)Entity.FormLanguage.FormTypeEnum.MODIFY_CATEGORY)
                                 .ExecuteAffrows();

                        // The items are read before they are deleted, so their ids are still known
                        // for the per-item cleanup.
                        var tt = MySqlORM.DB.Select<ModifyItems>()
                                             .Where(m => m.CategoryId == modifyCategory.Id)
                                             .ToList();

                        // For each item, this removes the item row, its MODIFY language rows, its
                        // MenuSectionModifies rows by ItemId, its MenuItemToModifies rows by
                        // ModifyId and its ModifyItemToPrinters rows by ItemId. For example,
                        // category 5 holding items 8 and 9 runs this block twice.
                        foreach(var item in tt)
                        {
                           MySqlORM.DB.Delete<ModifyItems>()
                                       .Where(item)
                                       .ExecuteAffrows();

                           MySqlORM.DB.Delete<LanguageList>()
                                       .Where(l => l.RefId == item.Id)
                                       .Where(l => l.FormSlug == (byte)Entity.FormLanguage.FormTypeEnum.MODIFY)
                                       .ExecuteAffrows();

                           MySqlORM.DB.Delete<MenuSectionModifies>()
                                       .Where(s => s.ItemId == item.Id)
                                       .ExecuteAffrows();

                           MySqlORM.DB.Delete<MenuItemToModifies>()
                                       .Where(s => s.ModifyId == item.Id)
                                       .ExecuteAffrows();

                           MySqlORM.DB.Delete<ModifyItemToPrinters>()
                                       .Where(s => s.ItemId == item.Id)
                                       .ExecuteAffrows();
                        }
                     });

                     InitCacheList.InitMenus();
                     InitCacheList.InitSetting();
                     InitCacheList.InitCommon();
                            
                     // The response carries only the category count, not the number of items or
                     // links removed.
                     var resultJson = SerializeData(result);

                     myResponse.WithContentType("application/json");
                     myResponse.WithCORS();
                     myResponse.WithCode(HttpStatusCode.OK);

                     GZipResponse(resultJson, myRequest, myResponse);
                  }
               }
            }
            catch(Exception e)
            {
               myResponse.WithContentType("application/json");
               myResponse.WithCORS();
               myResponse.WithCode(HttpStatusCode.BadRequest);
               GZipResponse(e.Message, myRequest, myResponse);
            }
         }, ApiMethods.Method.DELETE.ToString());
      }
   }
}
