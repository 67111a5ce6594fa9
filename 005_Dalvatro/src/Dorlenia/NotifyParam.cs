/*
 * Observable value holders. NotifyParam raises valueChanged when its value really changes, and
 * RangedNotifyParam adds stored min, max and step values. LinkedNotifyParam keeps a float
 * parameter in two-way sync with another one through a scale factor, with each subscribed to the
 * other's event.
 */
using System;
using System.Collections.Generic;

namespace Dorlenia
{
    public class NotifyParam<T>
    {
        private T _value;

        public event VoidEvent valueChanged;

        public T Value
        {
            get { return _value; }
            set
            {
                T oldValue = _value;
                _value = value;

                // Handlers run only when subscribers exist and the default equality comparer sees
                // a different value, so assigning the same value is silent.
                if (valueChanged != null && !EqualityComparer<T>.Default.Equals(_value, oldValue))
                    valueChanged();
            }
        }

        public NotifyParam(T val)
        {
            _value = val;
        }

        public void ResetEvents() 
        {
            // Drops every subscriber, including the handlers a LinkedNotifyParam attached, which
            // breaks such a link.
            valueChanged = null;
        }

        public static implicit operator T(NotifyParam<T> param)
        {
            return param.Value;
        }
    }

    public class RangedNotifyParam<T> : NotifyParam<T>
    {
        /// <summary>
        /// The bounds are plain storage; assigning Value does not clamp to them.
        /// </summary>
        private T _minValue;
        private T _maxValue;
        private T _step;

        public RangedNotifyParam(T val) : base(val) { }

        public T minValue
        {
            get { return _minValue; }
            set { _minValue = value; }
        }

        public T maxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; }
        }

        public T step
        {
            get { return _step; }
            set { _step = value; }
        }
    }

    public class LinkedNotifyParam : RangedNotifyParam<float>
    {
        private NotifyParam<float> originalParam;
        private float scaleFactor = 1f;

        public LinkedNotifyParam(NotifyParam<float> original, float scale = 1f) : base(original.Value * scale)
        {
            originalParam = original;
            scaleFactor = scale;

            // Subscribes in both directions; the round trip stops when the echoed value equals the
            // current one and so raises no event. With scale 100, an original of 0.5 shows 50
            // here, and setting 75 here writes 0.75 back.
            valueChanged += CopySelfToOriginal;
            originalParam.valueChanged += CopyOriginalToSelf;
        }

        public LinkedNotifyParam(RangedNotifyParam<float> original, float scale = 1f) : base(original.Value * scale)
        {
            originalParam = original;
            scaleFactor = scale;
            // Range values are scaled once here and are not updated if the original's range
            // changes later.
            this.minValue = original.minValue * scaleFactor;
            this.maxValue = original.maxValue * scaleFactor;
            this.step = original.step * scaleFactor;

            valueChanged += CopySelfToOriginal;
            originalParam.valueChanged += CopyOriginalToSelf;
        }

        /// <summary>
        /// Unsubscribes in both directions; until this runs, the original keeps a reference to this
        /// object through its event.
        /// </summary>
        public void Unlink()
        {
            valueChanged -= CopySelfToOriginal;
            originalParam.valueChanged -= CopyOriginalToSelf;
        }

        private void CopyOriginalToSelf()
        {
            this.Value = originalParam.Value * scaleFactor;
        }

        private void CopySelfToOriginal()
        {
            originalParam.Value = this.Value / scaleFactor;
        }
    }
}
