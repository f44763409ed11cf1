using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>Picks a colour on the screen: ColorChanged follows the pointer until the pick ends.</summary>
    public interface IEyeDropper
    {
        delegate void EyeDropperHandler(Color p_color);

        event System.Action PickStarted;
        event EyeDropperHandler ColorChanged;
        event System.Action PickEnded;
        event System.Action PickCanceled;

        void StartPicking();
        void StopPicking();
        void CancelPicking();
    }

    /// <summary>A dialog content that edits a colour.</summary>
    public interface IColorDialog
    {
        event System.Action<Color> ColorChanged;
        void Init(Color p_color, bool p_useAlpha);
    }
}
