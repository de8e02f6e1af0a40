/*
 * Handles admin login and logout over HTTP on one route path. A POST body is read as JSON, the
 * admin is found by Pin, and the submitted password is checked against the stored salted value. On
 * success a JWT is issued, saved as an access-token row, and returned with the admin record as
 * gzipped JSON. DELETE on the path plus an id removes that admin's token rows. Any exception in
 * either handler becomes a 400 response whose body is the exception message.
 */
using System;
using System.Net;
using SimpleHttp;
using ralnoTia.Enum;
using System.IO;
using ralnoTia.Entity.User;
using ralnoTia.Common;
using ralnoTia.Models;
using Newtonsoft.Json;

namespace ralnoTia.Routes.V1.User
{
    public class AdminLogin : BaseRoute
    {
        /// <summary>
        /// Path from GetRoutePath, shared by both handlers and also stored as each token's
        /// TokenableType.
        /// </summary>
        string route = string.Empty;
        public AdminLogin()
        {
            route = GetRoutePath(this);
            //登录
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var postData = myRequest.InputStream)
                    {
                        using (var buer = new StreamReader(postData, myRequest.ContentEncoding))
                        {
                            var jsonString = buer.ReadToEnd();
                            var items = JsonConvert.DeserializeObject<AdminList>(jsonString);

                            // A body that deserializes to null or has no Pin ends in the catch
                            // block as a 400.
                            if (items == null || items.Pin == null) throw new InvalidOperationException("User Pin cannot be null");
                            LoginModel user = new LoginModel();
                            string jsonStr = null;

                            var userSelect = MySqlORM.DB.Queryable<AdminList>().Where(u => u.Pin == items.Pin.ToString()).First();

                            // The submitted password is encrypted with the row's Salt and compared
                            // to the stored Password, so an unknown Pin and a wrong password give
                            // the same error.
                            if (userSelect != null && userSelect.Password == Encrypt.EncryptPwd(items.Password, userSelect.Salt))
                            {
                                //构建token
                                TokenInfoModel jwtModel = new TokenInfoModel()
                                {
                                    UserID = userSelect.Id.ToString(),
                                    Password = userSelect.Password
                                };
                                // The token carries the admin's id and the stored password value,
                                // not the submitted one.
                                var token = JWT_Token.CreateToken(jwtModel);
                                var access = new AdminAccessToken()
                                {
                                    TokenableId = userSelect.Id,
                                    TokenableType = route,
                                    Name = "app_token",
                                    Token = token
                                };
                                // Every successful login adds a new token row, and older rows stay
                                // until logout deletes them.
                                var ac = MySqlORM.DB.GetGuidRepository<AdminAccessToken>().Insert(access);

                                // Reloads the inserted row, using the inserted entity as the
                                // filter, so the response holds the row as read back from the
                                // database.
                                ac = MySqlORM.DB.Select<AdminAccessToken>()
                                    .WhereDynamic(ac, false)
                                    .First();

                                user.Admin = userSelect;
                                user.AdminToken = ac;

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
            }, ApiMethods.Method.POST.ToString());
            //退出
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // A missing, non-numeric or out-of-range id throws here and is answered with
                    // 400.
                    var userid = ulong.Parse(data["id"]);
                    // Deletes every token of that admin, which ends all their logins at once. The
                    // affected-row count is the response body, 0 if there were none.
                    var signOut = MySqlORM.DB.Delete<AdminAccessToken>().Where(tk => tk.TokenableId == userid).ExecuteAffrows();

                    myResponse.WithContentType("application/json");
                    myResponse.WithCode(HttpStatusCode.OK);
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
    }
}
