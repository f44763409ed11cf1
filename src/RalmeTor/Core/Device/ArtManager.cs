/*
 * Reads tracking frames from the XSM client on each tick and hands them out. Poses go to
 * registered ArtTransform components; button states and joystick axes go to ArtFlystickMatcher
 * components. Transforms share one dictionary keyed by a combined id: plain bodies use their raw
 * id, model bodies and flysticks add an offset, and hands add handOffset over six slots per hand.
 * Flystick matchers are keyed by their raw id, and each id also keeps the raw button values from
 * the last frame so Tick can derive edge states. Initialize reads the axis convention that
 * UpdateArtTransform uses when converting positions.
 */
using System;
using System.Collections.Generic;
using RalmeTor.Core.Utils;
using XdeNetwork;
using Zenject;

namespace RalmeTor.Core.Device
{
    public class ArtManager : IInitializable, ITickable
    {
        /// <summary>
        /// Combined id to every transform listening to it; several components may follow the same
        /// tracked object.
        /// </summary>
        private Dictionary<int, List<ArtTransform>> m_tranforms = new Dictionary<int, List<ArtTransform>>();
        private Dictionary<int, List<ArtFlystickMatcher>> m_flysticks = new Dictionary<int, List<ArtFlystickMatcher>>();
        /// <summary>
        /// Raw 0/1 value of each button from the previous frame, per flystick id. It is created
        /// when the first matcher for that id registers, and Tick fills it lazily.
        /// </summary>
        private Dictionary<int, xde_types.vector_int> m_oldButtons = new Dictionary<int, xde_types.vector_int>();

        private xde_types.art_frame m_art_frame = new xde_types.art_frame();

        /// <summary>
        /// These three offsets keep model bodies, flysticks and hands apart in m_tranforms.
        /// Register, Unregister and Tick must all use the same values.
        /// </summary>
        public int modelOffset = 1000;
        public int flystickOffset = 2000;
        public int handOffset = 3000;
        [Inject]
        private XsmClient m_client;
        [Inject]
        private XdeStopWatchManager m_watch_manager;

        private XdeStopWatch m_art_read_watch;
        [Inject]
        public void PostInject()
        {
            // Times only the get_art_frame call in Tick.
            m_art_read_watch = new XdeStopWatch(m_watch_manager, "art frame read");
        }
        private bool yUp;
        public void Initialize()
        {
            XdeArtSettings settings = XdeArtSettings.getARTSettings();
            yUp = settings.isYUp;
        }

        /// <summary>
        /// Hands ignore bodyId. Example: handId 2 with fingerId 3 gives 6*1+3+3000 = 3009. Tick
        /// fills that id from finger index 1 of hand 2, so fingerId 1 selects the hand itself and
        /// fingerId j+2 selects finger j. Any other type keeps bodyId unchanged, which is how Tick
        /// addresses plain bodies.
        /// </summary>
        public void Register(ArtTransform at)
        {
            int id = at.bodyId;
            switch (at.type)
            {
                case xde_types.art_device.art_model_body:
                    id = id + modelOffset;
                    break;
                case xde_types.art_device.art_flystick:
                    id = id + flystickOffset;
                    break;
                case xde_types.art_device.art_hand:
                    id = 6 * (at.handId - 1) + at.fingerId;
                    id = id + handOffset;
                    break;
            }

            // Registering the same component twice under one id is ignored.
            if (m_tranforms.ContainsKey(id))
            {
                if (!m_tranforms[id].Contains(at))
                {
                    m_tranforms[id].Add(at);
                }
            }
            else
            {
                List<ArtTransform> new_list = new List<ArtTransform>();
                new_list.Capacity = 1;
                new_list.Add(at);
                m_tranforms.Add(id, new_list);
            }
        }

        public void Unregister(ArtTransform at)
        {
            // Must derive the same id as Register, or the component is not found and stays
            // registered.
            int id = at.bodyId;
            switch (at.type)
            {
                case xde_types.art_device.art_model_body:
                    id = id + modelOffset;
                    break;
                case xde_types.art_device.art_flystick:
                    id = id + flystickOffset;
                    break;
                case xde_types.art_device.art_hand:
                    id = 6 * (at.handId - 1) + at.fingerId;
                    id = id + handOffset;
                    break;
            }

            if (m_tranforms.ContainsKey(id))
            {
                m_tranforms[id].Remove(at);
                // Empty lists are dropped so that Tick's early return applies again once every
                // transform is gone.
                if (m_tranforms[id].Count == 0)
                {
                    m_tranforms.Remove(id);
                }
            }
        }

        /// <summary>
        /// Flysticks are keyed by the matcher's raw id, with no offset, matching flystick_id in the
        /// frame.
        /// </summary>
        public void Register(ArtFlystickMatcher at)
        {
            if (m_flysticks.ContainsKey(at.id))
            {
                if (!m_flysticks[at.id].Contains(at))
                {
                    m_flysticks[at.id].Add(at);
                }
            }
            else
            {
                List<ArtFlystickMatcher> new_list = new List<ArtFlystickMatcher>();
                new_list.Capacity = 1;
                new_list.Add(at);
                m_flysticks.Add(at.id, new_list);
                // The last-button record is created only with the first matcher of an id.
                m_oldButtons.Add(at.id, new xde_types.vector_int());
            }
        }

        public void Unregister(ArtFlystickMatcher at)
        {
            // The id's list and its last-button record stay even when the list becomes empty.
            if (m_flysticks.ContainsKey(at.id))
            {
                m_flysticks[at.id].Remove(at);
            }
        }

        public void Tick()
        {
            // Frames are read only when transforms or flystick matchers are registered.
            if (m_tranforms.Count == 0 && m_flysticks.Count == 0)
            {
                return;
            }
            m_art_read_watch.Start();
            // On a false return, nothing is updated this tick; components keep their last pose and
            // states.
            bool asyncWorked = m_client.client.get_art_frame(ref m_art_frame);
            m_art_read_watch.Stop();
            if (!asyncWorked)
            {
                return;
            }
            for (int i = 0; i < m_art_frame.bodies.Count; ++i)
            {
                int id = m_art_frame.bodies[i].body_id;
                // A pose counts as good only when both rotation and translation quality exceed
                // 0.5.
                bool quality = m_art_frame.bodies[i].data.quality_rot > 0.5 && m_art_frame.bodies[i].data.quality_trans > 0.5;
                UpdateArtTransform(id, m_art_frame.bodies[i].data.position, quality);
            }
            for (int i = 0; i < m_art_frame.model_bodies.Count; ++i)
            {
                int id = m_art_frame.model_bodies[i].body_id;
                bool quality = m_art_frame.model_bodies[i].data.quality_rot > 0.5 && m_art_frame.model_bodies[i].data.quality_trans > 0.5;
                UpdateArtTransform(modelOffset + id, m_art_frame.model_bodies[i].data.position, quality);
            }
            for (int i = 0; i < m_art_frame.flysticks.Count; ++i)
            {
                int id = m_art_frame.flysticks[i].flystick_id;
                bool quality = m_art_frame.flysticks[i].quality > 0.5;
                // The flystick pose goes to transforms under flystickOffset + id whether or not
                // any matcher listens to this id.
                UpdateArtTransform(flystickOffset + id, m_art_frame.flysticks[i].position, quality);
                if (m_flysticks.ContainsKey(id))
                {
                    List<ArtFlystickMatcher> flystickMatchers = m_flysticks[id];
                    int numButtons = m_art_frame.flysticks[i].num_button;
                    var states = m_art_frame.flysticks[i].button;
                    if (m_oldButtons[id].data == null)
                        m_oldButtons[id].data = new XSMList<int>(numButtons);

                    List<ArtFlystickMatcher.ArtFlystickButtonState> newStates = new List<ArtFlystickMatcher.ArtFlystickButtonState>();
                    // 0 then 0 gives Released, 0 then 1 gives Down, 1 then 1 gives Pressed, and
                    // anything else (such as 1 then 0) gives Up. Example: a trigger held for three
                    // frames after rest reads Down, Pressed, Pressed, then Up on release.
                    for (int buttonIDX = 0; buttonIDX < numButtons; ++buttonIDX)
                    {
                        if (states.data[buttonIDX] == 0 && m_oldButtons[id].data[buttonIDX] == 0)
                        {
                            newStates.Add(ArtFlystickMatcher.ArtFlystickButtonState.Released);
                        }
                        else if (states.data[buttonIDX] == 1 && m_oldButtons[id].data[buttonIDX] == 0)
                        {
                            newStates.Add(ArtFlystickMatcher.ArtFlystickButtonState.Down);
                        }
                        else if (states.data[buttonIDX] == 1 && m_oldButtons[id].data[buttonIDX] == 1)
                        {
                            newStates.Add(ArtFlystickMatcher.ArtFlystickButtonState.Pressed);
                        }
                        else
                        {
                            newStates.Add(ArtFlystickMatcher.ArtFlystickButtonState.Up);
                        }
                        // The raw value is saved so the next frame compares against it.
                        m_oldButtons[id].data[buttonIDX] = states.data[buttonIDX];
                    }
                    // Axes missing from the frame read as 0.
                    float joyX = m_art_frame.flysticks[i]?.joystick?.data?.Count > 0 ? (float)m_art_frame.flysticks[i].joystick.data[0] : 0.0f;
                    float joyY = m_art_frame.flysticks[i]?.joystick?.data?.Count > 1 ? (float)m_art_frame.flysticks[i].joystick.data[1] : 0.0f;
                    for (int j = 0; j < flystickMatchers.Count; ++j)
                    {
                        ArtFlystickMatcher afm = flystickMatchers[j];
                        // All matchers of this id receive the same fresh list, replacing whatever
                        // list they held before.
                        afm.buttons = newStates;
                        afm.joystickX = joyX;//update public fields from monobehavior
                        afm.joystickY = joyY;
                    }
                }
            }
            for (int i = 0; i < m_art_frame.hands.Count; ++i)
            {
                int id = m_art_frame.hands[i].hand_id;
                bool quality = m_art_frame.hands[i].quality > 0.5;
                // Hand pose goes to slot 1 of the hand's six slots, and finger j goes to slot j+2.
                // Every finger uses the hand's quality.
                UpdateArtTransform(handOffset + 1 + 6 * (id - 1), m_art_frame.hands[i].position, quality);
                for (int j = 0, finger_count = m_art_frame.hands[i].num_finger; j < finger_count; ++j)
                {
                    UpdateArtTransform(handOffset + 1 + 6 * (id - 1) + j + 1, m_art_frame.hands[i].fingers[j].position, quality);
                }
            }
        }

        void UpdateArtTransform(int id, xde.unity.math.Displacement disp, bool quality)
        {
            if (m_tranforms.ContainsKey(id))
            {
                List<ArtTransform> transforms = m_tranforms[id];
                // Converted once per id into Unity's axis convention; the choice between the two
                // conversions depends on the yUp setting from Initialize.
                xde.unity.math.Displacement new_pos = yUp ? xde.unity.math.YUpDirectToYUpIndirect.Convert(disp) : xde.unity.math.ZUpDirectToYUpIndirect.Convert(disp);
                for (int j = 0; j < transforms.Count; ++j)
                {
                    ArtTransform at = transforms[j];
                    // On poor quality the transform is not moved, so it holds its last good pose.
                    if (quality)
                    {
                        // Relative transforms get the pose as their local pose.
                        if (!at.absolute)
                        {
                            new_pos.ToTransformLocal(at.transform);
                        }
                        else
                        {
                            // Absolute transforms get the pose composed with the base frame's
                            // world pose, or with identity when there is no base frame, and
                            // written as a world pose.
                            xde.unity.math.Displacement baseFrame = at.baseFrame != null ? xde.unity.math.Displacement.FromTransformWorld(at.baseFrame) : xde.unity.math.Displacement.identity;
                            (baseFrame * new_pos).ToTransformWorld(at.transform);
                        }
                    }
                    // Set for every transform, including those left unmoved, so readers can tell
                    // that the pose is stale.
                    at.quality = quality;
                }
            }
        }

    }
}
