/*
 * Holds a single numeric identifier for an environment, starting at 0, and copies it between
 * instances. Clone makes a new behaviour on the same feature and fills it through Copy.
 */
using System;
using UnityEngine;

namespace XRTwin.Data
{
    [Serializable]
    public class EnvironmentBehaviour : Behaviour
    {
        [BinaryField(0), SerializeField]
        public ushort identifier;

        public EnvironmentBehaviour(Feature p_feature) : base(p_feature)
        {
            identifier = 0;
        }

        public EnvironmentBehaviour(EnvironmentBehaviour p_behaviour) : base(p_behaviour)
        {
            identifier = p_behaviour.identifier;
        }

        #region Override Methods
        public override void Copy(Behaviour p_behaviour)
        {
            // Copying from any other behaviour type leaves the identifier unchanged.
            if (p_behaviour is not EnvironmentBehaviour l_behaviour)
            {
                return;
            }

            this.identifier = l_behaviour.identifier;
        }

        public override Behaviour Clone()
        {
            EnvironmentBehaviour l_behaviour = new EnvironmentBehaviour(this.Feature);
            l_behaviour.Copy(this);

            return l_behaviour;
        }
        #endregion
    }
}
