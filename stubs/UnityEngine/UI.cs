// Stand-in for Unity's UI, events and the engine packages that the scripts name (UnityEngine is not
// here): only the members that the scripts, the example and the other stubs use.
using System;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private Action listeners;
        public void AddListener(Action call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private Action<T0> listeners;
        public void AddListener(Action<T0> call) => listeners += call;
        public void RemoveAllListeners() => listeners = null;
        public void Invoke(T0 arg0) => listeners?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Image image;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Selectable
    {
        private float _value;
        public float minValue;
        public float maxValue = 1;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        // Kept between minValue and maxValue; a change is told to onValueChanged.
        public float value
        {
            get => _value;
            set
            {
                value = Math.Clamp(value, minValue, maxValue);
                if (value == _value) return;
                _value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Toggle : Selectable { }

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessLayer : MonoBehaviour { }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        // What the engine's analytics would collect is not sent anywhere here; this records that
        // collection began.
        public static bool initialized { get; private set; }
        public static void ResumeInitialization() => initialized = true;
    }
}

namespace UnityEngine.Networking { }
namespace UnityEngine.Serialization { }
