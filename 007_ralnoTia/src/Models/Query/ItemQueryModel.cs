/*
 * Holds item query inputs: a text key, an item id and a category id, plus that category's name and
 * its per-language name list.
 */
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Models.Query
{
    public class ItemQueryModel
    {
        public string Key { get; set; }

        public uint ItemId { get; set; }

        public uint CategoryId { get; set; }
        /// <summary>
        /// 分类名字
        /// </summary>
        public string CategoryName { get; set; }
        /// <summary>
        /// 分类名字语言
        /// </summary>
        public List<LanguageList> CategoryLanguage { get; set; }
    }
}
