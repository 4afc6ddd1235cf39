/*
 * Powers the socket through the programmer API at the shared settings' I/O voltage, clock and init
 * timeout, and turns a failed response into a ViperException that holds the API's response text.
 */
using System;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using AlgoApi;

namespace DorvaTix.StdOperations
{
  /// <summary>
  /// Powers the socket at the settings' I/O voltage and clock, waiting up to InitTimeoutMs for the device.
  /// </summary>
  [Serializable]
  public class PowerUpOperation : IRun
  {
    private AlgoFpgaApiv04 _api;
    private StdSpiAlgorithmSettings _parms;

    #region IRun Member
    public string Name { get { return "Power Up"; } }

    public PowerUpOperation(AlgoFpgaApiv04 api, StdSpiAlgorithmSettings parameters)
    {
      _api = api;
      _parms = parameters;
    }

    public void Run()
    {
      // The settings are read here, not copied in the constructor, so values filled in after this
      // object is built still take effect.
      spiApiResponse responseDetails = _api.PowerUp(_parms.IoVoltage, _parms.ClockSpeed, _parms.InitTimeoutMs);
      if (responseDetails.Fail)
      {
        throw new ViperException(ErrorCodes.ImproperPowerup, string.Format(" Power Up Error - {0} ", responseDetails.ResponseString));
      }
    }
    #endregion
    #region IDriverValidate Members
    public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
    {
      return false;
    }
    #endregion
  }
}
