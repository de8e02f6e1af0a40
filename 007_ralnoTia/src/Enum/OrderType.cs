using System;

namespace ralnoTia.Enum
{
    public static class OrderType
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is not a valid order type.
        /// </summary>
        public enum Types
        {
            // Dine in
            Dine_In = 1,
            // Cashier
            Cashier = 2
        }
    }
}
