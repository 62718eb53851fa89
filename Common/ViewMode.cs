/*
 * Zoom modes for View; an unset ViewMode field is BestFit (0).
 */
namespace Common {
    public enum ViewMode {
        BestFit = 0,
        OriginalSize = 1,
        CustomZoomFactor = 2,
    }
}
