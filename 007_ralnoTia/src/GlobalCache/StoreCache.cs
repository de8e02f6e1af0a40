/*
 * Store details kept in static fields shared across the process; strings start null and
 * station_num 0 until assigned.
 */
namespace ralnoTia.GlobalCache
{
    public static class StoreCache
    {
        public static string name;
        public static string address;
        public static string option;
        public static string telphone;
        public static string latitude;
        public static string longitude;
        public static int station_num;
        public static string mid;
    }
}
