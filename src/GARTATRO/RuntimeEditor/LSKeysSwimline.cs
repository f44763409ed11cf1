/*
 * A track kind for single keys. It tags itself E_SwimlineType.KEYS and starts unlocked. It keeps
 * its own public LSKey list, apart from the base track's item maps.
 */
using System.Collections.Generic;

namespace GARTATRO.RuntimeEditor
{
    public class LSKeysSwimline : Track
    {
        //====================================
        // Public Members
        //====================================
        public List<LSKey> m_items;

        //====================================
        public LSKeysSwimline() : base()
        {
            m_items         = new List<LSKey> ();
            m_type          =  E_SwimlineType.KEYS;
            m_locked.Value  = false;
        }
    }
}
