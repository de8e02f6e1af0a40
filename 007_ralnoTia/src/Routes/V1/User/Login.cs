/*
 * Handles sign-in and sign-out for UserList accounts. A POST body is matched to a user by barcode
 * or by PIN; on a match a JWT is created, stored as a PersonalAccessToken row, and returned with
 * the user and the permissions of all the user's roles. A DELETE with a user id removes every
 * stored token for that user and returns how many were removed. Failures are caught and returned
 * as the exception message with status 400.
 */
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.User;
using ralnoTia.Enum;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.User
{
    public class Login : BaseRoute
    {
        /// <summary>
        /// Base path from GetRoutePath; it also becomes the TokenableType of each token this class
        /// stores.
        /// </summary>
        string route = string.Empty;
        public Login()
        {
            route = GetRoutePath(this);
            //登录
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                HandleLogin(myRequest, myResponse, data);
            }, ApiMethods.Method.POST.ToString());
            //退出
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // The id is a user id, not a token id; a non-numeric value makes ulong.Parse
                    // throw and ends in 400.
                    var userid = ulong.Parse(data["id"]);
                    // Deletes all tokens stored for that user, whatever their TokenableType.
                    var signOut = MySqlORM.DB.Delete<PersonalAccessToken>().Where(tk => tk.TokenableId == userid).ExecuteAffrows();

                    myResponse.WithContentType("application/json");
                    myResponse.WithCode(HttpStatusCode.OK);
                    // Returns the count of deleted tokens as text, 0 if the user had none.
                    myResponse.AsText(signOut.ToString(), "text/html");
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

        /// <summary>
        /// Reads the JSON body, resolves the user, issues and stores a token, then fills a
        /// LoginModel; any thrown error, including "User Pin cannot be null" and "User Not Found",
        /// ends as a 400 response.
        /// </summary>
        private void HandleLogin(HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data)
        {
            try
            {
                using (var postData = myRequest.InputStream)
                {
                    using (var buer = new StreamReader(postData, myRequest.ContentEncoding))
                    {
                        var jsonString = buer.ReadToEnd();
                        var items = Newtonsoft.Json.JsonConvert.DeserializeObject<UserList>(jsonString);

                        // Pin is required even when the lookup below uses Barcode.
                        if (items == null || items.Pin == null) throw new InvalidOperationException("User Pin cannot be null");
                        LoginModel user = new LoginModel();
                        UserList userModel = null;
                        string jsonStr = null;//序列化数据

                        // A non-empty Barcode takes precedence over Pin: a body with Pin "1234"
                        // and Barcode "A1" is matched on Barcode "A1" alone. First returns null
                        // when nothing matches, which leads to "User Not Found".
                        if (string.IsNullOrEmpty(items.Barcode))
                        {
                            userModel = MySqlORM.DB.Queryable<UserList>().Where(u => u.Pin == items.Pin.ToString()).First();
                        }
                        else
                        {
                            userModel = MySqlORM.DB.Queryable<UserList>().Where(u => u.Barcode == items.Barcode.ToString()).First();
                        }

                        if (userModel != null)
                        {
                            //构建token
                            TokenInfoModel jwtModel = new TokenInfoModel()
                            {
                                UserID = userModel.Id.ToString(),
                                Password = userModel.Pin,
                                Icon = userModel.Icon
                            };
                            // The token is built from the user's id, Pin and Icon.
                            var token = JWT_Token.CreateToken(jwtModel);
                            var access = new PersonalAccessToken()
                            {
                                TokenableId = userModel.Id,
                                TokenableType = route,
                                Name = "app_token",
                                Token = token
                            };
                            // Each successful login adds a new token row; earlier tokens for the
                            // user are left in place until sign-out.
                            var ac = MySqlORM.DB.GetGuidRepository<PersonalAccessToken>().Insert(access);

                            // Reads the stored token back using the inserted entity as the
                            // condition, so the response holds the row as the database has it.
                            ac = MySqlORM.DB.Select<PersonalAccessToken>()
                                .WhereDynamic(ac, false)
                                .First();

                            // IncludeMany loads each role membership's Permissions, limited to
                            // those whose RoleId equals that membership's RoleId.
                            var roleUsers = MySqlORM.DB.Select<SystemRoleUsers>()
                                .Where(r => r.UserId == userModel.Id)
                                .IncludeMany(r => r.Permissions
                                .Where(p => p.RoleId == r.RoleId))
                                .ToList();

                            List<SystemRolePermissions> permission = new List<SystemRolePermissions>();

                            // Flattens the permissions of all roles into one list; permission rows
                            // from different roles are all kept, with no merging.
                            foreach(SystemRoleUsers roles in roleUsers)
                            {
                                foreach(SystemRolePermissions pm in roles.Permissions)
                                {
                                    permission.Add(pm);
                                }
                            }

                            user.User = userModel;
                            user.Token = ac;
                            user.Permissions = permission;

                            // jsonStr is only assigned here; every other path throws before the
                            // response is written.
                            jsonStr = SerializeData(user);
                        }
                        else
                        {
                            throw new InvalidOperationException("User Not Found");
                        }

                        myResponse.WithContentType("application/json");
                        myResponse.WithCode(HttpStatusCode.OK);
                        myResponse.WithCORS();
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
        }

    }
}
