/*
 * Builds and reads three-part tokens joined by dots. A fixed HS256 header and a JSON body holding
 * UserID and CreateAt are each Base64Url-encoded, and the last part is an HMAC-SHA256 over
 * "header.body". GetToken recomputes that part and reads UserID back.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ralnoTia.Models;

namespace ralnoTia.Common
{
    /// <summary>
    /// HS256 JSON Web Token that carries the user id and the time it was made.
    /// </summary>
    public static class JWT_Token
    {
        private static readonly byte[] Secret = Encoding.UTF8.GetBytes("ralnoTia.personal_access_tokens");

        public static string CreateToken(TokenInfoModel model)
        {
            string body = Base64Url("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + Base64Url(JsonConvert.SerializeObject(new { model.UserID, model.CreateAt }));
            return body + "." + Sign(body);
        }

        /// <summary>
        /// Checks the signature and returns the user id; accepts a "Bearer " prefix.
        /// </summary>
        public static string GetToken(string token)
        {
            string[] parts = token.Replace("Bearer ", "").Trim().Split('.');
            // A token with other than three parts, or whose third part differs from the signature
            // recomputed over the first two, is refused.
            if (parts.Length != 3 || Sign(parts[0] + "." + parts[1]) != parts[2]) throw new InvalidOperationException("Invalid Token");
            string json = parts[1].Replace('-', '+').Replace('_', '/');
            // Puts back the padding Base64Url dropped: a 22-character body gets (4 - 22 % 4) % 4 =
            // 2 '=' signs, and a 24-character one gets none.
            json = Encoding.UTF8.GetString(Convert.FromBase64String(json.PadRight(json.Length + (4 - json.Length % 4) % 4, '=')));
            return JObject.Parse(json)["UserID"].ToString();
        }

        private static string Sign(string body)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Secret))
            {
                return Base64Url(hmac.ComputeHash(Encoding.UTF8.GetBytes(body)));
            }
        }

        private static string Base64Url(string text)
        {
            return Base64Url(Encoding.UTF8.GetBytes(text));
        }

        private static string Base64Url(byte[] data)
        {
            // Plain Base64 with the '=' padding trimmed and '+' and '/' replaced by '-' and '_'.
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
