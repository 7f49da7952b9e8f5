/*
 * A five-value color enumeration numbered from zero to four.
 */
namespace Competition.Common
{
    public enum Color
    {
        /// <summary>
        /// Being zero, Amber is the default for unassigned Color values.
        /// </summary>
        Amber = 0,
        Red,
        Green,
        Blue,
        Yellow
    }
}
