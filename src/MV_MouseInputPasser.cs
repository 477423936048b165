/*
 * Mirrors mouse and touch input from the control window to the display window. When isLkg is
 * false, Update samples the input each frame, packs it into a MessageInputData and sends it over
 * ipc inside the shared type/data envelope. When isLkg is true, MessageReceived unpacks it into
 * the static OrbitControl.Input fields in place of live input. The pointer enter and exit handlers
 * set isOverPanel, which decides whether new presses and scroll are forwarded.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using WebSocketSharp.Server;
using System.Net.Sockets;
using LookingGlass;

public class MV_MouseInputPasser : MonoBehaviour
{
    /// <summary>
    /// Starts true so input is forwarded in full until the first pointer exit event arrives.
    /// </summary>
    private bool isOverPanel = true;
    public InterProcessCommunicator ipc;
    public bool isLkg;

    public class MessageInputData
    {
        public Vector3 _mousePosition;
        /// <summary>
        /// Each array has five slots, one per mouse button index 0 to 4, and the receiver reads all
        /// five, so the lengths must match on both sides.
        /// </summary>
        public bool[] _mouseButton = new bool[5];
        public bool[] _mouseButtonDown = new bool[5];
        public bool[] _mouseButtonUp = new bool[5];
        public float _mouseScrollChange;
        public int _touchCount;
        /// <summary>
        /// The sender fills only the first touchCount slots, up to five.
        /// </summary>
        public Touch[] _touches = new Touch[5];
        public const string typeName = "MessageInputData";
        
        [Serializable]
        public class Touch
        {
            public Vector2 position;
            public TouchPhase phase;
        }
        
        public string AsMessageObjectString()
        {
            // Nests this object's JSON as a string in the data field of the envelope MV_LoadModel
            // also uses, so a receiver can switch on type before parsing data.
            return JsonUtility.ToJson(new MV_LoadModel.MessageObject { type = typeName, data =  JsonUtility.ToJson(this) });
        }
    }
    
    public void OnPointerEnter(BaseEventData data)
    {
        isOverPanel = true;
        Debug.Log("POINTER ENTER");
    }
    
    public void OnPointerExit(BaseEventData data)
    {
        isOverPanel = false;
        Debug.Log("POINTER EXIT");
    }
    
    public OrbitControl orbitControl;
    // Start is called before the first frame update
    void Start()
    {
        // Only the display window listens, because the control window is the one that sends.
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

    // Update is called once per frame
    void Update()
    {
        if (!isLkg)
        {
            MessageInputData messageData = new MessageInputData();
            // Away from the panel, scroll and button-down keep their defaults of zero and false,
            // so no new drag or zoom starts. Held and released buttons still pass through, so a
            // drag begun over the panel can end.
            if (isOverPanel)
            {
                messageData._mousePosition = Input.mousePosition;
                messageData._touchCount = Input.touchCount;
                messageData._mouseScrollChange = Input.GetAxis("Mouse ScrollWheel");
                for (int i = 0; i < 5; ++i)
                {
                    messageData._mouseButton[i] = Input.GetMouseButton(i);
                    messageData._mouseButtonDown[i] = Input.GetMouseButtonDown(i);
                    messageData._mouseButtonUp[i] = Input.GetMouseButtonUp(i);
                    if (Input.touchCount > i)
                    {
                        Touch t = Input.GetTouch(i);
                        messageData._touches[i] = new MessageInputData.Touch();
                        messageData._touches[i].position = t.position;
                        messageData._touches[i].phase = t.phase;
                    }
                }
            }
            else
            {
                messageData._mousePosition = Input.mousePosition;
                messageData._touchCount = Input.touchCount;
                for (int i = 0; i < 5; ++i)
                {
                    messageData._mouseButton[i] = Input.GetMouseButton(i);
                    messageData._mouseButtonUp[i] = Input.GetMouseButtonUp(i);
                    if (Input.touchCount > i)
                    {
                        Touch t = Input.GetTouch(i);
                        messageData._touches[i] = new MessageInputData.Touch();
                        messageData._touches[i].position = t.position;
                        messageData._touches[i].phase = t.phase;
                    }
                }
            }

            // Sent every frame even when nothing changed, so the display window's copy follows the
            // current state frame by frame.
            ipc.SendData(messageData.AsMessageObjectString());
        }
    }

    private void MessageReceived(string message)
    {
        try
        {
            MV_LoadModel.MessageObject messageObj = JsonUtility.FromJson<MV_LoadModel.MessageObject>(message);
            
            if (messageObj.type == MessageInputData.typeName)
            {
                MessageInputData data = JsonUtility.FromJson<MessageInputData>(messageObj.data);
                // Overwrites the static fields of OrbitControl.Input with the sender's values.
                OrbitControl.Input._mousePosition = data._mousePosition;
                OrbitControl.Input._touchCount = data._touchCount;
                OrbitControl.Input._mouseScrollChange = data._mouseScrollChange;
                for (int i = 0; i < 5; ++i)
                {
                    OrbitControl.Input._mouseButton[i] = data._mouseButton[i];
                    OrbitControl.Input._mouseButtonDown[i] = data._mouseButtonDown[i];
                    OrbitControl.Input._mouseButtonUp[i] = data._mouseButtonUp[i];
                    // Copies all five touch slots, including those past the sender's touch count.
                    // If parsing or copying fails, the catch below drops the message with a log
                    // line.
                    OrbitControl.Input._touches[i] = new Touch()
                    {
                        position = data._touches[i].position,
                        phase = data._touches[i].phase
                    };
                }
            }
        }
        catch
        {
            Debug.Log("got a message in mouse input passer it couldn't parse");
        }
    }
}
