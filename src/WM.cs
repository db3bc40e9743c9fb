namespace Blur
{
    /// <summary>
    /// The window messages the program handles.
    /// </summary>
    public enum WM : uint
    {
        DRAWCLIPBOARD = 0x0308,
        CHANGECBCHAIN = 0x030D,
        HOTKEY = 0x0312
    }
}
