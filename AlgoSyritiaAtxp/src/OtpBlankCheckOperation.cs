/*
 * Checks that OTP pages are blank by having the device compare them against an all-0xFF pattern.
 * The constructor builds one page of 0xFF and exposes it as RepeatData, with RepeatLength and
 * SliceSize both set to one page. Each slice opens a verify session in BeginWrite and closes it in
 * EndWrite, and either call throws on a failed response.
 */
using System;
using System.Collections.ObjectModel;
using AlgoApi;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoSyritiaAtxp
{
    [Serializable]
    public class OtpBlankCheckOperation : IRepeatDataV3
    {
        private AlgoAtxpAlgorithmSettings _parms;
        private AlgoFpgaApiv04 _api;
        private SQspiCommandParameters _readCommand;
        private byte[] buffer;
        private uint _memOffset;

        private bool _enabled = true;
        public OtpBlankCheckOperation(AlgoFpgaApiv04 api, AlgoAtxpAlgorithmSettings parameters,
            SQspiCommandParameters readCommand, uint memPageOffset)
        {
            _parms = parameters;
            _api = api;
            _readCommand = readCommand;
            _memOffset = memPageOffset;
            _enabled = true;
            // The array is sized once here from OtpPageSize.
            buffer = new Byte[_parms.OtpPageSize];
            for (var i = 0; i < _parms.OtpPageSize; i++)
            {
                buffer[i] = 0xFF;
            }
        }
        public string Name { get { return "Verify OTP"; } }

        public bool Optional { get { return true; } }

        public bool Enabled { get { return _enabled; } set { _enabled = value; } }

        public bool ModifiesDevice { get { return false; } }

        public long SliceSize { get { return (_parms.OtpPageSize); } }

        /// <summary>
        /// Both setters discard what is assigned, so the length and pattern stay fixed at one page
        /// of 0xFF.
        /// </summary>
        public long RepeatLength { get { return _parms.OtpPageSize; } set { ; } }

        public byte[] RepeatData { get { return buffer; } set { } }

        /// <summary>
        /// Nothing is set up per range; all addressing comes from each slice.
        /// </summary>
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {

        }

        public void BeginWrite(IMultiSlice slice)
        {
            // The device address is the slice offset plus the page offset given at construction;
            // e.g. offset 0x200 with page offset 0x1000 starts at 0x1200.
            var response = _api.BeginVerifyData(_readCommand, slice.NumberOfSlices,
                                                _parms.OtpPageSize,
                                                SliceSize,
                                                slice.SliceOffset + _memOffset, _parms.OtpPageSize);
            // Check response
            if (response.Fail)
                throw new ViperException(ErrorCodes.CrcReadFail_OTP_BlankVerify, string.Format("OTP BlankCheck - Page: {0} - {1}", slice.SliceOffset, response.ResponseString));

        }

        /// <summary>
        /// Closes the session BeginWrite opened; a failure reported here throws without the page
        /// number.
        /// </summary>
        public void EndWrite(IMultiSlice slice)
        {
            var response = _api.EndVerifyData();
            // Check response
            if (response.Fail)
                throw new ViperException(ErrorCodes.CrcReadFail_OTP_BlankVerify, "OTP BlankCheck " + response.ResponseString);
        }

        public void EndRange()
        {

        }
        public void EndRange(Int32[] rangeCrcs)
        {
            // do nothing
        }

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
