/*
 * Two outcomes only, SUCCESSFUL or FAILED, with nothing in between.
 */
namespace HyperionApi.Network{
    public enum State{
        SUCCESSFUL,
        FAILED
    }
}
