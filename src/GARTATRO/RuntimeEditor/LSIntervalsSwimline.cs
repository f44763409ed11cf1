/*
 * A track kind for intervals. It tags itself E_SwimlineType.INTERVALS and starts unlocked. It
 * keeps its own public LSInterval list, apart from the base track's item maps, and the bool
 * constructor also sets whether it is contiguous.
 */
using System.Collections.Generic;

namespace GARTATRO.RuntimeEditor
{
    public class LSIntervalsSwimline : Track
    {
        //====================================
        // Public Members
        //====================================
        public List<LSInterval> m_items;

        //====================================
        public LSIntervalsSwimline () : base()
        {
            m_items       = new List<LSInterval>  ();
            m_type        = E_SwimlineType.INTERVALS;
            m_locked.Value = false; 
        }

        public LSIntervalsSwimline(bool p_contiguous) : this()
        {
            m_contiguous.Value = p_contiguous;
        }
    }
}
