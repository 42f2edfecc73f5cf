/*
 * GetSetInProcs<T>: one option value of the control. Until it is bound to a native getter and
 * setter the value is only cached; once bound, reads and writes go to the native object, and
 * SetCashedValue pushes a value cached in the meantime. Reset unbinds it again.
 */
using System;

namespace CommonTools
{
    internal class GetSetInProcs<T>
    {
        private long _handle;
        private Func<long, T> _getter;
        private Action<long, T> _setter;
        private T _cashedValue;
        private bool _hasCashedValue;

        public void InitGetSetInProcs(long handle, Func<long, T> getter, Action<long, T> setter)
        {
            _handle = handle;
            _getter = getter;
            _setter = setter;
        }

        public void SetValue(T value)
        {
            _cashedValue = value;
            _hasCashedValue = true;
            if (_setter != null)
                _setter(_handle, value);
        }

        public T GetValue()
        {
            return _getter != null ? _getter(_handle) : _cashedValue;
        }

        public void SetCashedValue()
        {
            if (_setter != null && _hasCashedValue)
                _setter(_handle, _cashedValue);
        }

        public void Reset()
        {
            _handle = 0;
            _getter = null;
            _setter = null;
        }
    }
}
