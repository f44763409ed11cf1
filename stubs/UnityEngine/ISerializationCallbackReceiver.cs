// Stand-in for the Unity engine: ISerializationCallbackReceiver, told before and after (de)serialization.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
