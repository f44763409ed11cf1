/*
 * Names two network roles as an enum: PRIMARY and REPLICA.
 */
namespace XdeNetwork {
    public enum NETWORK_MODE { PRIMARY, REPLICA };
}
