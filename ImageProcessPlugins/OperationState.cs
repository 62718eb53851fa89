namespace ImageProcessPlugins
{
    /// <summary>
    /// States of HY_ScissorForm's selection; Start comes first as the field's default.
    /// </summary>
    public enum OperationState
    {
        Start,
        CreatingRectangle,
        CreatedRectangle,
        MoveRectangle,
        ResizeTop,
        ResizeBottom,
        ResizeLeft,
        ResizeRight,
        ResizeTopLeft,
        ResizeTopRight,
        ResizeLeftBottom,
        ResizeRightBottom,
    }
}
