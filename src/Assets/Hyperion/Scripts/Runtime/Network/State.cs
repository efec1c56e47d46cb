namespace HyperionApi.Network{
    // Result sets SUCCESSFUL and NetworkApi reads SUCCESS: one state under both names.
    public enum State{
        SUCCESSFUL,
        SUCCESS = SUCCESSFUL,
        FAILED
    }
}
