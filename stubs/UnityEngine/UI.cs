// Stand-in for UnityEngine.Events (UnityEvent, UnityEvent<T>) and UnityEngine.UI (Button, Slider, Image).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy();
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToList())
            {
                Engine.Run(() => call());
            }
        }

        internal override UnityEventBase Copy()
        {
            var copy = (UnityEvent)Activator.CreateInstance(GetType());
            copy.listeners.AddRange(listeners);
            return copy;
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToList())
            {
                Engine.Run(() => call(arg0));
            }
        }

        internal override UnityEventBase Copy()
        {
            var copy = (UnityEvent<T0>)Activator.CreateInstance(GetType());
            copy.listeners.AddRange(listeners);
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : MonoBehaviour
    {
        /// <summary>
        /// A plain field: setting it neither clamps it to the slider's range nor raises
        /// onValueChanged, as Unity's Slider.value does.
        /// </summary>
        public float value;
        public float maxValue = 1f;
    }

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
    }
}
