/*
 * Holds a weight value as a string, not as a number.
 */
namespace ralnoTia.Models
{
    public class WeightScaleMode
    {
        public string Weight { get; set; }
    }
}
