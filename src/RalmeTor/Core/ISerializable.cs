namespace RalmeTor.Core
{
    /// <summary>
    /// Interface for receiving the state serialized from xde.client side.
    /// </summary>
    public interface IXdeStateLoader
    {
        /// <summary>
        /// Apply a state object.
        /// </summary>
        /// <param name="o">The state to apply</param>
        /// <param name="apply_velocity">Flag to see if the velocity has to be changed</param>
        /// <returns>if the state is been applied correclty</returns>
        bool ApplyState(object o, bool apply_velocity);
        /// <summary>
        /// Apply a serialized state.
        /// </summary>
        /// <param name="src">Buffer of the serialized state</param>
        /// <param name="offset">reading start position of the buffer</param>
        /// <param name="apply_velocity">Flag to see if the velocity has to be changed</param>
        int ApplySerializedState(byte[] src, int offset, bool apply_velocity);
    }

    /// <summary>
    /// Interface for sending the state serialized to xde.client side.
    /// </summary>
    public interface IXdeStateSaver : IXdeStateLoader
    {
        /// <returns> Serialize the state to xde.client side.</returns> 
        byte[] SaveState();
        /// <param name="src">Buffer of the serialized state</param>
        /// <param name="offset">reading start position of the buffer</param>
        /// <param name="apply_velocity">Flag to see if the velocity has to be changed</param>
        int ApplySerializedUnityState(byte[] src, int offset, bool apply_velocity);
    }
}
