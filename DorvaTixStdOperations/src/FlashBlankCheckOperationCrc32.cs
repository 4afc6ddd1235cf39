/*
 * Blank-checks flash slices by running the hardware verify against a page-sized buffer filled with
 * 0xFF. The buffer is built once in the constructor and exposed as RepeatData, with RepeatLength
 * following the page size. For each multi-slice, BeginWrite starts a verify with the region's read
 * command and EndWrite finishes it, and either failure throws a DeviceBlankCheckFailure naming the
 * region. EndWrite uses nothing from its slice, so it closes whatever verify the preceding
 * BeginWrite started.
 */
using System;
using AlgoFoundation;
using AlgoApi;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace DorvaTix.StdOperations
{
  [Serializable]
  public class FlashBlankCheckOperationCrc32 : IRepeatDataV3, ISliceOperationV3, IRepeatData
  {
    /// <summary>
    /// Page-sized template of 0xFF bytes that each slice is compared against; its length is fixed
    /// when the object is built.
    /// </summary>
    private byte[] buffer;

    private StdSpiAlgorithmSettings _parms;
    private AlgoFpgaApiv04 _api;
    private readonly SQspiCommandParameters _readCommand;
    private readonly string _regionName;

    // Implement ISliceOperation
    #region ISliceOperation
    public bool Optional { get { return true; } }

    public bool Enabled { get; set; }

    public string Name { get { return "Verify"; } }

    public bool ModifiesDevice { get { return false; } }

    public long SliceSize { get { return _parms.PageSize; } }
    #endregion
    #region IRepeatData
    /// <summary>
    /// The setter discards any assigned value, so the repeat length always reads back as the
    /// current page size.
    /// </summary>
    public long RepeatLength
    {
      get { return _parms.PageSize; }

      set { }
    }
    public byte[] RepeatData
    {
      get { return buffer; }
      // Assignments are ignored; callers always get the 0xFF buffer built in the constructor.
      set { }
    }
    #endregion

    public FlashBlankCheckOperationCrc32(AlgoFpgaApiv04 api, StdSpiAlgorithmSettings parameters, SQspiCommandParameters readCommand, string regionName)
    {
      _parms = parameters;
      _api = api;
      _readCommand = readCommand;
      _regionName = regionName;
      Enabled = true;

      buffer = new byte[_parms.PageSize];
      for (int i = 0; i < _parms.PageSize; i++)
      {
        buffer[i] = 0xFF;
      }
    }

    public void BeginRange(IMemoryRegion region, long startSliceIndex)
    {

    }
    public void BeginWrite(IMultiSlice slice)
    {
      // The page size is passed as the per-slice size and again as the final argument, and
      // SliceSize itself also returns the page size. slice.SliceOffset places the check within the
      // region.
      spiApiResponse responseDetails = _api.BeginVerifyData(_readCommand, slice.NumberOfSlices, _parms.PageSize, SliceSize, slice.SliceOffset, _parms.PageSize);

      if (responseDetails.Fail)
      {
        // The slice offset is included so a failed start can be traced to the slice where it
        // happened.
        throw new ViperException(ErrorCodes.DeviceBlankCheckFailure, string.Format("{0} BlankCheck: {1} - {2}", _regionName, slice.SliceOffset, responseDetails.ResponseString));
      }
    }
    public void EndWrite(IMultiSlice slice)
    {
      // This failure message has no slice offset; only the API's response string identifies the
      // problem.
      spiApiResponse responseDetails = _api.EndVerifyData(9000);
      if (responseDetails.Fail)
      {
        throw new ViperException(ErrorCodes.DeviceBlankCheckFailure, string.Format("{0} Blank Check {1}", _regionName, responseDetails.ResponseString));
      }
    }
    public void EndRange()
    {
    }
    /// <summary>
    /// Any CRCs handed in at the end of a range are ignored.
    /// </summary>
    public void EndRange(int[]rangeCrcs)
    {
    }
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
