using LookingGlass;
using UnityEngine;

/// <summary>
/// The scene around the model: light, backgrounds and the reset of model and camera. The desktop
/// window applies its own changes directly and sends them on; the holographic window applies what
/// it receives.
/// </summary>
public class MV_Environment : MonoBehaviour
{
    public InterProcessCommunicator ipc;
    public bool isLkg;

    public Transform modelHolder;
    public Transform cameraRig;
    public Light sceneLight;

    public DynamicBox dynamicBox;
    public GameObject curvedBackground;
    public GameObject simpleBackground;
    public GameObject spotlightBackground;

    private void Start()
    {
        if (isLkg)
        {
            ipc.OnMessageReceived += MessageReceived;
        }
    }

    private void OnDestroy()
    {
        if (isLkg)
        {
            ipc.OnMessageReceived -= MessageReceived;
        }
    }

    private void MessageReceived(string message)
    {
        // "SetLightIntensity:v", "BackgroundValue:n" and "BackgroundDepthValue:Box|Curved|Simple:z"
        string[] parts = message.Split(':');

        if (parts[0] == "SetLightIntensity")
        {
            SetLightIntensity(float.Parse(parts[1]));
        }
        else if (parts[0] == "BackgroundValue")
        {
            BackgroundHandler(int.Parse(parts[1]));
        }
        else if (parts[0] == "BackgroundDepthValue")
        {
            float z = float.Parse(parts[2]);
            switch (parts[1])
            {
                case "Box":
                    dynamicBox.ChangeBackWallZ(z);
                    break;
                case "Curved":
                    ChangeCurvedBackgroundDepth(z);
                    break;
                case "Simple":
                    ChangeSimpleBackgroundDepth(z);
                    break;
            }
        }
    }

    public void ResetModelAndCameraPosition()
    {
        modelHolder.position = Vector3.zero;
        modelHolder.rotation = Quaternion.identity;
        cameraRig.position = Vector3.zero;
        cameraRig.rotation = Quaternion.identity;
    }

    public void SetLightIntensity(float value)
    {
        sceneLight.intensity = value;
    }

    public void BackgroundHandler(int value)
    {
        // 0 box, 1 curved, 2 simple, 3 spotlight: only the chosen one is shown. 4 is none, so all
        // stay hidden.
        GameObject[] backgrounds = { dynamicBox.gameObject, curvedBackground, simpleBackground, spotlightBackground };
        for (int i = 0; i < backgrounds.Length; i++)
        {
            backgrounds[i].SetActive(i == value);
        }
    }

    public void ChangeCurvedBackgroundDepth(float z)
    {
        SetZ(curvedBackground.transform, z);
    }

    public void ChangeSimpleBackgroundDepth(float z)
    {
        SetZ(simpleBackground.transform, z);
    }

    public static void SetZ(Transform target, float z)
    {
        Vector3 position = target.localPosition;
        position.z = z;
        target.localPosition = position;
    }
}
