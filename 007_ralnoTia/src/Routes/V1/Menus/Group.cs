/*
 * Serves menu groups over HTTP. Two GET handlers read groups from the in-memory MenuListCache and
 * attach their categories and MENU_GROUP language rows. The POST and DELETE handlers write to
 * MySQL through FreeSql and then rebuild the caches, so later reads see the change. All four
 * handlers are registered in the constructor against the path from GetRoutePath, and the verb
 * string tells handlers on the same path apart. Each handler answers 200 with serialized data on
 * success and turns any exception into a 400 whose body is the exception message.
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

namespace ralnoTia.Routes.V1.Menus 
{
   /// <summary>
   /// Constructing an instance is what adds its handlers to Route; the only field the class keeps
   /// is the route path.
   /// </summary>
   public class Group : BaseRoute
   {
      /// <summary>
      /// Base path shared by all four handlers; the id routes append /{id} to it.
      /// </summary>
      private string route;
      public Group() 
      {
         route = GetRoutePath(this);

         // Lists every cached group whatever its Status, unlike the MenuLists route, which skips
         // Status 0 groups.
         Route.Add(route, (myRequest, myResponse, data) => 
         {
            try
            {
               var result = new List<MenuGroups>();

               foreach(var group in MenuListCache.MenuGroups)
               {
                  var categoryLists = GetCategoryOnly(group.Id);
                  // The groups are the cache's own objects, so these assignments also change what
                  // MenuListCache holds until the next reload.
                  group.CategoryLists = categoryLists;
                  // A language row belongs to this group only when its RefId is the group's id and
                  // its FormSlug is MENU_GROUP; rows with the same RefId for other forms are
                  // excluded.
                  group.Language = CommonCache.LanguageList.Where(c => c.RefId == group.Id)
                                                        .Where(c => c.FormSlug == (byte)Entity.FormLanguage.FormTypeEnum.MENU_GROUP)
                                                        .ToList();
                  result.Add(group);                  
               }

               var resultJson = SerializeData(result);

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
               // uint.Parse throws on a non-numeric, negative or too-large id, and the catch turns
               // that into a 400; Find returns the first group with that id, or null.
               var result = MenuListCache.MenuGroups.Find(g => g.Id == uint.Parse(data["id"]));

               // A missing group is turned into an exception so it takes the same 400 path, with
               // "No Data" as the body.
               if(result == null) 
               {
                  throw new InvalidOperationException("No Data");
               }

               // This route attaches categories but leaves Language as it is on the cached group.
               var categoryLists = GetCategoryOnly(result.Id);

               result.CategoryLists = categoryLists;

               var resultJson = SerializeData(result);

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

         // Creates or updates one group from the JSON body.
         Route.Add(route, (myRequest, myResponse, data) => 
         {
            try 
            {
               using(Stream body = myRequest.InputStream)
               {
                  using(StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                  {
                     var getBodyString = reader.ReadToEnd();
                     var items = JsonConvert.DeserializeObject<MenuGroups>(getBodyString);

                     MenuGroups myEntity = null;
                     // The group and language writes share a transaction, so a failure in any
                     // InsertOrUpdate rolls all of them back and the exception reaches the catch
                     // as a 400.
                     MySqlORM.DB.Transaction(() =>
                     {
                        // InsertOrUpdate chooses insert or update by primary key and returns the
                        // saved entity, whose Id the language rows below rely on.
                        myEntity = MySqlORM.DB.GetGuidRepository<MenuGroups>()
                                             .InsertOrUpdate(items);

                        var listTemp = new List<LanguageList>();

                        if (items.Language != null)
                        {
                           foreach (var l in items.Language)
                           {
                              // RefId 0 marks a language row for a group that has not been saved
                              // yet, so it takes the new id: a group inserted as 12 gives such
                              // rows RefId 12, while rows already carrying a RefId keep it.
                              // FormSlug is used as sent in the body, and the GET routes only show
                              // rows whose FormSlug is MENU_GROUP.
                              if (l.RefId == 0)
                              {
                                 l.RefId = myEntity.Id;
                              }

                              var _t = MySqlORM.DB.GetGuidRepository<LanguageList>()
                                                .InsertOrUpdate(l);

                              listTemp.Add(_t);
                           }

                           // When the body has no Language list, Language stays as InsertOrUpdate
                           // returned it.
                           myEntity.Language = listTemp;
                        }
                     });

                     // Caches are rebuilt only after the transaction commits, so the cached GET
                     // routes reflect the change; a failed transaction skips this step.
                     InitCacheList.InitMenus();
                     InitCacheList.InitSetting();
                     InitCacheList.InitCommon();
                            
                     var resultJson = SerializeData(myEntity);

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

         // Deletes a group and its MENU_GROUP language rows, using the id in the path.
         Route.Add(route + "/{id}", (myRequest, myResponse, data) => 
         {
            try 
            {
               using(Stream body = myRequest.InputStream)
               {
                  using(StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
                  {
                     var item = new MenuGroups();

                     // A bad id makes uint.Parse throw before anything is deleted.
                     item.Id = uint.Parse(data["id"]);

                     // Where(item) matches on the primary key, which is the only field set; result
                     // is 0 when no group has that id.
                     int result = MySqlORM.DB.Delete<MenuGroups>()
                                             .Where(item)
                                             .ExecuteAffrows();

                     // Language rows are removed whether or not a group row was found.
                     MySqlORM.DB.Delete<LanguageList>()
                              .Where(l => l.RefId == item.Id)
                              .Where(l => l.FormSlug == (byte)Entity.FormLanguage.FormTypeEnum.MENU_GROUP)
                              .ExecuteAffrows();

                     InitCacheList.InitMenus();
                     InitCacheList.InitSetting();
                     InitCacheList.InitCommon();
                            
                     // The response body is the deleted group row count, not the group itself.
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
