using System;
using System.Collections.Generic;
using System.IO;
using Crosstales.FB;
using Crosstales.Common.Util;
using LookingGlass;
using TriLibCore;
using TriLibCore.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


#if UNITY_2018_4_OR_NEWER
using UnityEngine.Networking;
#endif

using TMPro;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using WebSocketSharp;


public static class CameraExtensions2
{
    // fit a gameobject to a distance from the camera.
    // note: only works for perspective cameras, not orthographic.
    public static void FitToBounds2(this Camera camera, GameObject gameObject, float distance, bool resizeObject = true)
    {
        // compute object bounds
        var bounds = gameObject.CalculateBounds(false);

        // resize object so its bounds magnitude is 10
        if (resizeObject)
        {
            gameObject.transform.localScale *= (10.0f / bounds.extents.magnitude);

            // calculate scaled bounds
            bounds = gameObject.CalculateBounds(false);
        }
                
        // get the distance from the model to fit camera FOV
        var dist = (bounds.extents.magnitude / (2 * Mathf.Tan(0.5f * camera.fieldOfView * Mathf.Deg2Rad))) * distance;
        if (!float.IsNaN(dist))
        {
            // position the object
            gameObject.transform.position = new Vector3(-bounds.center.x, -bounds.center.y, -bounds.center.z);
        }
    }
}


public class MV_LoadModel : MonoBehaviour
{
    private const string MessageLKGAppReady = "MessageLKGAppReady";
    private GameObject _loadedGameObject;
    [SerializeField] private Button _loadModelButton;
    [SerializeField] private UIController uiController;
    
    public List<GameObject> importedModels = new List<GameObject>();
    
    public bool isLkg;
    public InterProcessCommunicator ipc;
    public bool testNoIPC;

    [System.Serializable]
    public class MessageObject
    {
        public string type;
        public string data;
    }

    public class MessageModelOnload
    {
        public const string typeName = "MessageModelOnLoad";
        public string filePath;

        public string AsMessageObjectString()
        {
            return JsonUtility.ToJson(new MessageObject { type = typeName, data =  JsonUtility.ToJson(this) });
        }
    }

    public class MessageModelLoading
    {
        public const string typeName = "MessageModelLoading";
        public string filePath;

        public string AsMessageObjectString()
        {
            return JsonUtility.ToJson(new MessageObject { type = typeName, data = JsonUtility.ToJson(this) });
        }
    }

    public class MessagePlayAnimation
    {
        public const string typeName = "MessagePlayAnimation";
        public string animName;
        public string AsMessageObjectString()
        {
            return JsonUtility.ToJson(new MessageObject { type = typeName, data = JsonUtility.ToJson(this) });
        }
    }
    
    public class MessageSet3DCursorActive
    {
        public const string typeName = "MessageSet3DCursorActive";
        public bool active;
        public string AsMessageObjectString()
        {
            return JsonUtility.ToJson(new MessageObject { type = typeName, data = JsonUtility.ToJson(this) });
        }
    }
    
    public class MessageSetPostProcessingActive
    {
        public const string typeName = "MessageSetPostProcessingActive";
        public bool active;
        public string AsMessageObjectString()
        {
            return JsonUtility.ToJson(new MessageObject { type = typeName, data = JsonUtility.ToJson(this) });
        }
    }
    
    public class MessageSetModelActive
    {
        public const string typeName = "MessageSetModelActive";
        public int modelIndex;
        public string AsMessageObjectString()
        {
            return JsonUtility.ToJson(new MessageObject { type = typeName, data = JsonUtility.ToJson(this) });
        }
    }
    
    public TMP_Dropdown animationsDropdown;
    public Cursor3D cursor3D;
    public PostProcessLayer postProcessLayer;
    public Transform modelHolder;
    
    public int currentModel;
    
    private bool shouldOpenModelIPC;

    public bool TestNoIPC
    {
        get
        {
            return Application.isEditor || testNoIPC;
        }
    }

    // Start is called before the first frame update
    
    private void Start()
    {
        ipc.OnMessageReceived += MessageReceived;
        if (TestNoIPC)
        {
            if (testLoadModelPath != "")
            {
                TryLoadModel(CleanWindowsCopiedPath(testLoadModelPath));    
            }
        }

        if (isLkg)
        {
            ipc.SendData("LKGWindowLoaded");
        }
        else
        {
            Screen.SetResolution(1200, 800, false);
        }
        
        Application.targetFrameRate = 60;
    }

    private string CleanWindowsCopiedPath(string path)
    {
        return path.Replace("\"", "").Replace("\\", "/");
    }
    
    private void OnDestroy()
    {
        ipc.OnMessageReceived -= MessageReceived;
    }


    public MV_Environment environment;

    private void MessageReceived(string message)
    {
        try
        {
            MessageObject messageObj = JsonUtility.FromJson<MessageObject>(message);
            
            if (messageObj.type == MessageModelLoading.typeName)
            {
                MessageModelLoading messageData = JsonUtility.FromJson<MessageModelLoading>(messageObj.data);
            }
            else if (messageObj.type == MessageModelOnload.typeName)
            {
                MessageModelOnload messageData = JsonUtility.FromJson<MessageModelOnload>(messageObj.data);
                Debug.Log("got message to load model at path: \n"+messageData.filePath);
     
                LoadModel(messageData.filePath);
            }
            else if (messageObj.type == MessagePlayAnimation.typeName)
            {
                MessagePlayAnimation messageData = JsonUtility.FromJson<MessagePlayAnimation>(messageObj.data);

                MV_AnimationManager anim = modelHolder.GetChild(currentModel).GetComponent<MV_AnimationManager>();
                        
                anim.PlayAnimation(messageData.animName,ipc,isLkg);
                
                uiController.animationTotalTime.text = anim.animComponent.clip.length.ToString();
            }
            else if (messageObj.type == MessageSet3DCursorActive.typeName)
            {
                if (cursor3D != null)
                {
                    MessageSet3DCursorActive messageData = JsonUtility.FromJson<MessageSet3DCursorActive>(messageObj.data);

                    if (messageData.active)
                    {
                        cursor3D.enabled = true;
                        cursor3D.cursorGameObject.SetActive(true);
                    }
                    else
                    {
                        cursor3D.cursorGameObject.SetActive(false);
                        cursor3D.enabled = false;
                    }
                }
            }
            else if (messageObj.type == MessageSetPostProcessingActive.typeName)
            {
                if (postProcessLayer != null)
                {
                    MessageSetPostProcessingActive messageData = JsonUtility.FromJson<MessageSetPostProcessingActive>(messageObj.data);
                    postProcessLayer.enabled = messageData.active;
                }
            }
            else if (messageObj.type == MessageSetModelActive.typeName)
            {
                MessageSetModelActive messageData = JsonUtility.FromJson<MessageSetModelActive>(messageObj.data);

                SetModelActive(messageData.modelIndex);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("received message that couldn't be handled: \n"+message+"\n"+e.Message);
            //model message wasn't a message object, or acting on it failed

        }
    }

    public void Set3DCursorActive(bool active)
    {
        MessageSet3DCursorActive messageData = new MessageSet3DCursorActive();
        messageData.active = active;
        ipc.SendData(messageData.AsMessageObjectString());
    }
    
    public void SetPostProcessingActive(bool active)
    {
        MessageSetPostProcessingActive messageData = new MessageSetPostProcessingActive();
        messageData.active = active;
        ipc.SendData(messageData.AsMessageObjectString());
    }

    public string testLoadModelPath;
    #region Setup
    public void TryLoadModel(string modelPath)
    {
        shouldOpenModelIPC = false;
        if (modelPath.IsNullOrEmpty())
        {
            Debug.Log("no model path, opening file picker");

            Crosstales.Common.Util.Singleton<Crosstales.FB.FileBrowser>.Instance.AllowSyncCalls = true;
            var extentions = new[] {
                "fbx", "obj", "gltf", "glb", "stl", "ply", "3mf", "dae", "zip"
            };

            var modelFilter = new ExtensionFilter("", extentions);

            Crosstales.Common.Util.Singleton<Crosstales.FB.FileBrowser>.Instance.OnOpenFilesComplete += OnFileSelected;

            Crosstales.Common.Util.Singleton<Crosstales.FB.FileBrowser>.Instance.OpenSingleFileAsync("Select a 3D Model", "", "", new ExtensionFilter[] { modelFilter });
        }
        else
        {
            LoadModel(modelPath);
        }
    }
    #endregion

    #region Events

    public void OnFileSelected(bool selected, string singleFile, string[] files)
    {
        Crosstales.Common.Util.Singleton<Crosstales.FB.FileBrowser>.Instance.OnOpenFilesComplete -= OnFileSelected;
        LoadModel(singleFile);
    }
    #endregion
    private void LoadModel(string modelPath)
    {
        if (string.IsNullOrEmpty(modelPath)) { return; }

        if (!File.Exists(modelPath))
        {
            Debug.LogError("tried to load model at path that doesn't exist: \n"+modelPath);
            
            uiController.OpenFailedScreen(true,"Tried to load model at path that doesn't exist: \n"+modelPath);
            return;
        }

        shouldOpenModelIPC = true;
        
        AssetLoaderOptions loadOptions = AssetLoader.CreateDefaultLoaderOptions(false, true);
        loadOptions.UseUnityNativeNormalCalculator = true;
        loadOptions.AlphaMaterialMode = TriLibCore.General.AlphaMaterialMode.None;

        Debug.Log("attempting to load model at: \n"+modelPath);
        AssetLoader.LoadModelFromFile(modelPath, OnLoad, OnMaterialsLoad, OnProgress, OnError, null, loadOptions, null, false, null, false);
        
        OnBeginLoad(true,modelPath);
    }

    private void OnBeginLoad(bool filesSelected, string modelPath)
    {
        if (_loadModelButton != null)
        {
            _loadModelButton.interactable = !filesSelected;
        }
        
        uiController.ToggleLoadingPanel(UIController.LoadStatus.MODEL);
        
        // Only the control window tells the other one to load, so the display window doesn't echo it back.
        if (!isLkg)
        {
            MessageModelOnload messageData = new MessageModelOnload();
            messageData.filePath = modelPath;
            ipc.SendData(messageData.AsMessageObjectString());
        }
    }

    private void OnError(IContextualizedError obj)
    {
        Debug.LogError($"An error occurred while loading your Model: {obj.GetInnerException()}");
        uiController.OpenFailedScreen(true,$"{obj.GetInnerException()}");

        // The load is over, so another model can be chosen.
        if (_loadModelButton != null)
        {
            _loadModelButton.interactable = true;
        }
    }

    private void OnProgress(AssetLoaderContext assetLoaderContext, float progress)
    {
        if (shouldOpenModelIPC)
        {
            Debug.Log("path to model selected: "+assetLoaderContext.Filename);
            MessageModelLoading messageData = new MessageModelLoading();
            messageData.filePath = assetLoaderContext.Filename;
            ipc.SendData(messageData.AsMessageObjectString());
        }

        shouldOpenModelIPC = false;
    }

    private void OnMaterialsLoad(AssetLoaderContext assetLoaderContext)
    {
        if (assetLoaderContext.RootGameObject != null)
        {
            Debug.Log("Model fully loaded.");

            if (!isLkg)
            {
                uiController.ToggleLoadingPanel(UIController.LoadStatus.NONE);
            }
            
            environment.ResetModelAndCameraPosition();
        }
        else
        {
            Debug.Log("Model could not be loaded.");
            if (!isLkg)
            {
                uiController.ImportFailedScreen(true);
            }
        }

        if (_loadModelButton != null)
        {
            _loadModelButton.interactable = true;
        }


        if (assetLoaderContext.RootGameObject != null)
        {
            importedModels.Add(assetLoaderContext.RootGameObject);
        }

        if (!isLkg)
        {
            uiController.modelsDropdown.ClearOptions();
        }

        for (int i = 0; i < importedModels.Count; i++)
        {
            if (!isLkg)
            {
                uiController.modelsDropdown.options.Add(new TMP_Dropdown.OptionData(importedModels[i].name));
            }
        }

        if (!isLkg)
        {
            uiController.modelsDropdown.SetValueWithoutNotify(importedModels.Count);    
        }
    }

    private void OnLoad(AssetLoaderContext assetLoaderContext)
    {
        _loadedGameObject = assetLoaderContext.RootGameObject;

        if (_loadedGameObject != null)
        {
            if (Camera.main != null)
            {
                Camera.main.FitToBounds2(_loadedGameObject, 3f);
            }

            if (HologramCamera.Instance != null)
            {
                var bounds = _loadedGameObject.CalculateBounds(false);
                _loadedGameObject.transform.localScale *= (10.0f / bounds.extents.magnitude);
                bounds = _loadedGameObject.CalculateBounds(false);
                if (!float.IsNaN(bounds.extents.magnitude))
                {
                    _loadedGameObject.transform.position = new Vector3(-bounds.center.x, -bounds.center.y, -bounds.center.z);
                }
            }

            MV_AnimationManager anim = _loadedGameObject.AddComponent<MV_AnimationManager>();
                        
            anim.SetupAnimations(_loadedGameObject,assetLoaderContext.RootModel);

            if (animationsDropdown!= null)
            {
                anim.PopulateAnimsDropdown(animationsDropdown, ipc, isLkg);
            }

            if (modelHolder.childCount > 0)
            {
                modelHolder.GetChild(currentModel).gameObject.SetActive(false);
                currentModel = modelHolder.childCount;
            }
            
            _loadedGameObject.transform.parent = modelHolder;

            if (!isLkg)
            {
                if (modelHolder.childCount > 0)
                {
                    uiController.ToggleModelAndEnvironmentPanel(true);    
                }
                else
                {
                    uiController.ToggleModelAndEnvironmentPanel(false);
                }
            
                if (modelHolder == null)
                {
                    Debug.Log("modelHolder is null");
                    return;
                }

                if (modelHolder.childCount <= currentModel)
                {
                    Debug.Log("currentModel index is out of range. childCount: " + modelHolder.childCount);
                    return;
                }
                
                Transform modelTransform = modelHolder.GetChild(currentModel);
    
                if (modelTransform == null)
                {
                    Debug.LogError("Child transform is null at index: " + currentModel);
                    return;
                }
                
                MV_AnimationManager animationManager = modelTransform.GetComponent<MV_AnimationManager>();
    
                if (animationManager == null)
                {
                    Debug.Log("MV_AnimationManager component is missing on child: " + modelTransform.name);
                    uiController.ToggleAnimationPanel(false);
                    return;
                }
    
                if (animationManager.anims == null)
                {
                    Debug.Log("Animation list is null on MV_AnimationManager component.");
                    uiController.ToggleAnimationPanel(false);
                    return;
                }
    
                if (animationManager.anims.Count > 0)
                {
                    uiController.ToggleAnimationPanel(true);
                }
                else
                {
                    uiController.ToggleAnimationPanel(false);
                }
            }
        }
    }

    public void ChangeActiveModel()
    {
        SetModelActive(uiController.modelsDropdown.value);
    }
    
    public void SetModelActive(int modelIndex)
    {
        bool animationsFound = false;
        currentModel = modelIndex;

        

        //if animationComponent found on activated model, populate animations dropdown
        
        for (int i = 0; i < modelHolder.childCount; i++)
        {
            GameObject importedModel = modelHolder.GetChild(i).gameObject;
            
            if (i == modelIndex)
            {
                importedModel.SetActive(true);


                if (animationsDropdown != null)
                {
                    importedModel.GetComponent<MV_AnimationManager>().PopulateAnimsDropdown(animationsDropdown,ipc, isLkg);
                }

                animationsFound = importedModel.GetComponent<MV_AnimationManager>().animComponent != null;
                
                if (!isLkg)
                {
                    MessageSetModelActive messageData = new MessageSetModelActive();
                    messageData.modelIndex = modelIndex;
                    ipc.SendData(messageData.AsMessageObjectString());    
                }
            }
            else
            {
                importedModel.SetActive(false);
            }
        }

        if (!isLkg)
        {
            uiController.ToggleAnimationPanel(animationsFound);   
        }

        environment.ResetModelAndCameraPosition();
    }
}
