/*
 * Tests the model viewer. Each test starts a Viewer with a control window and a display window,
 * keeping its preferences in a fresh temporary folder, and drives it with the same text commands a
 * user would send. Every command is followed by a few frames, and the tests then check the control
 * window's UI and the objects in both windows. The tests run one at a time because they share
 * static state: the stub SceneManager and Input, PlayerPrefs.path, the console and environment
 * variables.
 */
using System;
using System.IO;
using System.Linq;
using Sentry;
using TriLibCore.Extensions;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts both windows as the example does, and acts through the same commands.
public class ViewerTests : IDisposable
{
    /// <summary>
    /// Resolved against the current directory, so data/model.gltf must sit beside the place the
    /// tests run from.
    /// </summary>
    private static readonly string Model = Path.GetFullPath("data/model.gltf");
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder, and Dispose
    /// deletes it with everything in it.
    /// </summary>
    private readonly string temp = Directory.CreateTempSubdirectory().FullName;
    private Viewer viewer;

    /// <summary>
    /// Setting PlayerPrefs.path also drops the stub's cached values, so each Start reads the file
    /// again. A second Start in the same test therefore sees the same preferences.
    /// </summary>
    private Viewer Start(string modelPath = null, int frames = 3)
    {
        PlayerPrefs.path = Path.Combine(temp, "prefs.txt");
        viewer = new Viewer(modelPath, 47821, 47822);
        viewer.Frames(frames);
        return viewer;
    }

    /// <summary>
    /// Each command gets four frames to take effect before the next one is sent, so a list of
    /// commands behaves like the same commands sent one by one.
    /// </summary>
    private void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            viewer.Do(command);
            viewer.Frames(4);
        }
    }

    /// <summary>
    /// The control window comes first and the display window second; most checks apply to both.
    /// </summary>
    private Window[] Both => new[] { viewer.control, viewer.display };
    private UIController UI => viewer.control.ui;

    public void Dispose() => Directory.Delete(temp, true);

    [Fact]
    public void StartUpWaitsForTheDisplayWindow()
    {
        // One frame is not enough for startup: the import button is still off and the loading
        // panel is still up until the second frame.
        Start(frames: 1);
        Assert.False(UI.importButton.interactable);
        Assert.True(UI.loadingPanel.activeSelf);
        viewer.Frames(1);
        Assert.True(UI.importButton.interactable);
        Assert.False(UI.loadingPanel.activeSelf);
        Assert.True(UI.optOutPanel.activeSelf);
    }

    [Fact]
    public void ReloadReportsTheDisplayCountAgain()
    {
        Start();
        Assert.True(UI.unableToConnectPanel.activeSelf);
        // The variable belongs to the whole process, so the test clears it again and checks that a
        // reload brings the panel back.
        Environment.SetEnvironmentVariable("LKG_DISPLAY_COUNT", "1");
        Do("reload");
        Assert.False(UI.unableToConnectPanel.activeSelf);
        Environment.SetEnvironmentVariable("LKG_DISPLAY_COUNT", null);
        Do("reload");
        Assert.True(UI.unableToConnectPanel.activeSelf);
    }

    /// <summary>
    /// Counts the model as fitted when it is the index-th child of modelHolder, its active flag
    /// matches, and its bounds have extents of length 10 centred on the origin, to 3 decimal
    /// places.
    /// </summary>
    private void AssertModelFitted(Window window, int index, bool active)
    {
        Transform model = window.loader.modelHolder.GetChild(index);
        Assert.Equal(active, model.gameObject.activeSelf);
        Bounds bounds = model.gameObject.CalculateBounds(false);
        Assert.Equal(10, bounds.extents.magnitude, 3);
        Assert.Equal(0, bounds.center.magnitude, 3);
    }

    [Fact]
    public void ImportLoadsThePickedModelInBothWindows()
    {
        Start();
        Do("import", "pick " + Model);
        foreach (Window window in Both) AssertModelFitted(window, 0, true);
        // Neither window loads again the model that the other one tells it of.
        Assert.All(Both, w => Assert.Equal(1, w.loader.modelHolder.childCount));
        // The dropdown lists the file name without its extension, so model.gltf appears as
        // "model".
        Assert.Equal("model", UI.modelsDropdown.options.Single().text);
        Assert.Equal(0, UI.modelsDropdown.value);
        Assert.True(UI.modelEnvironmentPanel.activeSelf);
        Assert.False(UI.loadingPanel.activeSelf);
        Assert.True(UI.importButton.interactable);
    }

    [Fact]
    public void AModelPathCopiedOnWindowsLoadsAtStart()
    {
        // Quotes and backslashes, as Windows puts them on a copied path, must still lead to the
        // file. Six frames give the load time to reach both windows.
        Start("\"" + Model.Replace('/', '\\') + "\"", 6);
        foreach (Window window in Both) AssertModelFitted(window, 0, true);
    }

    [Fact]
    public void FailedImportsSayWhy()
    {
        Start();
        // Three failures: a missing file, a .gltf whose text is not a model, and an .obj file.
        string missing = Path.Combine(temp, "missing.gltf"), broken = Path.Combine(temp, "broken.gltf"), obj = Path.Combine(temp, "model.obj");
        File.WriteAllText(broken, "not a model");
        File.WriteAllText(obj, "v 0 0 0");
        Do("import", "pick " + missing);
        Assert.True(UI.loadModelFailedScreen.activeSelf);
        Assert.Equal("Tried to load model at path that doesn't exist: \n" + missing, UI.loadModelFailedReasonText.text);
        Do("import", "pick " + broken);
        Assert.Contains("Exception", UI.loadModelFailedReasonText.text);
        Do("import", "pick " + obj);
        Assert.Contains(".obj files are not supported here", UI.loadModelFailedReasonText.text);
        // A valid glTF saved under a .txt name must also leave both windows without a model.
        File.Copy(Model, Path.Combine(temp, "model.txt"));
        Do("import", "pick " + Path.Combine(temp, "model.txt"));
        Assert.All(Both, w => Assert.Equal(0, w.loader.modelHolder.childCount));

        // A file with no model shows the import failure, and the next import is listed alone.
        string empty = Path.Combine(temp, "empty.gltf");
        File.WriteAllText(empty, "{\"asset\":{\"version\":\"2.0\"}}");
        Do("import", "pick " + empty);
        Assert.True(UI.importFailedScreen.activeSelf);
        Do("import", "pick " + Model);
        Assert.Equal("model", UI.modelsDropdown.options.Single().text);
    }

    [Fact]
    public void ChoosingAModelShowsOnlyThatOne()
    {
        Start();
        // Two imports of the same file give two entries, and the newer one is selected (index 1).
        // "model 0" then shows the first and hides the second.
        Do("import", "pick " + Model, "import", "pick " + Model);
        Assert.Equal(1, UI.modelsDropdown.value);
        Do("model 0");
        foreach (Window window in Both)
        {
            AssertModelFitted(window, 0, true);
            AssertModelFitted(window, 1, false);
        }
    }

    [Fact]
    public void AnimationsPlayAndPauseInBothWindows()
    {
        Start();
        Do("import", "pick " + Model);
        Assert.True(UI.animationPanel.activeSelf);
        Assert.Equal(new[] { "rise", "hop" }, viewer.control.loader.animationsDropdown.options.Select(o => o.text));
        // At the stub's 1/60 s per frame, 70 frames add about 1.17 s. With at most the 8 frames of
        // the two earlier commands, the total stays under 2 s, so the clock reads 00:01.
        Assert.Equal("00:03", UI.animationTotalTime.text);
        viewer.Frames(70);
        Assert.Equal("00:01", UI.animationCurrentTime.text);

        Do("anim 1");
        Assert.All(Both, w => Assert.Equal("hop", w.ui.currentAnimation.clip.name));
        // Pausing sets the state's speed to 0, so its time stays the same over the next 5 frames.
        // The button's sprite then reads "play".
        Do("playpause");
        Assert.All(Both, w => Assert.Equal(0, w.ui.currentAnimation["hop"].speed));
        Assert.Equal("play", UI.playPauseButton.image.sprite.name);
        float time = UI.currentAnimation["hop"].time;
        viewer.Frames(5);
        Assert.Equal(time, UI.currentAnimation["hop"].time);
        Do("playpause");
        Assert.All(Both, w => Assert.Equal(1, w.ui.currentAnimation["hop"].speed));
        Assert.Equal("pause", UI.playPauseButton.image.sprite.name);
    }

    [Fact]
    public void LightIsTheSameInBothWindows()
    {
        Start();
        // A slider value of 50 is shown as "50" and gives a light intensity of 2.5 in both
        // windows.
        Do("light 50");
        Assert.Equal("50", UI.lightIntensityNumber.text);
        Assert.All(Both, w => Assert.Equal(2.5f, w.environment.sceneLight.intensity));
    }

    [Fact]
    public void BackgroundChoiceIsTheSameInBothWindowsAndRulesTheDepthSlider()
    {
        Start();
        Do("background 1");
        Assert.All(Both, w => Assert.Equal(new[] { false, true, false, false }, Backgrounds(w)));
        Image[] images = UI.zBackgroundSlider.gameObject.GetComponentsInChildren<Image>();
        foreach (string choice in new[] { "3", "4" })
        {
            Do("background 0", "background " + choice);
            // Choice 3 shows only the spotlight background; choice 4 shows none of the four.
            Assert.All(Both, w => Assert.Equal(choice == "3" ? new[] { false, false, false, true } : new bool[4], Backgrounds(w)));
            Assert.False(UI.zBackgroundSlider.interactable);
            // While the depth slider is off, each of its images is dimmed to red 0.5 except the
            // one named Background, which stays at 1. "depth 50" then leaves the slider at 0.
            Assert.All(images, i => Assert.Equal(i.name == "Background" ? 1 : 0.5f, i.color.r));
            Do("depth 50");
            Assert.Equal(0, UI.zBackgroundSlider.value);
        }
        Do("background 0");
        Assert.True(UI.zBackgroundSlider.interactable);
        Assert.All(images, i => Assert.Equal(Color.white, i.color));
    }

    /// <summary>
    /// The order matches the background numbers checked above: index 1 is the curved background and
    /// index 3 the spotlight one.
    /// </summary>
    private static bool[] Backgrounds(Window w) =>
        new[] { w.environment.dynamicBox.gameObject, w.environment.curvedBackground, w.environment.simpleBackground, w.environment.spotlightBackground }
            .Select(b => b.activeSelf).ToArray();

    [Fact]
    public void DepthIsTheSameInBothWindows()
    {
        Start();
        Do("depth 50");
        Assert.All(Both, w => Assert.Equal(2.5f, w.environment.dynamicBox.backWall.localPosition.z));
        // The slider is already at 50 after the first command. A stub Slider reports only a
        // change, so "depth 49" comes before "depth 50" to make the new background receive a
        // value. At 50, the back wall sits at z 2.5, the curved background at z 53 and the simple
        // one at z 15.
        Do("background 1", "depth 49", "depth 50");
        Assert.All(Both, w => Assert.Equal(53, w.environment.curvedBackground.transform.localPosition.z));
        Do("background 2", "depth 49", "depth 50");
        Assert.All(Both, w => Assert.Equal(15, w.environment.simpleBackground.transform.localPosition.z));
    }

    [Fact]
    public void CursorAndPostProcessingAreSwitchedInTheDisplayWindow()
    {
        Start();
        MV_LoadModel display = viewer.display.loader;
        // Both switches are checked on the display window's loader: the 3D cursor component, its
        // object and the post-processing layer.
        Do("cursor off", "postfx off");
        Assert.False(display.cursor3D.enabled || display.cursor3D.cursorGameObject.activeSelf || display.postProcessLayer.enabled);
        Do("cursor on", "postfx on");
        Assert.True(display.cursor3D.enabled && display.cursor3D.cursorGameObject.activeSelf && display.postProcessLayer.enabled);
    }

    [Fact]
    public void OptInStartsReportingAndIsAskedOnce()
    {
        // The variable is set only for this test and cleared in finally, because the environment
        // is shared by the whole process.
        Environment.SetEnvironmentVariable("SENTRY_DSN", "http://key@127.0.0.1:9/1");
        try
        {
            Start();
            Do("optin no");
            // The stored choice is 0 for no and 1 for yes. The default of -1 tells a stored value
            // apart from no value.
            Assert.Equal(0, PlayerPrefs.GetInt("OptInStatus", -1));
            Assert.False(SentrySdk.IsEnabled || Analytics.initialized);
            Do("optin yes");
            Assert.Equal(1, PlayerPrefs.GetInt("OptInStatus", -1));
            Assert.True(SentrySdk.IsEnabled && Analytics.initialized);
            Assert.False(UI.optOutPanel.activeSelf);
            // Reporting is closed before the second Start, so IsEnabled afterwards shows that the
            // stored yes turned reporting on again without asking.
            SentrySdk.Close();

            Start();
            Assert.False(UI.optOutPanel.activeSelf);
            Assert.True(SentrySdk.IsEnabled);
        }
        finally
        {
            SentrySdk.Close();
            Environment.SetEnvironmentVariable("SENTRY_DSN", null);
        }
    }

    [Fact]
    public void LinksOpenTheirAddresses()
    {
        Start();
        // The console is restored before the asserts, so a failing assert does not leave the
        // output captured.
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Do("guide", "privacy", "terms");
        Console.SetOut(console);
        Assert.Contains("open http://www.vendor.example/mv-no-lkg\n", output.ToString());
        Assert.Contains("open https://www.vendor.example/privacy-policy\n", output.ToString());
        Assert.Contains("open https://www.vendor.example/terms-and-conditions\n", output.ToString());
    }

    [Fact]
    public void DraggingOverThePanelOrbitsBothWindows()
    {
        Start();
        Do("drag 40 0");
        Quaternion rotation = viewer.display.rig.rotation;
        Assert.NotEqual(Quaternion.identity, rotation);
        Assert.Equal(rotation, viewer.control.rig.rotation);
        // The camera sits as the rig's first child at z -8.66. One scroll step brings it to -6.93,
        // which is 0.8 times as far.
        Assert.Equal(-8.66f, viewer.control.rig.GetChild(0).localPosition.z, 2);
        Do("scroll 1");
        Assert.Equal(-6.93f, viewer.control.rig.GetChild(0).localPosition.z, 2);

        // A loaded model puts the camera back in place.
        Do("import", "pick " + Model);
        // The import puts both rigs back to the identity rotation.
        Assert.All(Both, w => Assert.Equal(Quaternion.identity, w.rig.rotation));

        // After "leave", the same drag must not turn the display window's rig.
        Do("leave", "drag 40 0");
        Assert.Equal(Quaternion.identity, viewer.display.rig.rotation);
    }
}
