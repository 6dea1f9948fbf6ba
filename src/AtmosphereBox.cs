/*
 * Drives a sky effect by tinting and drifting a cloud sprite toward the look of a shared
 * atmosphere mode. Each Update picks a target opacity and gray level for the current mode, moves
 * the stored ratios one fixed step toward them, and then adds the current wind vector to the
 * cloud's position. A coroutine picks a new random wind vector every few seconds. In LIGHTING mode
 * a second coroutine overrides the cloud color for one white flash while the lightning sprite is
 * shown, then sets it black, and the next Update writes the stored ratios back.
 */
using System.Collections;
using UnityEngine;

public class AtmosphereBox : MonoBehaviour
{
    /// <summary>
    /// Per-frame wind limits: X comes from Random.Range(0, 0.004) - 0.002, so it lies in [-0.002,
    /// 0.002); Y lies in [-0.001, 0.001).
    /// </summary>
    const float MAX_SPEED_MOVEMENT_CLOUD = 0.004f;
    const float MAX_SPEED_Y_MOVEMENT_CLOUD = 0.002f;

    
    public bool isLighting;
    public bool isGoingToLighting;
    public bool ratioCloud;
    [SerializeField] float TIME_BETWEEN_ATMOSPHERE_CHANGES = 20;
    [SerializeField] float TIME_BETWEEN_WIND_DIRECTION_CHANGE = 5;
    [SerializeField] Vector2 windDirection = new Vector2(0, 0);
    public GameObject goMainCloud;
    public GameObject goLightnings;
    public GameObject goRaining;
    [SerializeField] float grayRatioPerFrame = 0.0005f;
    [SerializeField] float opacityRatioPerFrame = 0.0005f;
    /// <summary>
    /// Smoothed cloud tint and opacity; only ChangeCloudsTo and SetMainCloud store them, so
    /// lightning flashes never change them.
    /// </summary>
    private float currentGrayRatio;
    private float currentOpacityRatio;
    [SerializeField] float RATIO_WHITE = 1;
    [SerializeField] float RATIO_LOW_GRAY = 0.8f;
    [SerializeField] float RATIO_MEDIUM_GRAY = 0.5f;
    [SerializeField] float RATIO_HARD_GRAY = 0.2f;
    private float RATIO_BLACK = 0;

    [SerializeField] float MAX_FLOAT_X_CLOUD_POSITION = 2;
    [SerializeField] float MAX_FLOAT_Y_CLOUD_POSITION = 1;
    [SerializeField] float MAX_MARGIN_X_LIGHTNING = 1;

    /// <summary>
    /// Static, so the mode is shared by every instance and persists when a new instance starts;
    /// Start applies it again.
    /// </summary>
    private static EnumAtmosphereMode currentMode = EnumAtmosphereMode.CLOUDY_LOW;
    internal static AtmosphereBox Main;

    void Start()
    {
        Main = this;
        goRaining.SetActive(false);
        goLightnings.SetActive(false);
        StartCoroutine(IEChangeWindDirection());
        // Goes through SetAtmosphere so that a LIGHTING mode already stored starts the flash
        // coroutine.
        SetAtmosphere((int)currentMode);
    }
    /// <summary>
    /// Unlike SetGlobalAtmosphere, this also starts IELightningEffects when the mode is LIGHTING.
    /// </summary>
    public void SetAtmosphere(int atmo)
    {
        currentMode = (EnumAtmosphereMode)atmo;
        if (currentMode == EnumAtmosphereMode.LIGHTING)
        {
            StartCoroutine(IELightningEffects());
        }
    }

    IEnumerator IELightningEffects()
    {
        yield return new WaitForSeconds(1f);
        // The loop ends at its next check once the mode is no longer LIGHTING, so the flashes stop
        // by themselves.
        while (currentMode == EnumAtmosphereMode.LIGHTING)
        {
            SetInstantTempMainCloud(RATIO_WHITE, currentOpacityRatio);
            goLightnings.SetActive(true);
            // Each coordinate is Random.Range(0, margin) - margin/2; with margin 1 that is [-0.5,
            // 0.5) around the origin.
            goLightnings.transform.position = new Vector2(
                0 + Random.Range(0, MAX_MARGIN_X_LIGHTNING) - MAX_MARGIN_X_LIGHTNING / 2,
                0 + Random.Range(0, MAX_MARGIN_X_LIGHTNING) - MAX_MARGIN_X_LIGHTNING / 2);
            // Flipping on every flash makes consecutive bolts face opposite ways.
            goLightnings.GetComponent<SpriteRenderer>().flipX = !goLightnings.GetComponent<SpriteRenderer>().flipX;
            yield return new WaitForSeconds(0.05f);
            // The black tint lasts only until the next Update, which calls SetMainCloud and writes
            // the stored ratios back.
            SetInstantTempMainCloud(RATIO_BLACK, currentOpacityRatio);
            goLightnings.SetActive(false);
            yield return new WaitForSeconds(Random.Range(0.2f, 3f));


        }
    }
    IEnumerator IEChangeWindDirection()
    {
        while (true)
        {
            yield return new WaitForSeconds(TIME_BETWEEN_WIND_DIRECTION_CHANGE);

            windDirection = new Vector2(
                            Random.Range(0, MAX_SPEED_MOVEMENT_CLOUD) - MAX_SPEED_Y_MOVEMENT_CLOUD,  // X
                            Random.Range(0, MAX_SPEED_Y_MOVEMENT_CLOUD) - 0.001f);  // Y
        }
    }

    internal static void SetGlobalAtmosphere(EnumAtmosphereMode atmosphere)
    {
        // Sets the mode only and does not start the lightning coroutine.
        currentMode = atmosphere;
    }

    void Update()
    {
        // Each mode maps to a target opacity and gray level; for example, SUNNY fades the cloud to
        // fully transparent white, and LIGHTING to opaque black.
        switch (currentMode)
        {
            case EnumAtmosphereMode.CLOUDY_LOW:
                ChangeCloudsTo(0.5f, RATIO_LOW_GRAY);
                break;
            case EnumAtmosphereMode.CLOUDY_MEDIUM:
                ChangeCloudsTo(0.8f, RATIO_MEDIUM_GRAY);
                break;
            case EnumAtmosphereMode.CLOUDY_HIGH:
                ChangeCloudsTo(0.9f, RATIO_HARD_GRAY);
                break;
            case EnumAtmosphereMode.HARDCLOUDY:
                ChangeCloudsTo(0.9f, RATIO_BLACK);
                break;
            case EnumAtmosphereMode.LIGHTING:
                ChangeCloudsTo(1, RATIO_BLACK);
                break;
            case EnumAtmosphereMode.SUNNY:
                ChangeCloudsTo(0, RATIO_WHITE);
                break;
            case EnumAtmosphereMode.SMOKING:
                ChangeCloudsTo(0.5f, RATIO_WHITE);
                break;
        }

        #region Clouds Movement

        Vector2 cloudNewPosition = goMainCloud.transform.position;

        // The wind vector is added every frame, so drift speed depends on the frame rate.
        float x = cloudNewPosition.x + windDirection.x;
        float y = cloudNewPosition.y + windDirection.y;

        // Clamping keeps the cloud within ±2 on X and ±1 on Y by default; wind pushing past the
        // edge holds it there.
        x = Mathf.Clamp(x, -MAX_FLOAT_X_CLOUD_POSITION, MAX_FLOAT_X_CLOUD_POSITION);
        y = Mathf.Clamp(y, -MAX_FLOAT_Y_CLOUD_POSITION, MAX_FLOAT_Y_CLOUD_POSITION);

        goMainCloud.transform.position = new Vector2(x, y);
        #endregion
    }
    /// <summary>
    /// Moves each ratio one fixed step toward its target and snaps to the target once the gap is
    /// smaller than a step, so it never overshoots; for example, opacity from 0 to 0.5 at 0.0005
    /// per frame takes 1000 frames.
    /// </summary>
    private void ChangeCloudsTo(float targetOpacity, float targetGray)
    {
        // Porcentajes suavizados por cada frame para las nubes
        if (System.Math.Abs(this.currentOpacityRatio - targetOpacity) < this.opacityRatioPerFrame)
        {
            this.currentOpacityRatio = targetOpacity;
        }
        else if (this.currentOpacityRatio < targetOpacity)
        {
            this.currentOpacityRatio += this.opacityRatioPerFrame;
        }
        else
        {
            this.currentOpacityRatio -= this.opacityRatioPerFrame;
        }

        if (System.Math.Abs(this.currentGrayRatio - targetGray) < this.grayRatioPerFrame)
        {
            this.currentGrayRatio = targetGray;
        }
        else if (this.currentGrayRatio < targetGray)
        {
            this.currentGrayRatio += this.grayRatioPerFrame;
        }
        else
        {
            this.currentGrayRatio -= this.grayRatioPerFrame;
        }

        SetMainCloud(this.currentGrayRatio, this.currentOpacityRatio);
    }
    /// <summary>
    /// Stores the ratios as the persistent cloud state before applying them.
    /// </summary>
    void SetMainCloud(float ratioGray, float ratioOpacity)
    {
        currentGrayRatio = ratioGray;
        currentOpacityRatio = ratioOpacity;
        SetInstantTempMainCloud(currentGrayRatio, currentOpacityRatio);
    }

    /// <summary>
    /// Applies gray to all three color channels and opacity to alpha without storing them, so it is
    /// used for temporary flashes.
    /// </summary>
    void SetInstantTempMainCloud(float ratioGray, float ratioOpacity)
    {
        var color = goMainCloud.GetComponent<SpriteRenderer>().color;
        color.a = ratioOpacity;
        color.r = ratioGray;
        color.g = ratioGray;
        color.b = ratioGray;
        goMainCloud.GetComponent<SpriteRenderer>().color = color;
    }
}
