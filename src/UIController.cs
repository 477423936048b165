/*
 * Drives the viewer's user interface and keeps two running copies of it in step by exchanging
 * short text commands through the inter-process communicator. One copy, with isLKG false, shows
 * the panels, sliders and dropdowns, applies each change locally and sends it as a command such as
 * "SetLightIntensity:2". The other copy, with isLKG true, shows no controls and only reacts to
 * incoming commands such as "PlayPause" or "TryReloadCalibration". Both copies read the current
 * model's animation each frame from the model loader. The first display check runs at start-up,
 * and its found or not-found message is sent to the other copy, which updates its connection
 * panel.
 */
using LookingGlass;
using Sentry;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class UIController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is only usable once this component has woken; if several exist, the
    /// last one to wake is kept.
    /// </summary>
    public static UIController instance;

    public GameObject importFailedScreen;
    public TMP_Dropdown modelsDropdown;

    public TMP_Text lightIntensityNumber;
    public Slider lightIntensitySlider;
    public InterProcessCommunicator ipc;

    private bool isCursorOverUI;

    public GameObject modelEnvironmentPanel;
    public GameObject animationPanel;
    public GameObject unableToConnectPanel;

    public Button importButton;

    public bool isLKG;
    public HologramCamera hologramCamera;

    public Slider animationTimeline;
    public TMP_Text animationCurrentTime;
    public TMP_Text animationTotalTime;

    public Toggle setAsDefaultModelToggle;
    public TMP_Text importFailedReasonText;

    public TMP_Dropdown backgroundDropdown;

    public MV_LoadModel mvl;

    public Animation currentAnimation;
    public bool isPaused = false;

    public Sprite playIcon;
    public Sprite pauseIcon;

    public Button playPauseButton;

    public MV_Environment environment;

    public GameObject loadingPanel;
    public GameObject loadingLkgText;
    public GameObject loadingModelText;
    public GameObject loadingSpinner;

    /// <summary>
    /// Degrees the spinner turns on each Update call while the loading panel is visible, so its
    /// speed follows the frame rate.
    /// </summary>
    public float rotationAmount;
    public GameObject errorWindow;

    public TMP_Text errorMessageText;

    public GameObject optOutPanel;

    public enum LoadStatus
    {
        LKGVIEW,
        MODEL,
        NONE
    }

    public AnalyticsManager analyticsManager;

    public GameObject loadModelFailedScreen;
    public TMP_Text loadModelFailedReasonText;

    public Slider zBackgroundSlider;
    public TMP_Text zSliderNumber;


    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // The message handler is attached before the display check starts, so replies that arrive
        // while that check awaits calibrations are handled.
        if (ipc != null)
        {
            ipc.OnMessageReceived += MessageReceived;
        }

        CheckForLKGDisplay();

        // Only the control copy starts with import disabled and the loading panel showing; both
        // stay that way until "LKGWindowLoaded" arrives.
        if (!isLKG)
        {
            importFailedScreen.SetActive(false);
            ToggleModelAndEnvironmentPanel(false);
            ToggleAnimationPanel(false);
            MatchLightingTextToSlider();
            MatchZDepthTextToSlider();
            // Applies the dropdown's starting background locally and sends it across, so both
            // copies begin with the same background.
            BackgroundOnValueChanged();
            ToggleImportButton(false);
            ToggleLoadingPanel(LoadStatus.LKGVIEW);
        }
    }
    private void Update()
    {
        // Runs in both roles because it is what finds currentAnimation, which play and pause
        // depend on; it also resets the shown time to 00:00, which the time update that follows
        // then overwrites.
        SetUpTotalAnimationTimeline();
        if (!isLKG)
        {
            UpdateCurrentAnimationTime();
            UpdateCurrentAnimationTime();

            if (loadingPanel.activeSelf == true)
            {
                loadingSpinner.transform.Rotate(0, 0, -rotationAmount);
            }
        }
    }
    public void ImportFailedScreen(bool val)
    {
        importFailedScreen.gameObject.SetActive(val);

    }
    /// <summary>
    /// Hides any loading panel first so the failure message is not left behind the spinner.
    /// </summary>
    public void OpenFailedScreen(bool val, string content = "")
    {
        ToggleLoadingPanel(LoadStatus.NONE);
        loadModelFailedScreen.gameObject.SetActive(val);
        loadModelFailedReasonText.text = content;
    }

    private void MatchLightingTextToSlider()
    {
        lightIntensityNumber.text = lightIntensitySlider.value.ToString();

    }
    private void MatchZDepthTextToSlider()
    {
        zSliderNumber.text = zBackgroundSlider.value.ToString();
    }

    public void ChangeSpotlightIntensity()
    {
        if (ipc != null)
        {
            // Maps the lighting value to 0 to 5f instead of using actual 0 to 100f value
            float value = MapValue(lightIntensitySlider.value, 0f, 100f, 0f, 5f);

            string sceneLightingString = "SetLightIntensity:" + value;
            ipc.SendData(sceneLightingString);

            if (environment != null)
            {
                environment.SetLightIntensity(value);
            }

        }

        MatchLightingTextToSlider();
    }
    /// <summary>
    /// Linear rescale from one range to another, with no clamping; values outside the source range
    /// map outside the target range.
    /// </summary>
    private float MapValue(float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        return (value - fromMin) * (toMax - toMin) / (fromMax - fromMin) + toMin;
    }

    public void ToggleImportButton(bool value)
    {
        importButton.interactable = value;
    }
    public void ToggleModelAndEnvironmentPanel(bool value)
    {
        modelEnvironmentPanel.SetActive(value);
    }
    public void ToggleAnimationPanel(bool value)
    {
        animationPanel.gameObject.SetActive(value);
    }

    public void MessageReceived(string message)
    {
        // These checks are independent ifs, so one message can match several branches; each is
        // compared with the exact string.
        if (message == "LKGWindowLoaded")
        {
            ToggleImportButton(true);
            ToggleLoadingPanel(LoadStatus.NONE);
            OptOutWindowHandling();
        }

        if (message == "LKGDisplayFound")
        {
            ToggleUnableToConnectPanel(false);
        }
        else if (message == "LKGDisplayNotFound")
        {
            ToggleUnableToConnectPanel(true);
        }

        // Only the display copy reconnects, so the control copy's own check is not repeated when
        // it receives its own command name.
        if (isLKG && hologramCamera != null)
        {
            if (message == "TryReloadCalibration")
            {
                TryToConnectToLKGDisplay();
            }
        }

        if (isLKG)
        {
            // The display copy applies play or pause without sending anything back, which stops
            // the command from bouncing between the two copies.
            if (message == "PlayPause")
            {
                PlayPauseAnimation();
            }
        }
    }

    /// <summary>
    /// async void: callers cannot await it, and the display check runs only after the reconnect
    /// finishes.
    /// </summary>
    public async void TryToConnectToLKGDisplay()
    {
        await LKGDisplaySystem.Reconnect();
        CheckForLKGDisplay();
    }

    public async void CheckForLKGDisplay()
    {
        // Waiting here stops LKGDisplayCount from being read while calibrations are still loading.
        if (LKGDisplaySystem.IsLoading)
        {
            await LKGDisplaySystem.WaitForCalibrations();
        }

        // Check for LKG display
        if (LKGDisplaySystem.LKGDisplayCount > 0)
        {
            ipc.SendData("LKGDisplayFound");
            ToggleUnableToConnectPanel(false);
        }
        else
        {
            ipc.SendData("LKGDisplayNotFound");
            ToggleUnableToConnectPanel(true);
            // The loading panel is hidden so the unable-to-connect panel is not covered.
            ToggleLoadingPanel(LoadStatus.NONE);
        }
    }

    public void ToggleUnableToConnectPanel(bool value)
    {
        unableToConnectPanel.SetActive(value);
    }

    public void OpenTroubleShootingGuide()
    {
        Application.OpenURL("http://www.vendor.example/mv-no-lkg");
    }

    public void TryReloadCalibrationButton()
    {
        // Asks the other copy to reconnect, then repeats the local check, which sends a fresh
        // found or not-found message.
        ipc.SendData("TryReloadCalibration");
        CheckForLKGDisplay();
    }


    public void SetUpTotalAnimationTimeline()
    {
        if (mvl.modelHolder.childCount > 0)
        {
            // Requires mvl.currentModel to be a valid child index of modelHolder; the animation is
            // taken from that child.
            GameObject modelParent = mvl.modelHolder.GetChild(mvl.currentModel).gameObject;
            currentAnimation = modelParent.GetComponent<Animation>();

            if (!isLKG && currentAnimation != null && currentAnimation.clip != null)
            {
                animationTotalTime.text = FormatClipTime(currentAnimation.clip.length, true);
                // The timeline is measured in seconds, so the slider's maximum is the clip length.
                animationTimeline.maxValue = currentAnimation.clip.length;
                animationCurrentTime.text = FormatClipTime(0, false);
            }
        }
    }
    public void UpdateCurrentAnimationTime()
    {
        if (currentAnimation != null && currentAnimation.clip != null)
        {
            AnimationState state = currentAnimation[currentAnimation.clip.name];

            float newTime;
            // A zero-length clip is shown as time 0 rather than being used as the divisor of the
            // modulo.
            if (currentAnimation.clip.length == 0)
            {
                newTime = 0;
            }
            else
            {
                // Wraps looping playback into one cycle; for example a state time of 7.5 with a
                // 3-second clip gives 1.5.
                newTime = state.time % currentAnimation.clip.length;
            }

            animationCurrentTime.text = FormatClipTime(newTime, false);
            animationTimeline.value = newTime;
            if (!isLKG)
            {
                // The icon is updated only for speed 0 or 1, the only two speeds that
                // PlayPauseAnimation sets; any other speed leaves it unchanged.
                if (state.speed == 0)
                {
                    playPauseButton.image.sprite = playIcon;
                }
                else if (state.speed == 1)
                {
                    playPauseButton.image.sprite = pauseIcon;
                }
            }
        }
    }
    public void PlayPauseAnimation()
    {
        if (currentAnimation != null && currentAnimation.clip != null)
        {
            AnimationState state = currentAnimation[currentAnimation.clip.name];
            // Toggles speed between 1 and 0; a state at any other speed is left alone and nothing
            // is sent.
            if (state.speed == 1)
            {
                state.speed = 0;

                if(!isLKG)
                {
                    ipc.SendData("PlayPause");
                }
            }
            else if (state.speed == 0)
            {
                state.speed = 1;

                if (!isLKG)
                {
                    ipc.SendData("PlayPause");
                }
            }
        }
    }

    /// <summary>
    /// For example, 125.4 seconds gives 02:06 with ceil, used for the total length, and 02:05
    /// without, used for the current time, so the total is never shown below the current time.
    /// </summary>
    public string FormatClipTime(float value, bool ceil)
    {
        int minutes = 0;
        int seconds = 0;

        if (ceil)
        {
            int newTime = (int)System.Math.Ceiling(value);
            minutes = newTime / 60;
            seconds = newTime % 60;
        }
        else if (!ceil)
        {
            int newTime = (int)System.Math.Floor(value);
            minutes = newTime / 60;
            seconds = newTime % 60;
        }

        return string.Format("{0:D2}:{1:D2}", minutes, seconds);
    }

    /// <summary>
    /// Exactly one of the two loading texts is shown while the panel is up, and all three are
    /// hidden for NONE.
    /// </summary>
    public void ToggleLoadingPanel(LoadStatus loadType)
    {
        if (loadType == LoadStatus.LKGVIEW)
        {
            loadingPanel.SetActive(true);
            loadingLkgText.SetActive(true);
            loadingModelText.SetActive(false);
        }
        else if (loadType == LoadStatus.MODEL)
        {
            loadingPanel.SetActive(true);
            loadingLkgText.SetActive(false);
            loadingModelText.SetActive(true);
        }
        else if (loadType == LoadStatus.NONE)
        {
            loadingPanel.SetActive(false);
            loadingLkgText.SetActive(false);
            loadingModelText.SetActive(false);
        }
    }

    private void OptOutWindowHandling()
    {

        // checks for the OptInStatus key
        // no key = the window needs to be shown. 
        // Key = window doesn't need to appear as user has chosen already.

        if (!PlayerPrefs.HasKey("OptInStatus"))
        {
            optOutPanel.SetActive(true);
        }
        else
        {
            optOutPanel.SetActive(false);
        }
    }
    public void OptInButtonHandler(bool optedIn)
    {
        //Opt in - PlayerPrefs sets int for OptInStatus, AnalyticsManager and Sentry enabled
        //Opt out - OptInStatus = 0, analytics and sentry are not started.

        if (optedIn)
        {
            // Opting in also configures Sentry and starts analytics right away, without waiting
            // for a restart.
            PlayerPrefs.SetInt("OptInStatus", 1);

            //sentry handling
            analyticsManager.ConfigureSentry(optedIn);
            analyticsManager.InitializeAnalytics();
        }
        else if (!optedIn)
        {
            PlayerPrefs.SetInt("OptInStatus", 0);
        }

        optOutPanel.SetActive(false);
        // Writes the choice to disk now instead of relying on a normal application exit.
        PlayerPrefs.Save();
    }

    public void PrivacyPolicyButton()
    {
        Application.OpenURL("https://www.vendor.example/privacy-policy");
    }

    public void TermsOfServiceButton()
    {
        Application.OpenURL("https://www.vendor.example/terms-and-conditions");
    }

    public void BackgroundOnValueChanged()
    {
        if (!isLKG)
        {
            // The dropdown index is both the local background choice and the value sent in
            // "BackgroundValue:", so the other copy must use the same index order.
            environment.BackgroundHandler(backgroundDropdown.value);
            string backgroundMessage = "BackgroundValue:" + backgroundDropdown.value.ToString();

            // Spotlight or none disable the z depth of the background, so we can make the slider uninteractable
            // Colours change only when the slider's state does, so they are never darkened twice.
            if (backgroundDropdown.value == 3 || backgroundDropdown.value == 4)
            {
                if (zBackgroundSlider.interactable)
                {
                    zBackgroundSlider.interactable = false;
                    DarkenImageColor(zBackgroundSlider.gameObject, true);
                }
            }
            else if (!zBackgroundSlider.interactable)
            {
                zBackgroundSlider.interactable = true;
                DarkenImageColor(zBackgroundSlider.gameObject, false);
            }
            ipc.SendData(backgroundMessage);
        }
    }

    public void OnBackgroundDepthSliderChange()
    {
        if (!isLKG)
        {
            // Each background maps the same 0 to 100 slider onto its own depth range, and the
            // mapped value, not the slider value, is sent.
            switch (backgroundDropdown.value)
            {
                case 0:
                    // Slider 50 gives 50 * 15 / 100 - 5 = 2.5.
                    float boxZValue = MapValue(zBackgroundSlider.value, 0, 100, -5, 10);
                    environment.dynamicBox.ChangeBackWallZ(boxZValue);
                    string boxZDepthMessage = string.Format("BackgroundDepthValue:Box:{0}", boxZValue);
                    ipc.SendData(boxZDepthMessage);
                    break;

                case 1:
                    // Slider 50 gives 50 * 94 / 100 + 6 = 53.
                    float curvedZValue = MapValue(zBackgroundSlider.value, 0, 100, 6, 100);
                    environment.ChangeCurvedBackgroundDepth(curvedZValue);
                    string curvedZDepthMessage = string.Format("BackgroundDepthValue:Curved:{0}", curvedZValue);
                    ipc.SendData(curvedZDepthMessage);
                    break;

                case 2:
                    // Slider 50 gives 50 * 30 / 100 = 15.
                    float simpleZValue = MapValue(zBackgroundSlider.value, 0, 100, 0, 30);
                    environment.ChangeSimpleBackgroundDepth(simpleZValue);
                    string simpleZDepthMessage = string.Format("BackgroundDepthValue:Simple:{0}", simpleZValue);
                    ipc.SendData(simpleZDepthMessage);
                    break;

                case 3:
                    //Spotlight ignores background settings
                    break;
                case 4:
                    //None doesn't need any settings
                    break;
            }

            // The number label follows the slider even for backgrounds that ignore depth.
            MatchZDepthTextToSlider();
        }
    }

    /// <summary>
    /// Applies to every Image under obj, including inactive-free descendants found by
    /// GetComponentsInChildren, and relies on being called in matched darken and restore pairs.
    /// </summary>
    void DarkenImageColor(GameObject obj, bool value)
    {
        foreach (Image image in obj.GetComponentsInChildren<Image>())
        {
            if (value == true)
            {
                if (image.gameObject.name != "Background")
                {
                    // Darkens by half toward black. The object named "Background" is never changed.
                    image.color = Color.Lerp(image.color, Color.black, 0.5f);
                }
            }
            else if (value == false)
            {
                if (image.gameObject.name != "Background")
                {
                    // Reverses the 50% darkening above, so the original colour comes back.
                    image.color = Color.LerpUnclamped(Color.black, image.color, 2f);
                }
            }


        }
    }


}
