/*
 * Holds a user id, password, icon and creation time. The constructor sets the three strings to
 * empty and CreateAt to the local DateTime.Now, so none of them starts out null.
 */
using System;

namespace ralnoTia.Models
{
    public class TokenInfoModel
    {
        public TokenInfoModel()
        {
            this.UserID = string.Empty;
            this.Password = string.Empty;
            this.Icon = string.Empty;
            this.CreateAt = DateTime.Now;
        }
        public string UserID { get; set; }
        public string Password { get; set; }
        public string Icon { get; set; }

        public DateTime CreateAt { get; set; }
    }
}
