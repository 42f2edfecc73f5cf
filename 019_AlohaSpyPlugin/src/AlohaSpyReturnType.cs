/*
 * Carries the numeric result code and accompanying data that Translate hands back to the host. The
 * code is returned both as Result and as GetMessageError text, and GetErrorForPos always returns
 * null.
 */
using ForwardContracts;

namespace AlohaSpyPlugin
{
    public class AlohaSpyReturnType : IReturnType
    {
        private int _errorType;
        private object _errorData;

        public AlohaSpyReturnType(int errorType, object errorData)
        {
            _errorType = errorType;
            _errorData = errorData;
        }

        public object GetErrorData()
        {
            return _errorData;
        }

        public object GetErrorForPos()
        {
            return null;
        }

        public string GetMessageError()
        {
            return _errorType.ToString();
        }

        public long Result()
        {
            return _errorType;
        }
    }
}
