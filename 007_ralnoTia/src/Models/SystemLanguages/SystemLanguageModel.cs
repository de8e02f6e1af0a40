/*
 * LanguageModel holds the system language key rows together with a list of SystemLanguageModel
 * entries. Each of those entries pairs one Languages row with its list of system language text
 * rows.
 */
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Models.SystemLanguages
{
    public class LanguageModel
    {
        /// <summary>
        /// 系统语言Key
        /// </summary>
        public List<LanguageSystemKeys> LanguageSystemKeys
        {
            get; set;
        }

        public List<SystemLanguageModel> SystemLanguageModel
        {
            get; set;
        }
    }

    public class SystemLanguageModel
    {
        public Languages Languages
        {
            get; set;
        }

        public List<LanguageSystemLists> LanguageSystemLists
        {
            get; set;
        }
    }
}
