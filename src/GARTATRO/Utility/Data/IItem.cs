/*
 * Base of the data items: an integer ID and an integer flag.
 */
namespace GARTATRO.Utility.Data
{
    public interface IItem
    {
        int ID { get; }
        int Flag { get; }
    }
}
