/*
 * Keeps the main camera inside the map area. Calibrate derives the allowed centre range from the
 * orthographic size and the screen aspect. Update recalibrates whenever the pixel size or zoom
 * changes, and LateUpdate hard-clamps the position every frame. ForceClampCameraPosition lets
 * callers recalibrate and clamp at once, optionally easing toward the limit. When edge peek is
 * enabled, the vertical limits are widened by the letterbox slack.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// An order of 200 runs this component's Update and LateUpdate after scripts at the default order
/// 0, so the clamp sees their camera moves.
/// </summary>
[DefaultExecutionOrder(200)]

public class Camera2DMaxAreaView : MonoBehaviour
{
    float mapX = CommonSettings.MAP_X_SIZE_FLOAT;
    float mapY = CommonSettings.MAP_Y_SIZE_FLOAT;
    private float minX, maxX, minY, maxY;
    private int camWidth, camHeight;
    /// <summary>
    /// Starts at 0, so the first Update normally detects a change, recalibrates and caches the
    /// current size.
    /// </summary>
    private float prevSize;

    //Background movement ratio
    float RATIO_X_MOVEMENT_PARALIX = .06f;
    float RATIO_Y_MOVEMENT_PARALIX = .05f;

    /// <summary>
    /// Reference map size in pixels. Scaled by unitsPerPixel, it is compared with the native asset
    /// resolution to decide whether to centre an axis.
    /// </summary>
    float maxPixelWidthMap = 1920f;
    float maxPixelHeightMap = 1080f;

    void Start()
    {
        this.camWidth = Camera.main.pixelWidth;
        this.camHeight = Camera.main.pixelHeight;
        Debug.Log($"Camera resolution: {this.camWidth}x{this.camHeight}");
        Calibrate();
    }

    /// <summary>
    /// Calibrates the values of the Camera2DMaxView used to limit the camera movement. Should be called everytime the scenery zoom changes.
    /// </summary>
    public void Calibrate()
    {
        float cameraZoomOrthoGraphOnYAxis = Camera.main.orthographicSize;

        //Calulation for cameraZoom orthographicSize : cameraWidth = cameraOrthographicZoom * Screen.width/Screen.height
        float cameraWidthXRangeFromCenter = cameraZoomOrthoGraphOnYAxis * Screen.width / Screen.height;

        // Handle horizontal camera limitation
        minX = cameraWidthXRangeFromCenter - mapX / 2;
        maxX = mapX / 2 - cameraWidthXRangeFromCenter;

        this.minY = cameraZoomOrthoGraphOnYAxis - mapY / 2;
        this.maxY = mapY / 2 - cameraZoomOrthoGraphOnYAxis;
    }

    /// <summary>
    /// Clamps the camera position based on the defined limitation. Delta of movement can make the camera change substancially, you can active smooth deplacement to soften the effect.
    /// </summary>
    public void ForceClampCameraPosition(bool smoothClamp = true)
    {
        Calibrate();
        if (smoothClamp)
            ClampCameraPositionSmooth();
        else
            ClampCameraPosition();
    }

    /// <summary>
    /// Returns 0 when edge peek is off; EnsureLoaded makes sure the setting has been read first.
    /// </summary>
    private float GetYSlack()
    {
        GameSettings.EnsureLoaded();
        if (!GameSettings.AllowEdgePeek)
            return 0f;
        return Camera2DFollowCustom.GetLetterboxYSlack(Camera.main);
    }

    private void ClampCameraPosition()
    {
        float PIXELS_PER_UNITY = 100; // This needs to change according to the zoom level
        float unitsPerPixel = GetComponent<PixelPerfectCamera>().assetsPixelsPerUnit / PIXELS_PER_UNITY;
        float slackY = GetYSlack();

        Vector3 pos = transform.position;
        // When the scaled reference width is smaller than the native resolution, the camera is
        // centred horizontally at x = 0.
        if (this.maxPixelWidthMap * unitsPerPixel < GetComponent<PixelPerfectCamera>().nativeAssetResolution.x)
        {
            pos.x = 0f;
        }
        else
        {
            pos.x = Mathf.Clamp(pos.x, minX, maxX);
        }

        if ((this.maxPixelHeightMap * unitsPerPixel) < GetComponent<PixelPerfectCamera>().nativeAssetResolution.y)
        {
            // In the same case vertically, y may move only within the letterbox slack around the
            // centre.
            pos.y = Mathf.Clamp(pos.y, -slackY, slackY);
        }
        else
        {
            pos.y = Mathf.Clamp(pos.y, this.minY - slackY, this.maxY + slackY);
        }

        transform.position = pos;
    }

    private void ClampCameraPositionSmooth()
    {
        float PIXELS_PER_UNITY = 100; // This needs to change according to the zoom level
        float unitsPerPixel = GetComponent<PixelPerfectCamera>().assetsPixelsPerUnit / PIXELS_PER_UNITY;
        float slackY = GetYSlack();

        Vector3 currentPos = transform.position;
        Vector3 targetPos = currentPos;

        if ((this.maxPixelWidthMap * unitsPerPixel) < GetComponent<PixelPerfectCamera>().nativeAssetResolution.x)
        {
            targetPos.x = 0f;
        }
        else
        {
            float clampedX = Mathf.Clamp(currentPos.x, minX, maxX);
            if (currentPos.x < minX || currentPos.x > maxX)
            {
                float distance = currentPos.x < minX ? (minX - currentPos.x) : (currentPos.x - maxX);
                // Within 0.1 units of the limit the camera moves 90% of the way back, otherwise
                // 60%. For example, x = 3 with maxX = 2 gives distance 1, ratio 0.6 and x = 2.4.
                float lerpRatio = distance < 0.1f ? 0.9f : 0.6f;
                targetPos.x = Mathf.Lerp(currentPos.x, clampedX, lerpRatio);
            }
            else
            {
                targetPos.x = currentPos.x;
            }
        }

        float minClampY;
        float maxClampY;
        if ((this.maxPixelHeightMap * unitsPerPixel) < GetComponent<PixelPerfectCamera>().nativeAssetResolution.y)
        {
            minClampY = -slackY;
            maxClampY = slackY;
        }
        else
        {
            minClampY = this.minY - slackY;
            maxClampY = this.maxY + slackY;
        }

        // Same easing as for x, using the y limits chosen above.
        float clampedY = Mathf.Clamp(currentPos.y, minClampY, maxClampY);
        if (currentPos.y < minClampY || currentPos.y > maxClampY)
        {
            float distance = currentPos.y < minClampY ? (minClampY - currentPos.y) : (currentPos.y - maxClampY);
            float lerpRatio = distance < 0.1f ? 0.9f : 0.6f;
            targetPos.y = Mathf.Lerp(currentPos.y, clampedY, lerpRatio);
        }
        else
        {
            targetPos.y = currentPos.y;
        }

        transform.position = targetPos;
    }

    void Update()
    {
        // Recalibrates only when the resolution or zoom actually changed, then caches the new
        // values for the next comparison.
        if (this.camWidth != Camera.main.pixelWidth ||
            this.camHeight != Camera.main.pixelHeight ||
            this.prevSize != Camera.main.orthographicSize)
        {
            this.Calibrate();
            this.camWidth = Camera.main.pixelWidth;
            this.camHeight = Camera.main.pixelHeight;
            this.prevSize = Camera.main.orthographicSize;
        }

        // The tag is looked up every frame; when no background exists, this step is skipped.
        GameObject background = GameObject.FindGameObjectWithTag("Background");
        if (background != null)
        {
            Vector2 cameraPos = this.transform.position;
            Vector2 backgroundPos = background.transform.position;
            float facteurX = backgroundPos.x - cameraPos.x;
            float facteurY = backgroundPos.y + cameraPos.y;

            background.transform.position = new Vector2(facteurX * RATIO_X_MOVEMENT_PARALIX, facteurY * RATIO_Y_MOVEMENT_PARALIX);
        }
    }

    void LateUpdate()
    {
        // Hard clamp after all Update movement this frame, using the limits last computed by
        // Calibrate.
        ClampCameraPosition();
    }
}
