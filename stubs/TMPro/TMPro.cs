// Stand-in for TextMesh Pro's text and dropdown (TMPro is not here).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        private int _value;
        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        // Kept within the options, as TextMesh Pro does; a change is told to onValueChanged.
        public int value
        {
            get => _value;
            set
            {
                if (Choose(value)) onValueChanged.Invoke(_value);
            }
        }

        public void SetValueWithoutNotify(int input) => Choose(input);

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
        }

        private bool Choose(int input)
        {
            int old = _value;
            _value = Math.Clamp(input, 0, Math.Max(options.Count - 1, 0));
            return _value != old;
        }
    }
}
