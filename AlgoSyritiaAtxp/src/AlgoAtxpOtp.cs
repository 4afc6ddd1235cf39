/*
 * An OTP memory region whose pages each hold OtpPageSize bytes taken from the shared settings. The
 * constructor registers write, read and verify operations in that order, plus a blank check, all
 * built with the same API, settings and page offset.
 */
namespace AlgoSyritiaAtxp
{
    using System.Collections.Generic;
    using AlgoApi;
    using DorvaTix;
    using DataIO.Viper.DriverBase.Driver;
    using DataIO.Viper.DriverInterface.Driver;

    public class AlgoAtxpOtp : MemoryRegionV4
    {
        public AlgoAtxpOtp(string name, long otpPages, IDictionary<string, string> regionFeature, AlgoFpgaApiv04 api, AlgoAtxpAlgorithmSettings parameters, SQspiCommandParameters readCommand, SQspiCommandParameters progVerifyCommand, SQspiCommandParameters writeCommand, uint memPageOffset = 0)
            : base(name, otpPages, parameters.OtpPageSize, 0, 0xFF, parameters.OtpPageSize, false, 0L, regionFeature)
        {
            /* add write opeation */
            this.Operations.Add(new OtpWriteOperation(api, parameters, writeCommand, memPageOffset));
            /* add read operation */
            this.Operations.Add(new OtpReadOperation(api, parameters, readCommand, memPageOffset));
            /* add verify operation */
            this.Operations.Add(new OtpVerifyOperation(api, parameters, readCommand, progVerifyCommand, memPageOffset));

            // The blank check is given progVerifyCommand, while verify gets both commands; Init
            // passes the OTP read command for both.
            this.BlankCheckOperation.Add(new OtpBlankCheckOperation(api, parameters, progVerifyCommand, memPageOffset));
        }
    }
}
