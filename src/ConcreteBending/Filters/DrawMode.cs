namespace IXRARIX.ConcreteBending.Filters
{
    /// <summary>
    /// What a mouse click or drag in the model view draws or places; NONE and
    /// DRAW_NOTHING are the same selection mode, in which clicks and drags draw nothing.
    /// </summary>
    public enum DrawMode
    {
        NONE,
        DRAW_NOTHING = NONE,
        DRAW_AREAS,
        DRAW_RECTANGLE_BOUNDARY,
        DRAW_CIRCLE_BOUNDARY,
        DRAW_POLYGON_BOUNDARY,
        DRAW_BEAMS,
        DRAW_LINESUPPORTS,
        PLACE_POINTSUPPORTS,
        PLACE_LOADPOINTS,
        DRAW_RECTANGLE_LOAD,
        DRAW_CIRCLE_LOAD,
        DRAW_TUBE_LOAD,
        DRAW_RING_LOAD,
    }
}
