/*
 * Holds the serializable settings of an additional camera (display mode and type, field of view,
 * preview rectangle, selected display and screen entity), which AdditionalCameraHandler copies
 * onto the camera. Clone builds a fresh instance with the same Feature and then runs Copy, so
 * cloning and copying move the same ten fields.
 */
using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// CameraBehaviour is a Behaviour that stores values pertaining of an AdditionalCamera.
    /// </summary>
    [System.Serializable]
    public class CameraBehaviour : Behaviour
    {
        [BinaryField(0)] public AdditionalCamera.DisplayMode Mode;
        [BinaryField(1)] public AdditionalCamera.DisplayType Type;

        [BinaryField(2)] public float Fov;
        [BinaryField(3)] public int scenePart;
        
        /// <summary>
        /// width, height, left and top stay 0 until set; the handler's UpdateDisplay writes them
        /// together with DisplaySelected.
        /// </summary>
        [BinaryField(4)] public int width;
        [BinaryField(5)] public int height;
        [BinaryField(6)] public int left;
        [BinaryField(7)] public int top;
        [BinaryField(8)] public int DisplaySelected;
        [BinaryField(9)] public int ScreenEntityId;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CameraBehaviour(Feature p_feature) : base(p_feature)
        {
            Mode = AdditionalCamera.DisplayMode.MONO;
            Type = AdditionalCamera.DisplayType.VIRTUAL;
            Fov = 60;
            // -1 marks no scene part; the handler's constructor only remaps scenePart when it
            // differs from -1 while ScreenEntityId is still -1.
            scenePart = -1;
            DisplaySelected = 1;
            // -1 means no screen entity: the handler then sets the camera's Preview to null
            // instead of looking up an entity.
            ScreenEntityId = -1;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public CameraBehaviour(CameraBehaviour p_behaviour) : base(p_behaviour)
        {
            Mode = p_behaviour.Mode;
            Type = p_behaviour.Type;
            Fov = p_behaviour.Fov;
            scenePart = p_behaviour.scenePart;
            width = p_behaviour.width;
            height = p_behaviour.height;
            left = p_behaviour.left;
            top = p_behaviour.top;
            DisplaySelected = p_behaviour.DisplaySelected; 
            ScreenEntityId = p_behaviour.ScreenEntityId;
        }

        /// <summary>
        /// Copies the content of given CameraBehaviour.
        /// </summary>
        public override void Copy(Behaviour p_behaviour)
        {
            // A null argument or any other Behaviour subtype leaves every field unchanged.
            if (p_behaviour is not CameraBehaviour cameraBehaviour)
                return;

            Mode = cameraBehaviour.Mode;
            Type = cameraBehaviour.Type;
            Fov = cameraBehaviour.Fov;
            scenePart = cameraBehaviour.scenePart;
            width = cameraBehaviour.width;
            height = cameraBehaviour.height;
            left = cameraBehaviour.left;
            top = cameraBehaviour.top;
            DisplaySelected = cameraBehaviour.DisplaySelected;
            ScreenEntityId = cameraBehaviour.ScreenEntityId;
        }

        /// <summary>
        /// Clones the CameraBehaviour.
        /// </summary>
        /// <returns>The clone</returns>
        public override Behaviour Clone()
        {
            // The new instance starts with the constructor defaults, which Copy then overwrites
            // field by field.
            CameraBehaviour result = new CameraBehaviour(Feature);

            result.Copy(this);

            return result;
        }
    }
}
