/*
 * Maps a rectangle given as fractions of a camera's view onto world-space corners at z = 0, then
 * scales those corners to other depths so a Canvas can be sized and placed over that region. The
 * constructor builds the z = 0 rectangle once from the camera's size in world units, which it gets
 * from CameraUtil. CalcCameraRectAtZ and ApplyToCanvas reuse that stored rectangle but read the
 * camera's z position on each call.
 */
using UnityEngine;

namespace Quavinix
{
public class RectTransformUtil
{
/// <summary>
/// The x and y of baseRect are fractions of the view, with 0.5 at the centre. Width and height are
/// fractions too, unless the matching flag says they are pixels. The result is stored in _camRectZ0
/// and never recomputed, so a resized camera needs a new instance.
/// </summary>
public RectTransformUtil(Camera camera, Rect baseRect, bool widthUsesPixels, bool heightUsesPixel)
{
    ViewCam          = camera;
    UnitRect         = baseRect;
    WidthUsesPixels  = widthUsesPixels;
    HeightUsesPixels = heightUsesPixel;

    float camWidth  = CameraUtil.CameraWidthInUnits(camera);
    float camHeight = CameraUtil.CameraHeightInUnits(camera);

    // NOTE: This assumes that the camera is at world origin
    //       Converts unit rect to camera rect
    float camRectLeft = (UnitRect.x - 0.5f) * camWidth;
    // Both origins shift by 0.5, so a value of 0 lands on the left or lower edge of the view; e.g.
    // x = 0.25 with a view 20 units wide gives (0.25 - 0.5) * 20 = -5.
    float camRectTop  = (UnitRect.y - 0.5f) * camHeight;

    // Pixel sizes become fractions of the camera's pixel size; e.g. 480 px on a 1920 px camera
    // gives 0.25, which spans 0.25 * 20 = 5 units below.
    float rectWidth = widthUsesPixels
        ? (UnitRect.width  / (float)ViewCam.pixelWidth)
        : (UnitRect.width);

    float rectHeight = heightUsesPixel
        ? (UnitRect.height / (float)ViewCam.pixelHeight)
        : (UnitRect.height);
    
    float camRectRight  = camRectLeft + (rectWidth  * camWidth);
    float camRectBottom = camRectTop  + (rectHeight * camHeight);

    _camRectZ0.LowerLeft  = new Vector3(camRectLeft, camRectTop, 0f);
    _camRectZ0.UpperRight = new Vector3(camRectRight, camRectBottom, 0f);
}

/// <summary>
/// An axis-aligned world rectangle held as two corners; the derived centre and size assume
/// LowerLeft holds the smaller x and y, otherwise Width or Height come out negative.
/// </summary>
public struct CoordRect
{
    public Vector3 LowerLeft;
    public Vector3 UpperRight;

    public float CenterX
    {
        get
        {
            return (LowerLeft.x + UpperRight.x) / 2f;
        }
    }

    public float CenterY
    {
        get
        {
            return (LowerLeft.y + UpperRight.y) / 2f;
        }
    }

    public float Width
    {
        get
        {
            return UpperRight.x - LowerLeft.x;
        }
    }

    public float Height
    {
        get
        {
            return UpperRight.y - LowerLeft.y;
        }
    }
}

public Rect        UnitRect         { get; private set; }
public bool        WidthUsesPixels  { get; private set; }
public bool        HeightUsesPixels { get; private set; }
public Camera      ViewCam          { get; private set; }
/// <summary>
/// Read from the camera on every call, unlike CameraRect, which is fixed at construction.
/// </summary>
public float       Aspect { get
{
    return (float)ViewCam.pixelWidth / (float)ViewCam.pixelHeight;
} }
public CoordRect   CameraRect{ get
{
    return _camRectZ0;
} }
private CoordRect _camRectZ0 = new CoordRect();

/// <summary>
/// Scales the z = 0 corners about the view centre by the ratio of distances from the camera; e.g. a
/// camera at z = -10 and z = 10 give par = (-10 - 10) / -10 = 2, so every corner doubles, and z = 0
/// gives 1. The camera's z must be nonzero because it is the divisor.
/// </summary>
public CoordRect CalcCameraRectAtZ(float z)
{
    var camZ = ViewCam.transform.position.z;
    float par = (camZ - z) / camZ;
    var rect = new CoordRect();

    rect.LowerLeft.x  = _camRectZ0.LowerLeft.x  * par;
    rect.LowerLeft.y  = _camRectZ0.LowerLeft.y  * par;
    rect.LowerLeft.z  = z;
    rect.UpperRight.x = _camRectZ0.UpperRight.x * par;
    rect.UpperRight.y = _camRectZ0.UpperRight.y * par;
    rect.UpperRight.z = z;

    return rect;
}

/// <summary>
/// Sets the canvas size to the projected width and height and centres it on that rectangle; e.g.
/// corners (-5, -3) and (5, 3) give a sizeDelta of 10 x 6 at (0, 0, z).
/// </summary>
public void ApplyToCanvas(Canvas canvas, float z)
{
    var rect         = CalcCameraRectAtZ(z);
    var rectTransform = canvas.GetComponent<RectTransform>();
    rectTransform.sizeDelta = new Vector2(rect.Width, rect.Height);
    rectTransform.position  = new Vector3(rect.CenterX, rect.CenterY, z);
}

/// <summary>
/// Places a Quad primitive at the given world point, scaled by sx and sy, and keeps no reference to
/// it.
/// </summary>
private void AddQuad(float x, float y, float z, float sx, float sy)
{
    var cube = GameObject.CreatePrimitive(PrimitiveType.Quad);
    cube.transform.position   = new Vector3(x, y, z);
    cube.transform.localScale = new Vector3(sx, sy, 1f);
}
}
}
