using System;

namespace XlDeviceAccess.Shared
{
    /// <summary>
    /// Turns the library's negative status codes into exceptions whose messages name the matching
    /// constant.
    /// </summary>
    public class DeviceRpcException : Exception
    {
        // taken from `Main\Src\Vxd.h`
        const int kFailure = -1;                   // generic failure
        const int kNotImplemented = -2;            // procedure is not implemented (in server)
        const int kProtocolNotAvailable = -3;      // TCP and UDP not available (Win95)
        const int kAddressInUse = -4;              // address already in use
        const int kAddressNotAvailable = -5;       // address not available or incorrect
        const int kTimeout = -6;                   // operation has timed out, or no participant responded
        const int kTargetUnreachable = -7;         // time out, ICMP down
        const int kConnectionRefused = -8;         // server not running, or already working with a client
        const int kConnectionHandleInvalid = -9;   // invalid connection handle
        const int kNotInitialized = -10;           // ASAP not initialized, call VSInit first
        const int kOutOfMemory = -11;              // malloc returned NULL
        const int kParameterIsNull = -12;          // parm passed was NULL
        const int kObjectNotFound = -13;           // server object not found
        const int kWrongType = -14;                // server object found, but wrong type
        const int kWrongVersion = -15;             // server object found, but wrong version
        const int kWrongUUID = -16;                // server object found, but wrong UUID
        const int kInvalidObjectName = -17;        // when registering object, name was NULL
        const int kConnectionBroken = -18;         // connection reset by peer
        const int kInvalidPortName = -19;          // Port name will not work.
        const int kInvalidReturnCode = -20;        // method call returned kInvalidReturnCode
        const int kHostNotFound = -21;             // gethostbyname() hostname or service not known

        public DeviceRpcException(int errorCode)
            :base(ConstantName(errorCode).Substring(1))
        {
            ErrorCode = errorCode;
        }

        public DeviceRpcException(string function, int errorCode)
            : base($"Function {function} failed with error code: [{errorCode} - {ConstantName(errorCode)}]")
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }

        private static string ConstantName(int code)
        {
            switch (code) {
                case kFailure: return nameof(kFailure);
                case kNotImplemented: return nameof(kNotImplemented);
                case kProtocolNotAvailable: return nameof(kProtocolNotAvailable);
                case kAddressInUse: return nameof(kAddressInUse);
                case kAddressNotAvailable: return nameof(kAddressNotAvailable);
                case kTimeout: return nameof(kTimeout);
                case kTargetUnreachable: return nameof(kTargetUnreachable);
                case kConnectionRefused: return nameof(kConnectionRefused);
                case kConnectionHandleInvalid: return nameof(kConnectionHandleInvalid);
                case kNotInitialized: return nameof(kNotInitialized);
                case kOutOfMemory: return nameof(kOutOfMemory);
                case kParameterIsNull: return nameof(kParameterIsNull);
                case kObjectNotFound: return nameof(kObjectNotFound);
                case kWrongType: return nameof(kWrongType);
                case kWrongVersion: return nameof(kWrongVersion);
                case kWrongUUID: return nameof(kWrongUUID);
                case kInvalidObjectName: return nameof(kInvalidObjectName);
                case kConnectionBroken: return nameof(kConnectionBroken);
                case kInvalidPortName: return nameof(kInvalidPortName);
                case kInvalidReturnCode: return nameof(kInvalidReturnCode);
                case kHostNotFound: return nameof(kHostNotFound);
                // The "k" prefix keeps the single-argument constructor's Substring(1) consistent
                // for unknown codes too.
                default: return $"kUnknown Error Code: {code}";
            }
        }
    }
}
