/*
 * Reads device data slice by slice straight into the buffers the framework supplies. BeginRange
 * stores the region and computes a starting byte offset, and Read then takes the per-slice size
 * from that stored region. BeginRange therefore has to run before the first Read, because Read
 * dereferences the region it saved. The starting offset is used only for logging.
 */
using System;
using AlgoFoundation;
using AlgoApi;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using DataIO.Logger;

namespace DorvaTix.StdOperations
{
  [Serializable]
  internal class FlashReadOperationCrc32 : IProduceDataV3, ISliceOperationV3
  {
    private AlgoFpgaApiv04 _api;
    private StdSpiAlgorithmSettings _parms;
    /// <summary>
    /// Set by BeginRange; Read uses its SliceSizeBytes as the slice size for the transfer.
    /// </summary>
    private IMemoryRegion _currentRegion;
    /// <summary>
    /// Byte offset of the range start, kept only for the BeginRange log line.
    /// </summary>
    private UInt32 _startOffset;
    private long _pageSize;
    private readonly SQspiCommandParameters _readCommand;
    private readonly string _regionName;

    protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

    #region ISliceOperation
    public bool Optional { get { return true; } }

    public bool Enabled { get; set; }

    public string Name { get { return "Read"; } }

    public bool ModifiesDevice { get { return false; } }
    #endregion
    #region IProduceDataV3
    public FlashReadOperationCrc32(AlgoFpgaApiv04 api, StdSpiAlgorithmSettings parameters, SQspiCommandParameters readCommand, string regionName)
    {
      _api = api;
      _parms = parameters;

      _readCommand = readCommand;
      _regionName = regionName;
      _pageSize = parameters.PageSize;
      Enabled = true;
    }
    public void Read(IMultiSlice dataSlice)
    {
      Logger.Info("   DUT{0}  ****   {1} Read **** - Length:0x{2:X}, NumOfSlice:0x{3:X}, SliceOffset:{4:X} ", _parms.DutId, _regionName, dataSlice.Length, dataSlice.NumberOfSlices, dataSlice.SliceOffset);
      // NumberOfSlices slices starting at SliceOffset are read into dataSlice.Data, using the
      // region's slice size in bytes for two of the size arguments rather than _pageSize. Every
      // value is cast to UInt32, and the response from ReadData is not examined in this method.
      _api.ReadData(_readCommand, (UInt32)dataSlice.SliceOffset, (UInt32)dataSlice.NumberOfSlices, (UInt32)_currentRegion.SliceSizeBytes, (UInt32)_currentRegion.SliceSizeBytes, dataSlice.Data, (UInt32)_parms.BusyTimeoutMs);
    }

    public void BeginRange(IMemoryRegion region, long startSliceIndex)
    {
      _currentRegion = region;
      // Multiplied as a long before the cast; for example startSliceIndex 3 with a 256-byte page
      // gives 0x300.
      _startOffset = (UInt32)(startSliceIndex * _pageSize);
      Logger.Info("  ****   {0} Read - BeginRange**** : DUT{1} Read @ 0x{2:X} - Page Size: 0x{3:X} ", _regionName, _parms.DutId, _startOffset, _pageSize);
    }
    public void EndRange()
    {
    }
    public void EndRange(int[] rangeCrc)
    {
    }
    /// <summary>
    /// Changing SliceSize only affects later offset calculations in BeginRange; Read still takes
    /// its slice size from the region.
    /// </summary>
    public long SliceSize { get { return _pageSize; } set { _pageSize = value; } }

    #endregion
    #region IDriverValidate
    public bool Validate(System.Collections.ObjectModel.Collection<DataIO.Viper.DriverInterface.Driver.DriverValidationError> errors)
    {
      return false;
    }

    public virtual bool Test(System.Collections.ObjectModel.Collection<DataIO.Viper.DriverInterface.Driver.DriverValidationError> errors)
    {
      return false;
    }
    #endregion

    #region IDriverDataDialog Members

    public string Get(string msg)
    {
      return null;
    }

    public string Put(string cmd)
    {
      return null;
    }
    #endregion
  }
}
