/*
 * Reads OTP pages from the device into the data slices the caller supplies. BeginRange records the
 * region and a start offset. Read then fetches each slice's pages at the slice offset plus the
 * page offset, checks the response and resets the command interface. BeginRange must come before
 * Read, because Read takes the slice size from the stored region.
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
	internal class OtpReadOperation : IProduceData
	{
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
	    private AlgoFpgaApiv04 _api;
	    private AlgoAtxpAlgorithmSettings _parms;
	    private IMemoryRegion _currentRegion;
	    private SQspiCommandParameters _readCommand;
        private Int64 _pageSize;
	    private UInt32 _startOffset = 0;
	    private UInt32 _memOffset;

	    public bool Optional
	    {
	        get { return true; }
	    }
        public Boolean Enabled { get; set; }
        public String Name {get { return "Read OTP";}}
	    public bool ModifiesDevice
	    {
	        get { return false; }
	    }
	    public OtpReadOperation(AlgoFpgaApiv04 api, AlgoAtxpAlgorithmSettings parameters, SQspiCommandParameters readCommand, uint memPageOffset)
		{
		    _api = api;
		    _parms = parameters;
		    _pageSize = _parms.OtpPageSize;
            _readCommand = readCommand;
		    _memOffset = memPageOffset;
            Enabled = true;
        }

		public void BeginRange(DataIO.Viper.DriverInterface.Driver.IMemoryRegion region, long startSliceIndex)
		{
			_currentRegion = region;
			// Byte offset of the first slice, e.g. start index 3 with 64-byte pages gives 192
			// (0xC0); it appears only in the first log line.
			_startOffset = (uint) (startSliceIndex*_parms.OtpPageSize);
		}

		public void Read(DataIO.Viper.DriverInterface.Driver.IMultiSlice dataSlice)
		{
			Logger.Info("   DUT{0}  **** OTP Read Operation **** - Read @ 0x{1:X} - Page Size: 0x{2:X} ", _parms.DutId, _startOffset, _parms.OtpPageSize);
			Logger.Info("   DUT{0}  **** OTP Read Operation **** - Length:0x{1:X}, NumOfSlice:0x{2:X}, SliceOffset:{3:X} ", _parms.DutId, dataSlice.Length, dataSlice.NumberOfSlices, dataSlice.SliceOffset);
		    // Arguments are address, slice count, region slice size, page size, destination buffer
		    // and busy timeout; the long values are cast to uint.
		    var response = _api.ReadData(_readCommand,
		        (uint) dataSlice.SliceOffset + _memOffset,
		        (uint) dataSlice.NumberOfSlices,
		        (uint) _currentRegion.SliceSizeBytes,
		        (uint) _parms.OtpPageSize,
		        dataSlice.Data,
		        (uint) _parms.BusyTimeoutMs);
		    if (response.Fail)
		        throw new ViperException(AlgoErrors.SecurityRegionReadFail, " Failed to read secured OTP area - Status: " + response.ResponseString);
			// Runs only after a successful read; a failed read throws before the reset.
			_api.ResetCommandInterface();
		}
		public void EndRange()
		{
		}
		/// <summary>
		/// Starts at OtpPageSize; the setter can change it without touching the settings.
		/// </summary>
		public Int64 SliceSize { get { return _pageSize; } set { _pageSize = value; } }
		public bool Validate(Collection<DriverValidationError> errors)
		{
			return (false);
		}
		public virtual bool Test(Collection<DriverValidationError> errors)
		{
			return (false);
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
