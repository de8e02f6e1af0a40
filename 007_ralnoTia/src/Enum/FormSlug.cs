using System;

namespace ralnoTia.Enum
{
    /// <summary>
    /// Values are set explicitly from 1 to 10, so stored numbers stay valid if the order changes.
    /// </summary>
    public static class FormSlug
    {
        /// <summary>
        /// Page form slug types
        /// </summary>
        public enum Types
        {
            // 1
            Group = 1,
            // 2
            Category = 2,
            // 3
            Item = 3,
            // 4
            Variants = 4,
            // 5
            ModifyCategory = 5,
            // 6
            Modify = 6,
            // 7
            Addon = 7,
            // 8
            Section = 8,
            // 9
            Course = 9,
            // 10: translation of an order additional's tag method (RefId = tag_method); no writer in the code fixes it
            ModifierTag = 10,
        }
    }
}
