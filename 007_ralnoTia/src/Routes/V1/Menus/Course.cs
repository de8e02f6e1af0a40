/*
 * Serves HTTP endpoints for menu courses on the path GetRoutePath derives from this class. The GET
 * handlers read GlobalCache.MenuListCache.MenuCourse. POST makes the stored course set match the
 * submitted list, DELETE removes one course by id, and both then call the three InitCacheList
 * methods. Every handler turns any exception into 400 Bad Request with the exception message as
 * the body; success returns 200 with serialized data passed to GZipResponse.
 */
using Newtonsoft.Json;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.Entity.Menus;
using ralnoTia.Common;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.Menus
{
    public class Course : BaseRoute
    {
        private string route = "";

        public Course()
        {
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    // ToList builds a new list from the cached courses, and the whole set is
                    // returned without filtering.
                    List<MenuCourse> menuCourses = GlobalCache.MenuListCache.MenuCourse.ToList();
                    string res = SerializeData(menuCourses);
                    myResponse
                      .WithContentType("application/json")
                      .WithCORS()
                      .WithCode(HttpStatusCode.OK);
                    GZipResponse(res, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json")
                       .WithCORS()
                       .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    // The id is parsed inside the predicate for each course. When nothing matches,
                    // Find returns null, and that null is passed to SerializeData with status 200.
                    MenuCourse menuCourse = GlobalCache.MenuListCache.MenuCourse.Find(ul => ul.Id == UInt64.Parse(data["id"]));
                    string res = SerializeData(menuCourse);
                    myResponse
                      .WithCORS()
                      .WithCode(HttpStatusCode.OK);
                    GZipResponse(res, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    using (var stream = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(stream, myRequest.ContentEncoding)) {
                        var postdata = reader.ReadToEnd();
                        // The body is a plain JSON array of courses, not wrapped in a lists object
                        // as in the category route.
                        List<MenuCourse> models = JsonConvert.DeserializeObject<List<MenuCourse>>(postdata);
                        List<MenuCourse> list = new List<MenuCourse>();

                        // Ids of every course stored before this request are captured before the
                        // upserts, so newly inserted courses cannot appear here.
                        var courseIds = ralnoTia.Common.MySqlORM.DB.Select<MenuCourse>().ToList(e => e.Id);
                        List<uint> ids = new List<uint>();

                        foreach (var m in models)
                        {
                            // r.Id is the key after the write, so a course inserted without an id
                            // adds its new id to ids.
                            var r = ralnoTia.Common.MySqlORM.DB.GetGuidRepository<MenuCourse>().InsertOrUpdate(m);
                            ids.Add(r.Id);
                            list.Add(r);
                        }

                        // Stored courses missing from the submitted list are the ones deleted,
                        // which makes POST a full replacement. Example: stored ids 1, 2, 3 and a
                        // body with course 1 plus one new course stored as 4 give ids [1, 4] and
                        // delCourseIds [2, 3]. An empty array selects every stored course.
                        var delCourseIds = courseIds.Except(ids).ToList();

                        // This runs only after every upsert in the loop has returned; if an upsert
                        // throws, no course is deleted.
                        ralnoTia.Common.MySqlORM.DB.Delete<MenuCourse>(delCourseIds).ExecuteAffrows();

                        // The refreshes follow the database writes, so they run only when the
                        // upserts and the delete all succeeded.
                        ralnoTia.Common.InitCacheList.InitMenus();
                        ralnoTia.Common.InitCacheList.InitSetting();
                        ralnoTia.Common.InitCacheList.InitCommon();

                        var res = SerializeData(list);
                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(res, myRequest, myResponse);
                    }
                }
                catch (Exception e) {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());



            Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    using (var stream = myRequest.InputStream)
                    using (var reader = new System.IO.StreamReader(stream, myRequest.ContentEncoding))
                    {
                        // Only Id is set because the entity serves as the key for the delete. A
                        // non-numeric id, or one above uint's range, throws and returns 400.
                        MenuCourse menuCourse = new MenuCourse() { Id = uint.Parse(data["id"]) };
                        // affectrows is 0 when no course has that id, and this count is the whole
                        // response body.
                        int affectrows = ralnoTia.Common.MySqlORM.DB.Delete<MenuCourse>().Where(menuCourse).ExecuteAffrows();

                        ralnoTia.Common.InitCacheList.InitMenus();
                        ralnoTia.Common.InitCacheList.InitSetting();
                        ralnoTia.Common.InitCacheList.InitCommon();

                        var res = SerializeData(affectrows);
                        myResponse
                            .WithContentType("application/json")
                            .WithCORS()
                            .WithCode(HttpStatusCode.OK);
                        GZipResponse(res, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json")
                        .WithCORS()
                        .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());
        }
    }
}
