/*
 * Switches the socket's power off through the programmer API as one named step of a job, and turns
 * a failed response into a ViperException that carries the API's response text.
 */
using System;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using AlgoApi;

namespace DorvaTix.StdOperations
{
  /// <summary>
  /// Powers the socket off.
  /// </summary>
  [Serializable]
  public class PowerDownOperation : IRun
  {
    private AlgoFpgaApiv04 _api;

    #region IRun Member
    public string Name { get { return "Power Down"; } }

    public PowerDownOperation(AlgoFpgaApiv04 api, StdSpiAlgorithmSettings parameters)
    {
      _api = api;
    }

    public void Run()
    {
      spiApiResponse responseDetails = _api.PowerDown();
      if (responseDetails.Fail)
      {
        throw new ViperException(ErrorCodes.ImproperPowerup, string.Format(" Power Down Error - {0} ", responseDetails.ResponseString));
      }
    }
    #endregion
    #region IDriverValidate Members
    /// <summary>
    /// Returning false tells BaseAlgo.ValidateOperations that this operation found no error, so it
    /// never blocks a job; errors is left as it is.
    /// </summary>
    public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
    {
      return false;
    }
    #endregion
  }
}
