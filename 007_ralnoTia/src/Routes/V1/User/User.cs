/*
 * Registers the user account endpoints: a filter search, a full list, a role lookup by id, create,
 * update and delete. All are built in the constructor and told apart by path and HTTP method.
 * Users are read with their RoleUser collection. Create and update write the user and its
 * SystemRoleUsers links in one transaction, first clearing old links and then inserting the ones
 * sent in the body. Passwords are kept as salted hashes from Encrypt, and any exception becomes a
 * 400 whose body is the exception message.
 */
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.User;
using ralnoTia.Enum;

namespace ralnoTia.Routes.V1.User
{
    public class User : BaseRoute
    {
        private string route;
        public User()
        {
            route = GetRoutePath(this);
            // Lowercased query pairs become And-joined equality filters, so ?status=1 keeps users
            // with status 1, and an empty filter returns every user.
            SimpleHttp.Route.Add(route + "/filter?{query}", (myRequest, myResponse, data) => {
                try
                {
                    // Removing the first character strips the '?'; the lowercasing applies to
                    // values as well as names.
                    var query = myRequest.Url.Query.Remove(0, 1).ToLower();
                    var dict = HttpUtility.ParseQueryString(query);
                    var queryParams = dict.Cast<string>().ToDictionary(k => k, v => dict[v]);

                    var filterObj = new JObject();
                    filterObj.Add("Logic", "And");
                    var f_array = new JArray();
                    foreach (var q in queryParams)
                    {
                        var filter = new JObject
                        {
                            { "Field", q.Key },
                            { "Operator", "EQ" },
                            { "Value",  q.Value }
                        };
                        f_array.Add(filter);
                    }
                    filterObj.Add("Filters", f_array);
                    var dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterObj.ToString());

                    // IncludeMany loads each user's RoleUser rows along with the users, so results
                    // carry their role links.
                    var users = MySqlORM.DB.Select<UserList>().IncludeMany(r => r.RoleUser);
                    if (dynamicFilter.Filters.Count > 0)
                    {
                        users.WhereDynamicFilter(dynamicFilter);
                    }

                    var items = users.ToList();
                    var returnValue = SerializeData(items);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(returnValue, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // Plain list: every user with its role links, with no filtering.
            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    var items = MySqlORM.DB.Queryable<UserList>().IncludeMany(r => r.RoleUser).ToList();
                    var returnValue = SerializeData(items);
                    myResponse.WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(returnValue, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            // Returns the user's SystemRoleUsers rows, not the user itself; the user is looked up
            // first only to get its id.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    var user = MySqlORM.DB.Select<UserList>().Where(ul => ul.Id == uint.Parse(data["id"])).ToOne();
                    // If no user matches, user is null and reading user.Id throws, so the caller
                    // gets a 400 instead of an empty list.
                    var items = MySqlORM.DB.Select<SystemRoleUsers>().Where(u=>u.UserId == user.Id).ToList();
                    var returnValue = SerializeData(items);
                    myResponse.WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                    GZipResponse(returnValue, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.GET.ToString());

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) => {
                try
                {
                    using (var myStream = myRequest.InputStream)
                    using (var streamReader = new System.IO.StreamReader(myStream, myRequest.ContentEncoding))
                    {
                        var receivePostData = streamReader.ReadToEnd();
                        var items = JsonConvert.DeserializeObject<UserList>(receivePostData);
                        // Only the listed fields are copied, and an empty Barcode is stored as
                        // null. The salt is created before hashing because the hash is computed
                        // from it.
                        UserList user = new UserList
                        {
                            Salt = Encrypt.CreateSalt(),
                            Name = items.Name,
                            Icon = items.Icon,
                            Status = items.Status,
                            Barcode = string.IsNullOrEmpty(items.Barcode) ? null : items.Barcode,
                            Pin = items.Pin.ToString(),
                        };
                        user.Password = Encrypt.EncryptPwd(items.Password, user.Salt);

                        // The insert, link cleanup and role inserts run in one transaction, so an
                        // exception in any step rolls back the new user and its links before the
                        // catch sends a 400.
                        MySqlORM.DB.Transaction(() =>
                        {
                            // 先添加user返回id
                            var myUser=  MySqlORM.DB.GetGuidRepository<UserList>().Insert(user);
                            //删除关联的角色权限
                            MySqlORM.DB.Delete<SystemRoleUsers>().Where(r => r.UserId == (int)myUser.Id).ExecuteAffrows();

                            // Old links for this id were already deleted above, so each role in
                            // the body becomes a fresh link row; with no roles the user is left
                            // unlinked.
                            if (items.RoleUser!=null && items.RoleUser.Any())
                            {
                               
                                var newRoleid = new List<long>();
                                foreach (var uRole in items.RoleUser)
                                {
                                    // A link sent with UserId 0 is tied to the new user's id; a
                                    // link with a nonzero UserId is inserted as sent.
                                    if (uRole.UserId == 0)
                                        uRole.UserId = myUser.Id;
                                    // ExecuteIdentity inserts the link and returns its generated
                                    // id, which is collected in newRoleid.
                                    var newId = MySqlORM.DB.Insert<SystemRoleUsers>(uRole).ExecuteIdentity();
                                    newRoleid.Add(newId);
                                }
                                // Reads the link rows for user.Id back from the database and puts
                                // them on the user object that is returned.
                                var roleUser = MySqlORM.DB.Select<SystemRoleUsers>().Where(u => u.UserId == user.Id).ToList();
                                user.RoleUser = roleUser;
                            }
                        });

                        // The response is the user object built here, not a fresh read of the row.
                        var returnValue = SerializeData(user);

                        myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK); ;
                        GZipResponse(returnValue, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest); ;
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.POST.ToString());

            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    using (var myStream = myRequest.InputStream)
                    using (var streamReader = new System.IO.StreamReader(myStream, myRequest.ContentEncoding))
                    {
                        var receivePostData = streamReader.ReadToEnd();
                        var items = JsonConvert.DeserializeObject<UserList>(receivePostData);

                        // The path id overrides the body, the salt is regenerated each time, and
                        // an empty Barcode becomes null.
                        UserList user = new UserList
                        {
                            Id = uint.Parse(data["id"]),

                            Salt = Encrypt.CreateSalt(),
                            Name = items.Name,
                            Barcode = string.IsNullOrEmpty(items.Barcode) ? null : items.Barcode,
                            Icon = items.Icon,
                            Pin = items.Pin.ToString(),
                            Status = items.Status,
                        };
                        // A supplied password is hashed with the new salt. Otherwise the stored
                        // salt and hash are copied together so the existing password still
                        // verifies, and a user not yet stored gets no password.
                        if (!string.IsNullOrEmpty(items.Password))
                        {
                            user.Password = Encrypt.EncryptPwd(items.Password, user.Salt);
                        }
                        else
                        {
                            var existingUser = MySqlORM.DB.Select<UserList>().Where(ul => ul.Id == user.Id).ToOne();
                            if (existingUser != null)
                            {
                                user.Salt = existingUser.Salt;
                                user.Password = existingUser.Password;
                            }
                        }

                        // The transaction upserts the user, deletes all its links, then inserts
                        // the links from the body. The body's role list therefore replaces the old
                        // set entirely, and an empty or missing list removes every role.
                        MySqlORM.DB.Transaction(() =>
                        {
                            // 先添加user返回id
                            var myUser = MySqlORM.DB.GetGuidRepository<UserList>().InsertOrUpdate(user);
                            //删除关联的角色权限
                            MySqlORM.DB.Delete<SystemRoleUsers>().Where(r => r.UserId == (int)myUser.Id).ExecuteAffrows();

                            if (items.RoleUser!=null && items.RoleUser.Any())
                            {
                               
                                var newRoleid = new List<long>();
                                foreach (var uRole in items.RoleUser)
                                {
                                    // Links with UserId 0 get the saved user's id, as on create.
                                    if (uRole.UserId == 0)
                                        uRole.UserId = myUser.Id;
                                    var newId = MySqlORM.DB.Insert<SystemRoleUsers>(uRole).ExecuteIdentity();
                                    newRoleid.Add(newId);
                                }

                                // user.Id comes from the path, so this reloads the links just
                                // written for that id.
                                var roleUser = MySqlORM.DB.Select<SystemRoleUsers>().Where(u => u.UserId == user.Id).ToList();
                                user.RoleUser = roleUser;
                            }
                        });

                        // As on create, the reply is the in-memory user, and it includes RoleUser
                        // only when links were sent.
                        var returnValue = SerializeData(user);

                        myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                        GZipResponse(returnValue, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest); ;
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.PUT.ToString());

            // The body stream is opened but not read; only the path id matters.
            SimpleHttp.Route.Add(route + "/{id}", (myRequest, myResponse, data) => {
                try
                {
                    using (var myStream = myRequest.InputStream)
                    using (var streamReader = new System.IO.StreamReader(myStream, myRequest.ContentEncoding))
                    {
                        UserList user = new UserList
                        {
                            Id = uint.Parse(data["id"]),
                        };
                        // Deletes by the primary key set above and replies with the affected-row
                        // count, which is 0 if no user had that id; this handler removes only the
                        // UserList row.
                        var deleteUser = MySqlORM.DB.Delete<UserList>().Where(user).ExecuteAffrows();
                        var returnValue = SerializeData(deleteUser);
                        myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.OK);
                        GZipResponse(returnValue, myRequest, myResponse);
                    }
                }
                catch (Exception e)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(System.Net.HttpStatusCode.BadRequest); ;
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, ApiMethods.Method.DELETE.ToString());

        }
    }
}
