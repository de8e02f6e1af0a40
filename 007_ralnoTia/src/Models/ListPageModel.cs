/*
 * Carries one page of results as an untyped object, together with a long total count and a decimal
 * amount.
 */
namespace ralnoTia.Models
{
    public class ListPageModel
    {
        public object List
        {
            get; set;
        }

        public long Count
        {
            get; set;
        }
        public decimal Amount
        {
            get; set;
        }
    }
}
