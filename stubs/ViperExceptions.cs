// Stand-in for the programmer host's exception type and its error codes.
namespace ViperExceptions
{
    using System;

    public class ViperException : Exception
    {
        public ViperException(Enum code, string message) : base(message)
        {
            Code = code;
        }

        public Enum Code { get; }
    }

    public enum ErrorCodes
    {
        InvalidRequest = 1,
        UnexpectedFailure,
        AlgoMicroFailed,
        ImproperPowerup,
        ImproperId,
        UnsupportedDevice,
        CrcReadFail_OTP_BlankVerify,
        CrcReadFail_OTP_Vrfy,
        StrataDeviceError,
        DeviceBlankCheckFailure,
        DeviceVerifyFailure,
        DeviceProgramFailure,
        RegWriteFailure,
        RegVerifyFailure,
        UnableToReadUniqueId,
        UnableToSetKey,
        ValueValidatingFailed
    }
}
