/*
 * Holds process-wide, in-memory copies of language, platform and active happy-hour promotion rows,
 * plus a key/value map parsed from Language/template.ini. Rest rebuilds each list from the
 * database and then reparses the file. Each property setter swaps in a whole new collection under
 * one shared lock, while getters return the current reference without locking. Callers should
 * treat the returned collections as snapshots to read, since a later Rest replaces the references
 * rather than changing the old collections.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Promotions;
using ralnoTia.Service;
using static ralnoTia.Entity.Common.LanguageSystemKeys;

namespace ralnoTia.GlobalCache
{
    public static class CommonCache
    {
        /// <summary>
        /// Shared by every setter so that reference swaps happen one at a time; readers never take
        /// it.
        /// </summary>
        private static object lockme = new object();
        private static List<LanguageList> _LanguageList = new List<LanguageList>();
        private static List<Languages> _Languages = new List<Languages>();
        private static List<LanguageSystemLists> _LanguageSystemList = new List<LanguageSystemLists>();
        private static List<LanguageSystemKeys> _LanguageSystemKeys = new List<LanguageSystemKeys>();
        private static List<PlatformLists> _PlatformLists = new List<PlatformLists>();
        private static List<PromotionHappyHour> _PromotionHappyHourList = new List<PromotionHappyHour>();
        private static Dictionary<string, string> _TemplateLanguageLists = new Dictionary<string, string>();
        public static bool CustomFonts { get; set; }
        public static List<LanguageList> LanguageList
        {
            get
            {
                return _LanguageList;
            }
            set
            {
                lock (lockme)
                {
                    _LanguageList = value;
                }
            }
        }
        public static Dictionary<string,string> TemplateLanguageLists
        {
            get
            {
                return _TemplateLanguageLists;
            }
            set
            {
                lock (lockme)
                {
                    _TemplateLanguageLists = value;
                }
            }
        }

        public static List<Languages> Languages
        {
            get
            {
                return _Languages;
            }
            set
            {
                lock (lockme)
                {
                    _Languages = value;
                }
            }
        }
        public static List<LanguageSystemLists> LanguageSystemList
        {
            get
            {
                return _LanguageSystemList;
            }
            set
            {
                lock (lockme)
                {
                    _LanguageSystemList = value;
                }
            }
        }
        public static List<LanguageSystemKeys> LanguageSystemKeys
        {
            get
            {
                return _LanguageSystemKeys;
            }
            set
            {
                lock (lockme)
                {
                    _LanguageSystemKeys = value;
                }
            }
        }
        public static List<PlatformLists> PlatformLists
        {
            get
            {
                return _PlatformLists;
            }
            set
            {
                lock (lockme)
                {
                    _PlatformLists = value;
                }
            }
        }

        public static List<PromotionHappyHour> PromotionHappyHourList
        {
            get
            {
                return _PromotionHappyHourList;
            }
            set
            {
                lock (lockme)
                {
                    _PromotionHappyHourList = value;
                }
            }
        }

        public static SyncOrderService syncOrderService { get; set; }
        /// <summary>
        /// Each assignment goes through a property setter, so the lists are replaced one at a time
        /// in this order. If a database query throws, the lists already assigned stay updated,
        /// later ones keep their old values, and the template file is not read.
        /// </summary>
        public static void Rest()
        {
            LanguageList = MySqlORM.DB.Select<LanguageList>().OrderBy(s => s.Id).ToList();
            Languages = MySqlORM.DB.Select<Languages>().OrderBy(s => s.Sort).OrderBy(s => s.Id).ToList();
            LanguageSystemList = MySqlORM.DB.Select<LanguageSystemLists>().OrderBy(s => s.Id).ToList();
            LanguageSystemKeys = MySqlORM.DB.Select<LanguageSystemKeys>().OrderBy(s => s.Id).ToList();
            PlatformLists = MySqlORM.DB.Select<PlatformLists>().OrderBy(s => s.Id).ToList();
            // Only happy-hour rows whose Status is 1 are cached.
            PromotionHappyHourList = MySqlORM.DB.Select<PromotionHappyHour>().Where(h => h.Status == 1).OrderBy(s => s.Id).ToList();
            // Any failure while locating, opening or parsing the template file is swallowed.
            // Because the dictionary is only published after the whole file is read,
            // TemplateLanguageLists then keeps its previous contents.
            try
            {
                // 读取文件内容
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + @"Language", "template.ini");
                // 正则表达式匹配模式
                var pattern = @"^(?<key>.+?)\s*=\s*(?<value>.+)$";
                // 创建 Dictionary 用于存储数据
                var dataDictionary = new Dictionary<string, string>();

                // 逐行读取文件
                using (StreamReader reader = new StreamReader(path))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // 匹配每一行的键值对
                        Match match = Regex.Match(line, pattern);
                        // Lines with no '=' or with nothing after it do not match and are skipped.
                        if (match.Success)
                        {
                            // The key is lowercased, so lookups must use lowercase keys. For
                            // example, the line "Title = Hello = World" gives key "title" and
                            // value "Hello = World", because the lazy key group stops at the first
                            // '='.
                            string key = match.Groups["key"].Value.ToLower().Trim();
                            string value = match.Groups["value"].Value.Trim();
                            // Indexer assignment means a repeated key keeps the value from its
                            // last line instead of throwing.
                            dataDictionary[key] = value;
                        }
                    }
                }
                TemplateLanguageLists = dataDictionary;
            }
            catch (Exception) { }
        }
    }
}
