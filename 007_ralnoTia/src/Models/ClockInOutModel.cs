/*
 * Bundles one clock-in/out record with a user list entry in a single object.
 */
namespace ralnoTia.Models
{
    public class ClockInOutModel
    {
        public Entity.Common.ClockInOutList ClockList { get; set; }
        public Entity.User.UserList User { get; set; }
    }
}
