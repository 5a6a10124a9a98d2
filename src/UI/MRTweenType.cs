/*
 * Twelve tween kinds, None 0 through NumberLabel 11; None is the default value.
 */
namespace Telreto.UI
{
    public enum MRTweenType
    {
        None,
        Alpha,
        Color,
        Scale,
        RotationZ,
        RotationY,
        Position,
        FillRadius,
        Progress,
        DoubleProgress,
        LabelText,
        NumberLabel,
    }
}
