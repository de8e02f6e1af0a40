/*
 * Holds one posted value as a name and its raw bytes, plus a type code that starts at 0.
 */
namespace ralnoTia.Models
{
    public class HttpListenerPostValueModel
    {
        public string name;
        public byte[] datas;
        public int type = 0;
    }
}
