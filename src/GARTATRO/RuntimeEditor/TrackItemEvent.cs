/*
 * Immutable record of one track item's change, holding its new and old values; the constructor
 * takes the new value first.
 */
namespace GARTATRO.RuntimeEditor{

    public class TrackItemEvent<T>{
        public TrackItem Item { get; }
        public T NewValue { get; }
        public T OldValue { get; }

        public TrackItemEvent(TrackItem p_item, T p_new, T p_old){
            Item = p_item;
            NewValue = p_new;
            OldValue = p_old;
        }
    }
}
