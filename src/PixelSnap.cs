/*
 * Moves the object onto the nearest pixel of a pixel-perfect camera's grid just before that camera
 * draws it, then puts the true position back right after, so the snap changes only what is drawn
 * and never the position game code reads. Start caches the sprite from the SpriteRenderer.
 * OnWillRenderObject saves the real position, works out the snapped offset from the camera in
 * asset pixels, corrects it for odd screen sizes and half-pixel sprite pivots, and writes it.
 * OnRenderObject restores the saved value. Cameras without a PixelPerfectCamera that has retroSnap
 * on leave the object untouched.
 */
using UnityEngine;

/// <summary>
/// Transform will snap to nearest visual pixel grid for any camera it is rendered by.
/// Requires pivot of any sprites to be a multiple of 0.5f.
/// Useful if you have a lot of pixel art with movement and want to get rid of
/// the "wiggle" caused by pixel art not fitting perfectly on any given screen
/// resolution. Tries to closely match the final output of the Pixel Perfect camera,
/// but also supports PPU values from 1-100.
/// 
/// CAVEATS:  Super finnicky. Do not put on the same parent as your camera or SpriteRenderer.
/// Parent/Child relationships seem fine, if messy. Precision with transform.position cannot
/// be 100% guaranteed. For best results, do most object manipulation in LateUpdate.
/// 
/// Do not scale with floats, and do not rotate, as either will get rid of all pixel perfection.
/// Keep scale integer values as much as possible for additional pixel perfect results.
/// </summary>
public class PixelSnap : MonoBehaviour
{
    /// <summary>
    /// Read once in Start, so swapping the SpriteRenderer's sprite later is not picked up; with no
    /// SpriteRenderer it stays null and no pivot correction is applied.
    /// </summary>
    private Sprite sprite;
    /// <summary>
    /// Real position saved before each snap and written back in OnRenderObject; its z is reused for
    /// the snapped position, so snapping only ever changes x and y.
    /// </summary>
    private Vector3 actualPosition;

    //  assigned false in OnRenderObject() once the original position has been restored.
    private bool shouldRestorePosition;

    private void Start()
    {
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            sprite = spriteRenderer.sprite;
        }
        else
        {
            sprite = null;
        }
    }

    //  OnWillRenderObject is called once for every camera that is rendering. Check for pixel perfect camera & snap accordingly.
    private void OnWillRenderObject()
    {
        // Camera.current is only set while a camera is rendering; when it is null the object is
        // drawn where it is.
        Camera renderCamera = Camera.current;
        if (!renderCamera)
        {
            return;
        }

        // Snapping is decided per camera, so in one frame the object can be drawn snapped by one
        // camera and unsnapped by another.
        PixelPerfectCamera pixelPerfectCamera = renderCamera.GetComponent<PixelPerfectCamera>();
        bool shouldSnap = pixelPerfectCamera != null && pixelPerfectCamera.retroSnap;
        if (!shouldSnap)
        {
            return;
        }

        //  We don't want to permanently alter the object's position, so let's nab it before we start
        //  making adjustments. We'll re-assign it in OnRenderObject, which will be called right after
        //  this by Camera.Render().
        shouldRestorePosition = true;
        actualPosition = transform.position;

        //  Find the distance between an object and the camera from perspective of the camera
        float unitsPerPixel = renderCamera.pixelHeight / (2f * renderCamera.orthographicSize); //  PPU on screen
        // unitsPerPixel actually holds screen pixels per world unit: a 720 pixel high view with
        // orthographicSize 5 gives 720 / 10 = 72, so one screen pixel is 1/72 of a unit.
        float screenUnitsPerPixel = 1f / unitsPerPixel;                                        //  Screen Space Pixels 

        //  Reusable vector2 since we need to swap to xy sometimes and a lot of math later
        Vector2 objectToCamera = actualPosition.xy() - renderCamera.transform.position.xy();

        //  Initialize offset vector to 0 if the camera's resolution is even, must correct by 0.5f if it's odd.
        //  IE: 1280/2 = 640, which is an integer, but 720/2 = 360. Since our pivot offsets are a multiple of .5
        //  in most cases, we use a float here instead of an integer result.
        Vector2 cameraOffset = new Vector2();
        // An odd dimension, such as a width of 1279, gives 0.5 here; this value is in screen
        // pixels and is converted to asset pixels before the rounding.
        cameraOffset.x = renderCamera.pixelWidth % 2 == 0 ? 0f : 0.5f;
        cameraOffset.y = renderCamera.pixelHeight % 2 == 0 ? 0f : 0.5f;

        Vector2 pivotToCorrect = new Vector2();         //  Compensates for whole number pivots.
        Vector2 objectPivotOffset = new Vector2();      //  Corrects for fractional pivots.

        //  We can't do this next bit for all sprites, so check for null and just snap transform.position
        //  to screen space pixels if we don't have a sprite assigned.
        if (sprite != null)
        {
            //  A valid pivot must be a multiple of 0.5, and this subtraction allows us to normalize it.
            Vector2 fractionalPivot = sprite.pivot - new Vector2(Mathf.Floor(sprite.pivot.x), Mathf.Floor(sprite.pivot.y));

            //  This is a special case needed to make low PPU sprites render correctly due to the way
            //  Unity's sprite packer works. Until resolution resizes, an object's transform.position will always be
            //  tied to the CENTER of a pixel, even if that position doesn't change the object's rendering.
            //  The packer handles scaled sprites differently, so we need to bypass our corrections here, in addition to
            //  the low PPU correction, which currently causes issues with scaled sprites.
            if (shouldSnap)
            {
                // The pivot's fractional part in sprite pixels, e.g. a pivot of (8.5, 4) gives
                // (0.5, 0); it stays in sprite pixels because the rounding below works on the
                // asset pixel grid.
                objectPivotOffset = fractionalPivot;
            }
            else
            {
                //  This resizes the pivot into a screen pixel equivalent unit, whereas previously it was
                //  in sprite pixel units. This allows us to derive the nearest pixel matching the pivot.
                float pivotOffsetScale = unitsPerPixel / sprite.pixelsPerUnit;
                fractionalPivot *= pivotOffsetScale;

                //  Do the same thing as above to get the fractional component of the pivot.
                objectPivotOffset = fractionalPivot - new Vector2(Mathf.Floor(fractionalPivot.x), Mathf.Floor(fractionalPivot.y));

                //  pivotToCorrect will == whole units or 0f. If it's 0f, use the float. This makes invalid pivot points snap
                //  to the last valid float and should create a more readable result than if the engine just ignored invalid pivot points.
                pivotToCorrect = fractionalPivot - objectPivotOffset;
            }
        }

        //  Special case is shouldSnap = true, which uses PPU size for scaling. Because of this, we need to make sure our addition
        //  of the camera offset and pivot is precisely equal to the expected result. We will end up with some thirty-something
        //  digit of precision unless we do this, though it wouldn't really change the position of the object by more than ~1/10000ths
        //  of a pixel.
        if (shouldSnap)
        {
            // Worked case: assetsPixelsPerUnit 16 with 72 screen pixels per unit gives
            // unitsPerUnit 1/16 and pixelToScreen 4.5, so an odd-screen offset of 0.5 becomes 0.5
            // / 4.5 ≈ 0.11 asset pixels.
            float pixelsPerUnit = pixelPerfectCamera.assetsPixelsPerUnit;
            float unitsPerUnit = 1f / pixelsPerUnit;
            float pixelToScreen = unitsPerPixel / pixelsPerUnit;

            //  Computable precision means no object ever differs from expected result by more than
            //  it actually needs ot be snapped.
            cameraOffset.x /= pixelToScreen;
            cameraOffset.y /= pixelToScreen;

            // Converts the distance to asset pixels, removes the offsets, rounds to a whole pixel
            // and adds the offsets back; with no offsets, 1.03 units × 16 = 16.48 rounds to 16.
            // Mathf.Round sends exact halves to the even integer.
            objectToCamera.x = Mathf.Round(objectToCamera.x / unitsPerUnit - cameraOffset.x - objectPivotOffset.x)
                               + cameraOffset.x + objectPivotOffset.x;
            objectToCamera.y = Mathf.Round(objectToCamera.y / unitsPerUnit - cameraOffset.y - objectPivotOffset.y)
                               + cameraOffset.y + objectPivotOffset.y;
            // Back to world units: 16 × 1/16 = 1.0 unit from the camera.
            objectToCamera.x *= unitsPerUnit;
            objectToCamera.y *= unitsPerUnit;
        }
        else
        {
            //  We get the fractional component from our pivot offset, and subtract it away. This gives us
            //  a grid that is properly offset to correct for sprite pivots, while also snapping to the
            //  screen-space pixel.
            objectToCamera.x = Mathf.Round(objectToCamera.x / screenUnitsPerPixel - cameraOffset.x - objectPivotOffset.x)
                               + cameraOffset.x + objectPivotOffset.x + pivotToCorrect.x;
            objectToCamera.y = Mathf.Round(objectToCamera.y / screenUnitsPerPixel - cameraOffset.y - objectPivotOffset.y)
                               + cameraOffset.y + objectPivotOffset.y + pivotToCorrect.y; ;
            objectToCamera.x *= screenUnitsPerPixel;
            objectToCamera.y *= screenUnitsPerPixel;
        }

        //  We don't know how precise the result of our calculations will be at this point, and we
        //  need to be as precise as possible when setting transform.position.
        Vector2 newPosition = objectToCamera + renderCamera.transform.position.xy();

        // The snapped offset is re-based on the camera position, so the grid follows the camera
        // rather than being fixed in the world.
        transform.position = new Vector3(newPosition.x, newPosition.y, actualPosition.z);
    }

    /// <summary>
    /// Runs after the camera has drawn the object; the flag makes it write back only when
    /// OnWillRenderObject actually moved the object.
    /// </summary>
    private void OnRenderObject()
    {
        if (shouldRestorePosition)
        {
            shouldRestorePosition = false;
            transform.position = actualPosition;
        }
    }
}
