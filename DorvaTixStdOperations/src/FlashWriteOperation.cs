/*
 * Programs flash slice by slice through the algorithm API as a data-consuming operation.
 * BeginWrite starts a write with the region's write command, slice count, page size and offset.
 * EndWrite completes it through the same EndVerifyData call the verify operations use. Failures
 * throw a DeviceProgramFailure naming the region.
 */
using System;
using DataIO.Viper.DriverInterface.Driver;
using AlgoFoundation;
using ViperExceptions;
using AlgoApi;
using DataIO.Logger;

namespace DorvaTix.StdOperations
{
  [Serializable]
  public class FlashWriteOperation : IConsumeData
  {
    private StdSpiAlgorithmSettings _parms;
    private IAlgoApi _api;
    private readonly SQspiCommandParameters _writeCommand;
    private readonly string _regionName;

    protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

    #region ISliceOperation
    public string Name { get { return "Program"; } }

    public bool Optional { get { return true; } }

    public bool Enabled { get; set; }

    public bool ModifiesDevice { get { return true; } }
    #endregion
    #region IConsumeData
    /// <summary>
    /// Slices are one page each, taken from the shared settings each time, so a change to PageSize
    /// shows up here.
    /// </summary>
    public long SliceSize { get { return _parms.PageSize; } }

    public FlashWriteOperation(IAlgoApi api, StdSpiAlgorithmSettings parameters, SQspiCommandParameters writeCommand, string regionName)
    {
      _parms = parameters;
      _api = api;
      _writeCommand = writeCommand;
      _regionName = regionName;
      Enabled = true;
    }

    public void BeginRange(IMemoryRegion region, long startSliceIndex)
    {
    }
    public void BeginWrite(IMultiSlice slice)
    {
      // Unlike the verify operations, no separate slice size is passed; the page size alone sizes
      // each slice.
      spiApiResponse responseDetails = _api.BeginWriteData(_writeCommand, slice.NumberOfSlices, _parms.PageSize, slice.SliceOffset);
      if (responseDetails.Fail)
      {
        // The slice offset is put in the message so a failed start can be located within the
        // region.
        throw new ViperException(ErrorCodes.DeviceProgramFailure, string.Format("{0} Program: {1} - {2}", _regionName, slice.SliceOffset, responseDetails.ResponseString));
      }
    }
    public void EndWrite(IMultiSlice slice)
    {
      // Programming is finished with EndVerifyData rather than a dedicated end-write call, so the
      // write's completion is checked the same way as a verify's.
      spiApiResponse responseDetails = _api.EndVerifyData(9000);
      if (responseDetails.Fail)
      {
        // X8 pads the status to eight hex digits, so a ResponseValue of 0x1F is shown as
        // Status:0x0000001F.
        throw new ViperException(ErrorCodes.DeviceProgramFailure, string.Format("{0} Program {1} - Status:0x{2:X8}", _regionName, responseDetails.ResponseString, responseDetails.ResponseValue));
      }
    }
    public void EndRange()
    {
    }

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
