/*
 * Checks that device contents match the incoming slice data by running the hardware verify, as a
 * data-consuming operation. BeginWrite chooses between two commands according to the job's
 * operation and starts the verify, and EndWrite finishes it. A failure at either step throws a
 * DeviceVerifyFailure naming the region.
 */
using System;

using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using AlgoFoundation;
using AlgoApi;

namespace DorvaTix.StdOperations
{
  [Serializable]
  public class FlashVerifyOperation : IConsumeData
  {
    private StdSpiAlgorithmSettings _parms;
    private IAlgoApi _api;
    private readonly SQspiCommandParameters _verifyOnlyCommand;
    /// <summary>
    /// Used only when the job is EraseAllProgramAllVerifyAll, so that verify pass can be run with a
    /// different command from a verify-only job.
    /// </summary>
    private readonly SQspiCommandParameters _progVerifyCommand;
    private readonly string _regionName;

    #region ISliceOperation
    public bool Optional { get { return true; } }

    public bool Enabled { get; set; }

    public string Name { get { return "Verify"; } }

    public bool ModifiesDevice { get { return false; } }

    public long SliceSize { get { return _parms.PageSize; } }
    #endregion
    public FlashVerifyOperation(IAlgoApi api, StdSpiAlgorithmSettings parameters, SQspiCommandParameters verifyOnlyCommand, SQspiCommandParameters progVerifyCommand, string regionName)
    {
      _parms = parameters;
      _api = api;
      _verifyOnlyCommand = verifyOnlyCommand;
      _progVerifyCommand = progVerifyCommand;
      _regionName = regionName;
      Enabled = true;
    }

    public void BeginRange(IMemoryRegion region, long startSliceIndex)
    {

    }
    public void BeginWrite(IMultiSlice slice)
    {
      spiApiResponse responseDetails;
      // Only EraseAllProgramAllVerifyAll selects the program-verify command; every other job
      // operation falls through to the verify-only command. When FlashOperation's first
      // constructor built this object, both fields hold the same command.
      if (_parms.JobOperation == JobOperation.EraseAllProgramAllVerifyAll)
      {
        // Five arguments are passed here, without the extra trailing page-size argument that the
        // blank check supplies.
        responseDetails = _api.BeginVerifyData(_progVerifyCommand, slice.NumberOfSlices, _parms.PageSize, SliceSize, slice.SliceOffset);
      }
      else
      {
        responseDetails= _api.BeginVerifyData(_verifyOnlyCommand, slice.NumberOfSlices, _parms.PageSize, SliceSize, slice.SliceOffset);
      }

      if (responseDetails.Fail)
      {
        throw new ViperException(ErrorCodes.DeviceVerifyFailure, string.Format("{0} Verify: {1} - {2}", _regionName, slice.SliceOffset, responseDetails.ResponseString));
      }
    }
    public void EndWrite(IMultiSlice slice)
    {
      // Finishes the verify started by BeginWrite; the slice is not used, so the calls must pair
      // up one to one.
      spiApiResponse responseDetails = _api.EndVerifyData(9000);
      if (responseDetails.Fail)
      {
        throw new ViperException(ErrorCodes.DeviceVerifyFailure, string.Format("{0} Verify {1}", _regionName, responseDetails.ResponseString));
      }
    }
    public void EndRange()
    {
    }
    public bool Validate(System.Collections.ObjectModel.Collection<DataIO.Viper.DriverInterface.Driver.DriverValidationError> errors)
    {
      return false;
    }

    public virtual bool Test(System.Collections.ObjectModel.Collection<DataIO.Viper.DriverInterface.Driver.DriverValidationError> errors)
    {
      return false;
    }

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
