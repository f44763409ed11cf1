/*
 * Stores one media path, empty by default, and copies it between instances. Clone creates a
 * behaviour on the same feature and fills it through Copy.
 */
using System;
using UnityEngine;


namespace XRTwin.Data
{
    [Serializable]
    public class MediaBehaviour : Behaviour
    {
        [BinaryField(0), SerializeField]
        public string path;

        public MediaBehaviour(Feature p_feature) : base(p_feature)
        {
           this.path = string.Empty;
        }

        public MediaBehaviour(MediaBehaviour p_behaviour) : base(p_behaviour) {
            path = p_behaviour.path;
        }

        public override void Copy(Behaviour p_behaviour)
        {
           // Copying from a different behaviour type keeps the current path.
           if (p_behaviour is not MediaBehaviour l_behaviour) {
              return;
           }

          this.path = l_behaviour.path;
        }

        public override Behaviour Clone()
        {
            MediaBehaviour l_behaviour = new MediaBehaviour(this.Feature);
            l_behaviour.Copy(this);

            return l_behaviour;
        }
    }

}
