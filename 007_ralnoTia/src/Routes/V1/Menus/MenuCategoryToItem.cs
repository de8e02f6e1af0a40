/*
 * Exposes category-to-item link rows as JSON through two GET handlers. The bare path reads every
 * MenuCategoriesToItems row straight from MySQL, while the id path looks one up in the in-memory
 * MenuListCache. Errors in either handler become a 400 carrying the exception message.
 */
using SimpleHttp;
using System;
using System.Collections.Generic;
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
using System.Data.SqlTypes;
using ralnoTia.GlobalCache;

namespace ralnoTia.Routes.V1.Menus 
{
   public class MenuCategoryToItem : BaseRoute
   {
      private string route;
      public MenuCategoryToItem() 
      {
         route = GetRoutePath(this);

         Route.Add(route, (myRequest, myResponse, data) => 
         {
            try
            {
               // Queries MySQL directly on each call rather than using MenuListCache.
               List<MenuCategoriesToItems> result = MySqlORM.DB.Select<MenuCategoriesToItems>()
                                                               .ToList();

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
               // The path id is matched against CategoryId, not against a link's own key, and Find
               // returns only the first match: a category linked to three items yields one link.
               // With no match, result is null and goes to SerializeData as null. A non-numeric id
               // makes ulong.Parse throw, which gives a 400.
               MenuCategoriesToItems result = MenuListCache.MenuCategoriesToItems.Find(ul => ul.CategoryId == ulong.Parse(data["id"]));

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
      }
   }
}
