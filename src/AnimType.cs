/// <summary>
/// Tween kinds for AnimUI: IN kinds start on enable, OUT kinds on SetDisable.
/// </summary>
public enum AnimType
{
    NONE = 0,
    MOVEIN = 1,
    MOVEOUT = 2,
    SCALEIN = 3,
    SCALEOUT = 4,
    ALPHAIN = 5,
    ALPHAOUT = 6,
    ROTATEIN = 7,
    ROTATEOUT = 8,
    COLORIN = 9,
    COLOROUT = 10,
}
