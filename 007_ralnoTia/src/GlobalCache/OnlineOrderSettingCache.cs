/*
 * Holds online-order connection settings as static properties, which stay null until some code
 * assigns them.
 */
namespace ralnoTia.GlobalCache
{
    public static class OnlineOrderSettingCache
    {
        public static string API { get; set; }

        public static string StoreId { get; set; }

        public static string Token { get; set; }

        public static string StationId { get; set; }

        public static string OperatorId { get; set; }
    }
}
