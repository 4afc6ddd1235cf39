/*
 * Verifies programmed OTP pages against the data the caller supplies, one slice at a time.
 * BeginWrite opens a device verify session with the read command at the slice offset plus the page
 * offset, and EndWrite closes it. A failed response from either throws a ViperException with
 * StrataDeviceError, while the range calls keep no state.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using AlgoApi;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoSyritiaAtxp
{
    [Serializable]
    public class OtpVerifyOperation : IConsumeDataV3
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        private AlgoAtxpAlgorithmSettings _parms;
        private AlgoFpgaApiv04 _api;
        private SQspiCommandParameters _progVerifyCommand;
        private SQspiCommandParameters _readCommand;
        private uint _memOffset;

        private bool _enabled = true;
        public OtpVerifyOperation(AlgoFpgaApiv04 api, AlgoAtxpAlgorithmSettings parameters, SQspiCommandParameters readCommand,
            SQspiCommandParameters progVerifyCommand, uint memPageOffset)
        {
            _parms = parameters;
            _api = api;
            _readCommand = readCommand;
            _progVerifyCommand = progVerifyCommand;
            _memOffset = memPageOffset;
            _enabled = true;
        }
        public string Name { get { return "Verify"; } }
        public bool Optional { get { return true; } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public bool ModifiesDevice { get { return false; } }
        /// <summary>
        /// A slice is one OTP page, matching the length given to the device.
        /// </summary>
        public long SliceSize { get { return (_parms.OtpPageSize); } }

        public void BeginRange(DataIO.Viper.DriverInterface.Driver.IMemoryRegion region, long startSliceIndex)
        {

        }

        public void BeginWrite(IMultiSlice slice)
        {
            // Same call shape as the blank check: slice count, page size as slice length,
            // SliceSize, start address and page size; e.g. slice offset 4 with page offset 0x100
            // verifies from 0x104.
            var response = _api.BeginVerifyData(_readCommand, slice.NumberOfSlices, _parms.OtpPageSize,
                SliceSize,
                slice.SliceOffset + _memOffset, _parms.OtpPageSize);
            // Check response
            if (response.Fail)
                throw new ViperException(ErrorCodes.StrataDeviceError, string.Format("OTP Verify - Page: {0} - {1}", slice.SliceOffset, response.ResponseString));

        }

        public void EndWrite(IMultiSlice slice)
        {
            // A failure reported when the session closes throws without the page number that
            // BeginWrite includes.
            var response = _api.EndVerifyData();
            // Check response
            if (response.Fail)
                throw new ViperException(ErrorCodes.StrataDeviceError, "OTP Verify " + response.ResponseString);
        }

        public void EndRange()
        {

        }
        /// <summary>
        /// The range CRCs are ignored.
        /// </summary>
        public void EndRange(Int32[] rangeCrcs)
        {
            // do nothing
        }

        /// <summary>
        /// Validation, test and the string hooks are inert.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }
        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }
    }
}
