/*
 * Builds the menu listing in its single GET handler. It walks the cached menu groups, skips those
 * with Status 0, and attaches each remaining group's MENU_GROUP language rows and its categories
 * from GetCategory. It then returns the list as JSON, and any exception becomes a 400 with the
 * exception message.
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
   class MenuLists : BaseRoute
   {
      private string route;
      public MenuLists() 
      {
         route = GetRoutePath(this);

         Route.Add(route, (myRequest, myResponse, data) => 
         {
            try
            {
               var result = new List<MenuGroups>();

               foreach(var group in MenuListCache.MenuGroups)
               {
                  // Status 0 groups are left out here, whereas the Group list route returns every
                  // group.
                  if(group.Status == 0)
                  {
                     continue;
                  }

                  // These assignments write into the cached group objects themselves, so they
                  // persist in MenuListCache until the next reload.
                  group.Language = CommonCache.LanguageList.Where(c => c.RefId == group.Id)
                                                                   .Where(c => c.FormSlug == (byte)Entity.FormLanguage.FormTypeEnum.MENU_GROUP)
                                                                   .ToList();

                  var categoryLists = GetCategory(group.Id);

                  group.CategoryLists = categoryLists;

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
      }
   }
}
