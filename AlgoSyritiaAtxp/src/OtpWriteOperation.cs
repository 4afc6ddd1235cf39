/*
 * Programs OTP pages from the caller's data, one slice at a time. BeginWrite starts a device write
 * with the write command at the slice offset plus the page offset, and EndWrite closes the
 * transfer through EndVerifyData. A failed response from either throws a ViperException with
 * CrcReadFail_OTP_Vrfy. This is the only OTP operation here that reports ModifiesDevice as true.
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
    public class OtpWriteOperation : IConsumeData
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        private AlgoAtxpAlgorithmSettings _parms;
        private AlgoFpgaApiv04 _api;
        private SQspiCommandParameters _writeCommand;
        private uint _memOffset;

        private bool enabled = true;

        public OtpWriteOperation(AlgoFpgaApiv04 api, AlgoAtxpAlgorithmSettings parameters, SQspiCommandParameters writeCommand, uint memPageOffset)
        {
            _parms = parameters;
            _api = api;
            _writeCommand = writeCommand;
            _memOffset = memPageOffset;
            enabled = true;
        }
        public string Name { get { return "Program"; } }

        public bool Optional { get { return true; } }

        public bool Enabled { get { return enabled; } set { enabled = value; } }

        public bool ModifiesDevice { get { return true; } }
        
        /// <summary>
        /// A slice is one OTP page, the same size passed to BeginWriteData.
        /// </summary>
        public long SliceSize
        {
            get
            {
                return (_parms.OtpPageSize);
            }
        }

        /// <summary>
        /// No per-range setup; each slice carries its own address.
        /// </summary>
        public void BeginRange(DataIO.Viper.DriverInterface.Driver.IMemoryRegion region, long startSliceIndex)
        {

        }

        public void BeginWrite(DataIO.Viper.DriverInterface.Driver.IMultiSlice slice)
        {
            // Arguments are the command, slice count, page size, start address and page size
            // again; e.g. slice offset 0x40 with page offset 0x800 writes from 0x840.
            var response = _api.BeginWriteData(_writeCommand,
                                                slice.NumberOfSlices,
                                                _parms.OtpPageSize,
                                                slice.SliceOffset + _memOffset,
                                                _parms.OtpPageSize);
            // Check response
            if (response.Fail)
                throw new ViperException(ErrorCodes.CrcReadFail_OTP_Vrfy, string.Format("OTP Program - Address: {0} - {1}", slice.SliceOffset, response.ResponseString));

        }

        public void EndWrite(IMultiSlice slice)
        {
            // On failure the message carries the response text and the raw response value as eight
            // hex digits, so a value of 31 prints as 0x0000001F.
            var response = _api.EndVerifyData();
            // Check response
            if (response.Fail)
                throw new ViperException(ErrorCodes.CrcReadFail_OTP_Vrfy, string.Format("OTP Program {0} - Status:0x{1:X8}", response.ResponseString, response.ResponseValue));
        }

        public void EndRange()
        {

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
