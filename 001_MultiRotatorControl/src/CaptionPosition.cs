/*
 * Places a caption before, after, or beside each rotated image.
 */
namespace MultiRotatorControl
{
    public enum CaptionPosition {
        Top = 0,
        Bottom = 1,
        Left = 2,
        Right = 3
    }

}
