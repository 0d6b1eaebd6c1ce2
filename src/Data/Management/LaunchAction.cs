namespace IXRARIX.Data.Management {
    // Enum used to mark a program state to exit immediately or not.
    public enum LaunchAction { Normal, Exit };
}
