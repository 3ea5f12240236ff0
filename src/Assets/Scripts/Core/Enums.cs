namespace ValbeVan
{
    public enum LoopMode
    {
        Loop,
        PlayOnce,
        PingPong
    }

    public enum ToolMode
    {
        Brush,
        Eraser,
        Fill
    }

    /// <summary>
    /// Cast to int for Input.GetMouseButton.
    /// </summary>
    public enum MouseButton
    {
        Left = 0,
        Right = 1
    }

    public enum PanelCorner
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    public enum EasingType
    {
        Linear,
        SineEaseOut,
        SineEaseInOut,
        CubicEaseInOut
    }

    /// <summary>
    /// Kind of a pixel in a LANNOREL source export.
    /// </summary>
    public enum PixelType
    {
        Normal,
        Explosive,
        Invulnerable
    }
}
