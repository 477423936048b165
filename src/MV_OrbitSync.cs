/*
 * Keeps the control window's view in step with the display window's orbit. When isLkg is true,
 * Update sends this transform's rotation and position and the hologram camera's size every frame.
 * When isLkg is false, MessageReceived copies those values onto this transform. It then places the
 * first child along the local back axis, at a distance derived from that size and camera2D's field
 * of view.
 */
using LookingGlass;
using UnityEngine;
using UnityEngine.Serialization;
using WebSocketSharp.Server;

public class MV_OrbitSync : MonoBehaviour
{
    public class MessageOrbitSync
    {
        public const string typeName = "MessageOrbitSync";
        public Quaternion rotation;
        public Vector3 position;
        public float size;
        public string AsMessageObjectString()
        {
            return JsonUtility.ToJson(new MV_LoadModel.MessageObject() 
            { type = typeName, data =  JsonUtility.ToJson(this) });
        }
    }

    public InterProcessCommunicator ipc;
    public bool isLkg;
    public Camera camera2D;
    public float size;
    
    private void Start()
    {
        if (!isLkg)
        {
            // The subscription is the reverse of the sender check in Update, so each window only
            // sends or only receives.
            ipc.OnMessageReceived += MessageReceived;
        }
    }
    
    private void OnDestroy()
    {
        if (!isLkg)
        {
            ipc.OnMessageReceived -= MessageReceived;
        }
    }

    private void Update()
    {
        if (isLkg)
        {
            MessageOrbitSync messageData = new MessageOrbitSync
            {
                rotation = transform.rotation,
                position = transform.position,
                size = HologramCamera.Instance.CameraProperties.Size
            };
            ipc.SendData(messageData.AsMessageObjectString());
        }
    }

    private void MessageReceived(string message)
    {
        try
        {
            if (!isLkg)
            {
                MV_LoadModel.MessageObject messageObj = JsonUtility.FromJson<MV_LoadModel.MessageObject>(message);
                if (messageObj.type == MessageOrbitSync.typeName)
                {
                    MessageOrbitSync data = JsonUtility.FromJson<MessageOrbitSync>(messageObj.data);
                    transform.position = data.position;
                    transform.rotation = data.rotation;
                    size = data.size;
                    // Gives the distance at which a view with camera2D's field of view spans size
                    // on each side of centre. For example, size 5 with a 60 degree fov gives 5 /
                    // tan(30°) ≈ 8.66.
                    float dist = (data.size / Mathf.Tan(0.5f * camera2D.fieldOfView * Mathf.Deg2Rad));
                    // Needs at least one child, which is set at (0, 0, -dist) in this object's
                    // local space.
                    transform.GetChild(0).localPosition = Vector3.back * dist;
                }
            }
        }
        catch
        {
            Debug.Log("got a orbit sync message that couldn't be parsed");
        }
    }
}
