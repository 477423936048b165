// Stand-ins for the holographic display's SDK (not here). The communicator does real messaging, as
// UDP datagrams on the loopback address; the display itself is a device stand-in.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace LookingGlass
{
    public class InterProcessCommunicator : MonoBehaviour
    {
        // 0 leaves a port unset: nothing is sent, or nothing received.
        public int sendPort;
        public int receivePort;
        public event Action<string> OnMessageReceived;
        private UdpClient client;

        // Listening from Awake on, so neither window loses the other's start-up messages.
        private void Awake() => client = new UdpClient(new IPEndPoint(IPAddress.Loopback, receivePort));
        private void OnDestroy() => client.Close();

        public void SendData(string message)
        {
            if (sendPort == 0) return;
            byte[] data = Encoding.UTF8.GetBytes(message);
            client.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, sendPort));
        }

        // Loopback delivery is immediate, so every datagram sent so far is waiting here.
        private void Update()
        {
            IPEndPoint from = null;
            while (receivePort != 0 && client.Available > 0)
            {
                OnMessageReceived?.Invoke(Encoding.UTF8.GetString(client.Receive(ref from)));
            }
        }
    }

    public class CameraProperties
    {
        public float Size = 5;
    }

    public class HologramCamera : MonoBehaviour
    {
        // The active window's hologram camera.
        public static HologramCamera Instance => FindObjectOfType<HologramCamera>();
        public CameraProperties CameraProperties { get; } = new CameraProperties();
    }

    public class Cursor3D : MonoBehaviour
    {
        public GameObject cursorGameObject;
    }

    // The count of connected displays is the setting LKG_DISPLAY_COUNT (0 when unset), read again
    // on Reconnect.
    public static class LKGDisplaySystem
    {
        private static int count = ReadCount();
        private static int ReadCount() => int.TryParse(Environment.GetEnvironmentVariable("LKG_DISPLAY_COUNT"), out int n) ? n : 0;

        public static bool IsLoading => false;
        public static int LKGDisplayCount => count;
        public static Task WaitForCalibrations() => Task.CompletedTask;

        public static Task Reconnect()
        {
            count = ReadCount();
            return Task.CompletedTask;
        }
    }

    // Orbits its transform while mouse button 0 drags, and zooms the hologram on scroll.
    public class OrbitControl : MonoBehaviour
    {
        private const float DegreesPerPixel = 0.25f;
        private bool dragging;
        private Vector3 lastMousePosition;

        // The input that the window passes in, in place of the engine's.
        public static class Input
        {
            public static Vector3 _mousePosition;
            public static int _touchCount;
            public static float _mouseScrollChange;
            public static bool[] _mouseButton = new bool[5];
            public static bool[] _mouseButtonDown = new bool[5];
            public static bool[] _mouseButtonUp = new bool[5];
            public static Touch[] _touches = new Touch[5];
        }

        private void Update()
        {
            // A drag starts only on a button-down, and lasts while the button stays held.
            if (Input._mouseButtonDown[0])
            {
                dragging = true;
            }
            else if (dragging && Input._mouseButton[0])
            {
                Vector3 moved = Input._mousePosition - lastMousePosition;
                transform.Rotate(-moved.y * DegreesPerPixel, moved.x * DegreesPerPixel, 0);
            }
            else
            {
                dragging = false;
            }
            lastMousePosition = Input._mousePosition;
            HologramCamera.Instance.CameraProperties.Size -= Input._mouseScrollChange;
        }
    }
}
