/*
 * Owns the two windows and turns each typed command into the UI event or handler call it stands
 * for. The windows are built with their ports crossed, so what one sends the other receives. Do
 * either clicks or slides a control through Click and Slide, sets a dropdown value so its change
 * listener fires, calls a handler directly, or sets mouse state. Only drag runs frames itself;
 * other commands leave the frames to the caller.
 */
using System;
using Crosstales.Common.Util;
using Crosstales.FB;
using Sentry;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Both windows, and the typed commands: each is the UI event that the scene binds.
/// </summary>
public class Viewer
{
    public const int ControlPort = 47811;
    public const int DisplayPort = 47812;
    public readonly Window control, display;

    // Both communicators listen before either window runs a frame.
    public Viewer(string modelPath = null, int controlPort = ControlPort, int displayPort = DisplayPort)
    {
        // Only the control window gets the model path; the display window is always built without
        // one.
        control = new Window("control", false, controlPort, displayPort, modelPath);
        display = new Window("display", true, displayPort, controlPort);
        // The display window's constructor left its own scene active, so the control scene is made
        // active again.
        SceneManager.SetActiveScene(control.scene);
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++) SceneManager.RunFrame();
    }

    // Returns false on quit.
    public bool Do(string line)
    {
        // At most two parts: "drag 5 -3" gives "drag" and "5 -3". A blank line gives no words and
        // falls to case "".
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string argument = words.Length > 1 ? words[1] : "";
        UIController ui = control.ui;
        switch (words.Length > 0 ? words[0] : "")
        {
            case "": break;
            case "import": Click(ui.importButton); break;
            case "pick": Singleton<FileBrowser>.Instance.Pick(argument); break;
            // The dropdown's setter fires onValueChanged only when the clamped value changes: with
            // two models, "model 7" selects 1, and repeating it does nothing.
            case "model": ui.modelsDropdown.value = int.Parse(argument); break;
            // Its listener is whichever one MV_AnimationManager.PopulateAnimsDropdown added last.
            case "anim": control.loader.animationsDropdown.value = int.Parse(argument); break;
            case "playpause": Click(ui.playPauseButton); break;
            case "light": Slide(ui.lightIntensitySlider, argument); break;
            case "background": ui.backgroundDropdown.value = int.Parse(argument); break;
            case "depth": Slide(ui.zBackgroundSlider, argument); break;
            // Any argument other than "on" turns it off; postfx and optin below work the same way.
            case "cursor": control.loader.Set3DCursorActive(argument == "on"); break;
            case "postfx": control.loader.SetPostProcessingActive(argument == "on"); break;
            case "optin": ui.OptInButtonHandler(argument == "yes"); break;
            case "reload": ui.TryReloadCalibrationButton(); break;
            case "guide": ui.OpenTroubleShootingGuide(); break;
            case "privacy": ui.PrivacyPolicyButton(); break;
            case "terms": ui.TermsOfServiceButton(); break;
            case "leave": control.inputPasser.OnPointerExit(null); break;
            case "enter": control.inputPasser.OnPointerEnter(null); break;
            case "scroll": Input.scrollWheel = float.Parse(argument); break;
            case "drag":
                // Press over the view, move, release: a frame each.
                string[] by = argument.Split(' ');
                // Each change gets its own frame, so the press, the move and the release are each
                // seen in a separate frame.
                Input.SetMouseButton(0, true);
                Frames(1);
                // The offsets add to the current position; a missing second number throws, and the
                // exception reaches the caller.
                Input.mousePosition += new Vector3(float.Parse(by[0]), float.Parse(by[1]), 0);
                Frames(1);
                Input.SetMouseButton(0, false);
                Frames(1);
                break;
            case "show":
                control.Show();
                display.Show();
                Console.WriteLine($"OptInStatus: {(PlayerPrefs.HasKey("OptInStatus") ? PlayerPrefs.GetInt("OptInStatus") : "unset")}, Sentry: {(SentrySdk.IsEnabled ? "on" : "off")}, analytics: {(Analytics.initialized ? "on" : "off")}");
                break;
            case "quit": return false;
            default: Console.WriteLine("unknown command: " + line); break;
        }
        return true;
    }

    private static void Click(Button button)
    {
        // A disabled button is not invoked, as a click on it would be ignored.
        if (button.interactable) button.onClick.Invoke();
        else Console.WriteLine(button.name + " is disabled");
    }

    private static void Slide(Slider slider, string value)
    {
        // The new value reaches the listener that Window added, such as ChangeSpotlightIntensity
        // for the light slider.
        if (slider.interactable) slider.value = float.Parse(value);
        else Console.WriteLine(slider.name + " is disabled");
    }
}
