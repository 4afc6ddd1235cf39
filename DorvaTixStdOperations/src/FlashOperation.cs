/*
 * Builds a flash memory region whose page size comes from the algorithm settings and registers its
 * program, read and verify operations plus a blank check. Both constructors pass the same values
 * to the base. They differ only in which command drives the verify and the blank check.
 */
using System;
using System.Collections.Generic;

using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverBase.Driver;
using AlgoApi;

namespace DorvaTix.StdOperations
{
  public class FlashOperation : MemoryRegionV4
  {
    /// <summary>
    /// With this overload, readCommand serves as both verify commands and as the blank-check
    /// command, so the verify runs the same command whatever the job operation is.
    /// </summary>
    public FlashOperation(String name, Int64 numUserPages, IDictionary<string, string> regionFeature, AlgoFpgaApiv04 api, StdSpiAlgorithmSettings parameters, SQspiCommandParameters readCommand, SQspiCommandParameters writeCommand)
      : base(name, numUserPages, parameters.PageSize, 0, 0xFF, parameters.PageSize, false, 0, regionFeature)
    {
      Operations.Add(new FlashWriteOperation(api, parameters, writeCommand, name));
      Operations.Add(new FlashReadOperationCrc32(api, parameters, readCommand, name));
      Operations.Add(new FlashVerifyOperation(api, parameters, readCommand, readCommand, name));
      BlankCheckOperation.Add(new FlashBlankCheckOperationCrc32(api, parameters, readCommand, name));
    }
    /// <summary>
    /// This overload lets a separate progVerifyCommand be used for verifies in
    /// EraseAllProgramAllVerifyAll jobs and for every blank check, while plain reads and the other
    /// verify jobs keep readCommand.
    /// </summary>
    public FlashOperation(String name, Int64 numUserPages, IDictionary<string, string> regionFeature, AlgoFpgaApiv04 api, StdSpiAlgorithmSettings parameters, SQspiCommandParameters readCommand, SQspiCommandParameters progVerifyCommand, SQspiCommandParameters writeCommand)
      : base(name, numUserPages, parameters.PageSize, 0, 0xFF, parameters.PageSize, false, 0, regionFeature)
    {
      Operations.Add(new FlashWriteOperation(api, parameters, writeCommand, name));
      Operations.Add(new FlashReadOperationCrc32(api, parameters, readCommand, name));
      Operations.Add(new FlashVerifyOperation(api, parameters, readCommand, progVerifyCommand, name));
      // Unlike the first constructor, the blank check here uses progVerifyCommand rather than
      // readCommand.
      BlankCheckOperation.Add(new FlashBlankCheckOperationCrc32(api, parameters, progVerifyCommand, name));
    }
  }
}
