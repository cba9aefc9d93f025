/*
 * Wraps a database-utility failure in an exception that also carries a DBUtilityErrorType.
 * Constructors that take no type default it to GeneralError. Across serialization, GetObjectData
 * writes the type under "_errorType" and the protected constructor reads it back, so the two must
 * keep the same key.
 */
namespace DBUtility.Exception {
    using System;
    using System.Runtime.Serialization;

    [Serializable()]
    public class DBUtilityException : System.Exception {
        public DBUtilityException()
            : base() {
            ErrorType = DBUtilityErrorType.GeneralError;
        }
        public DBUtilityException(string pMessage)
            : base(pMessage) {
            ErrorType = DBUtilityErrorType.GeneralError;
        }
        public DBUtilityException(string pMessage, System.Exception pException)
            : base(pMessage, pException) {
            ErrorType = DBUtilityErrorType.GeneralError;
        }
        public DBUtilityException(DBUtilityErrorType pErrorType, string pMessage)
            : base(pMessage) {
            ErrorType = pErrorType;
        }
        public DBUtilityException(DBUtilityErrorType pErrorType, string pMessage, System.Exception pException)
            : base(pMessage, pException) {
            ErrorType = pErrorType;
        }

        protected DBUtilityException(SerializationInfo pInfo, StreamingContext pContext)
            : base(pInfo, pContext) {
            // Set first so the property still holds GeneralError when pInfo is null.
            ErrorType = DBUtilityErrorType.GeneralError;
            if (pInfo != null) {
                // The key must match the one written in GetObjectData, or the lookup throws a
                // SerializationException.
                ErrorType = (DBUtilityErrorType)pInfo.GetValue("_errorType", typeof(DBUtilityErrorType));
            }
        }

        public DBUtilityErrorType ErrorType { get; private set; }

        public override void GetObjectData(SerializationInfo pInfo, StreamingContext pContext) {
            base.GetObjectData(pInfo, pContext);
            // The base call comes first so the message and inner exception are saved along with
            // the error type.
            pInfo.AddValue("_errorType", ErrorType, ErrorType.GetType());
        }
    }
}
