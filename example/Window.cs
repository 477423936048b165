/*
 * Builds one window's scene in code, wiring each component as the scene would. Everything hangs
 * under one root that stays inactive until the last field is set, so every Awake sees a complete
 * setup. The UI controller's public GameObject, text and Selectable fields are filled by
 * reflection, one child per field named after it. The display window (lkg) gets orbit control, a
 * hologram camera, the 3D cursor and post-processing; the control window gets a plain camera, the
 * import button link, the animations dropdown and analytics. Show reads the same fields back and
 * prints their state.
 */
using System;
using System.Linq;
using System.Reflection;
using LookingGlass;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// One window's scene, built from the project's classes and wired as the scene would be. The
/// control window (lkg false) sits on the desktop; the display window shows the hologram.
/// </summary>
public class Window
{
    public readonly Scene scene;
    public readonly UIController ui;
    public readonly MV_LoadModel loader;
    public readonly MV_Environment environment;
    public readonly MV_MouseInputPasser inputPasser;
    public readonly Transform rig;
    public readonly HologramCamera hologramCamera;

    public Window(string name, bool lkg, int receivePort, int sendPort, string modelPath = null)
    {
        scene = SceneManager.CreateScene(name);
        // In Unity, new GameObjects go to the active scene, so this scene is made active before
        // any are created.
        SceneManager.SetActiveScene(scene);
        // Built inactive, so that every field is set before Awake.
        var root = new GameObject(name);
        root.SetActive(false);
        // Creates a named child under the given parent, or under the root when none is given, and
        // adds a T to it.
        T Add<T>(string objectName, Transform parent = null) where T : Component => Child(objectName, parent ?? root.transform).AddComponent<T>();

        // The communicator comes first, so what it receives is handed on before the others update.
        var ipc = Add<InterProcessCommunicator>("IPC");
        (ipc.receivePort, ipc.sendPort) = (receivePort, sendPort);
        // The environment and the loader share this one holder, so a reset by either moves the
        // models that the loader placed.
        Transform modelHolder = Child("ModelHolder", root.transform).transform;

        // The display window's orbit control turns the rig before the sync sends its pose.
        rig = Child(lkg ? "OrbitRig" : "CameraRig", root.transform).transform;
        // Null in the control window, so only the display window's input passer can orbit the rig.
        OrbitControl orbitControl = lkg ? rig.gameObject.AddComponent<OrbitControl>() : null;
        var orbitSync = rig.gameObject.AddComponent<MV_OrbitSync>();
        (orbitSync.ipc, orbitSync.isLkg) = (ipc, lkg);
        if (lkg)
        {
            // A child of the rig, so turning the rig carries the hologram camera with it.
            hologramCamera = Add<HologramCamera>("HologramCamera", rig);
        }
        else
        {
            orbitSync.camera2D = Add<Camera>("Camera", rig);
            // The tag lets Camera.main find this camera.
            orbitSync.camera2D.gameObject.tag = "MainCamera";
        }

        environment = Add<MV_Environment>("Environment");
        (environment.ipc, environment.isLkg, environment.modelHolder, environment.cameraRig) = (ipc, lkg, modelHolder, rig);
        // The four backgrounds below match BackgroundHandler's indices 0 to 3 and the order Show
        // checks them in.
        environment.sceneLight = Add<Light>("Light", environment.transform);
        environment.dynamicBox = Add<DynamicBox>("Box", environment.transform);
        environment.dynamicBox.backWall = Child("BackWall", environment.dynamicBox.transform).transform;
        environment.curvedBackground = Child("Curved", environment.transform);
        environment.simpleBackground = Child("Simple", environment.transform);
        environment.spotlightBackground = Child("Spotlight", environment.transform);

        ui = Add<UIController>("UI");
        // Each public field is matched by type; fields of any other type are left unset.
        foreach (FieldInfo field in typeof(UIController).GetFields())
        {
            if (field.FieldType == typeof(GameObject))
            {
                GameObject panel = Child(field.Name, ui.transform);
                // Every panel starts shown except these three, which start hidden.
                panel.SetActive(field.Name != "optOutPanel" && field.Name != "loadModelFailedScreen" && field.Name != "errorWindow");
                field.SetValue(ui, panel);
            }
            else if (field.FieldType == typeof(TMP_Text) || field.FieldType.IsSubclassOf(typeof(Selectable)))
            {
                // The component added is the field's own type, such as a Button for a Button field
                // or a TMP_Dropdown for a dropdown field.
                field.SetValue(ui, Child(field.Name, ui.transform).AddComponent(field.FieldType));
            }
        }
        // The button gets an Image so that its sprite can be set and Show can print which icon is
        // showing.
        ui.playPauseButton.image = ui.playPauseButton.gameObject.AddComponent<Image>();
        (ui.playIcon, ui.pauseIcon) = (new Sprite { name = "play" }, new Sprite { name = "pause" });
        foreach (string part in new[] { "Background", "Fill", "Handle" }) Add<Image>(part, ui.zBackgroundSlider.transform);
        (ui.lightIntensitySlider.maxValue, ui.zBackgroundSlider.maxValue, ui.lightIntensitySlider.value) = (100, 100, 20);
        // Index 4, None, is past the four backgrounds, so BackgroundHandler hides them all.
        ui.backgroundDropdown.options.AddRange(new[] { "Box", "Curved", "Simple", "Spotlight", "None" }.Select(o => new TMP_Dropdown.OptionData(o)));
        (ui.ipc, ui.isLKG, ui.environment, ui.hologramCamera, ui.rotationAmount) = (ipc, lkg, environment, hologramCamera, 2);

        loader = ui.mvl = Add<MV_LoadModel>("LoadModel");
        (loader.ipc, loader.isLkg, loader.modelHolder, loader.environment) = (ipc, lkg, modelHolder, environment);
        (loader.testNoIPC, loader.testLoadModelPath) = (modelPath != null, modelPath ?? "");
        Set(loader, "uiController", ui);
        if (lkg)
        {
            loader.cursor3D = Add<Cursor3D>("Cursor3D");
            loader.cursor3D.cursorGameObject = Child("Cursor", loader.cursor3D.transform);
            loader.postProcessLayer = hologramCamera.gameObject.AddComponent<PostProcessLayer>();
        }
        else
        {
            Set(loader, "_loadModelButton", ui.importButton);
            // A child of the UI object but not a UIController field, so Show prints it separately.
            loader.animationsDropdown = Add<TMP_Dropdown>("animationsDropdown", ui.transform);
            ui.analyticsManager = Add<AnalyticsManager>("Analytics");
        }

        inputPasser = Add<MV_MouseInputPasser>("InputPasser");
        (inputPasser.ipc, inputPasser.isLkg, inputPasser.orbitControl) = (ipc, lkg, orbitControl);

        // The UI events that the scene binds.
        ui.importButton.onClick.AddListener(() => loader.TryLoadModel(""));
        ui.playPauseButton.onClick.AddListener(ui.PlayPauseAnimation);
        // The new value is not passed on; each handler is called with no argument.
        ui.lightIntensitySlider.onValueChanged.AddListener(_ => ui.ChangeSpotlightIntensity());
        ui.zBackgroundSlider.onValueChanged.AddListener(_ => ui.OnBackgroundDepthSliderChange());
        ui.backgroundDropdown.onValueChanged.AddListener(_ => ui.BackgroundOnValueChanged());
        ui.modelsDropdown.onValueChanged.AddListener(_ => loader.ChangeActiveModel());
        // Activation runs Awake on every component at once, the communicator first, so it listens
        // before any component starts.
        root.SetActive(true);
    }

    private static GameObject Child(string name, Transform parent)
    {
        var child = new GameObject(name);
        child.transform.parent = parent;
        return child;
    }

    /// <summary>
    /// A name that matches no private instance field makes GetField return null, and SetValue then
    /// throws while the window is built.
    /// </summary>
    private static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    public void Show()
    {
        Console.WriteLine($"== {scene.name} window ==");
        foreach (FieldInfo field in typeof(UIController).GetFields())
        {
            // Order matters: a dropdown or a slider is also a Selectable, so both are matched
            // before the general case. A null or unmatched field gives null and is not printed.
            string state = field.GetValue(ui) switch
            {
                GameObject panel => panel.activeSelf ? "shown" : "hidden",
                TMP_Text text => $"\"{text.text}\"",
                TMP_Dropdown dropdown => Describe(dropdown),
                Slider slider => $"{slider.value}" + (slider.interactable ? "" : ", disabled"),
                Selectable selectable => (selectable.interactable ? "enabled" : "disabled") + (selectable.image?.sprite is Sprite icon ? ", icon " + icon.name : ""),
                _ => null
            };
            if (state != null) Console.WriteLine($"{field.Name}: {state}");
        }
        if (loader.animationsDropdown != null) Console.WriteLine("animationsDropdown: " + Describe(loader.animationsDropdown));

        // Each child of the holder is one loaded model; inactive ones are listed too.
        for (int i = 0; i < loader.modelHolder.childCount; i++)
        {
            Transform model = loader.modelHolder.GetChild(i);
            Console.WriteLine($"model {i} {model.name}: {(model.gameObject.activeSelf ? "active" : "inactive")}, scale {model.localScale}, position {model.position}");
        }
        if (ui.currentAnimation?.clip is AnimationClip clip)
        {
            AnimationState state = ui.currentAnimation[clip.name];
            Console.WriteLine($"animation: {clip.name}, time {state.time:F2}, speed {state.speed}");
        }

        MV_Environment env = environment;
        // FirstOrDefault names the first shown background, or "none" when all are hidden, as after
        // choosing None.
        GameObject[] backgrounds = { env.dynamicBox.gameObject, env.curvedBackground, env.simpleBackground, env.spotlightBackground };
        Console.WriteLine($"light: {env.sceneLight.intensity}");
        Console.WriteLine($"background: {backgrounds.FirstOrDefault(b => b.activeSelf)?.name ?? "none"}; depths: box wall {env.dynamicBox.backWall.localPosition.z}, curved {env.curvedBackground.transform.localPosition.z}, simple {env.simpleBackground.transform.localPosition.z}");
        // The rig's only child is its camera, the hologram camera or the plain one.
        Console.WriteLine($"{rig.name}: rotation {rig.rotation}, position {rig.position}, camera at {rig.GetChild(0).localPosition}");
        // Only the display window has a hologram camera, a cursor and a post-processing layer, so
        // the control window skips these lines.
        if (hologramCamera != null)
        {
            Console.WriteLine($"hologram size: {hologramCamera.CameraProperties.Size}");
            Console.WriteLine($"cursor: {(loader.cursor3D.enabled && loader.cursor3D.cursorGameObject.activeSelf ? "on" : "off")}, post-processing: {(loader.postProcessLayer.enabled ? "on" : "off")}");
        }
    }

    /// <summary>
    /// Gives, for example, "1 of [Box, Curved, Simple, Spotlight, None]".
    /// </summary>
    private static string Describe(TMP_Dropdown dropdown) =>
        $"{dropdown.value} of [{string.Join(", ", dropdown.options.Select(o => o.text))}]";
}
