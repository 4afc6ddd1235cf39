/*
 * Describes one serial flash device to the driver framework and assembles the steps that program
 * and check it. The constructor fixes identity, geometry, timing and notes. Init copies those
 * values into one shared AlgoAtxpAlgorithmSettings instance and builds the flash and OTP regions,
 * the pre- and post-region operations and the erase, all bound to the same FPGA API and settings.
 * ConstructOperationQueue picks operations from those lists by position and sets the settings'
 * JobOperation, which the control register step reads when it runs at the end of the queue. Init
 * must run before ConstructOperationQueue or CollectDeviceInfo, since both use Parameters and
 * FpgaApiV04.
 */
namespace AlgoSyritiaAtxp
{
    using AlgoApi;
    using DorvaTix;
    using DorvaTix.StdOperations;
    using AlgoFoundation;
    using DataIO.Logger;
    using DataIO.Viper.DriverBase.Driver;
    using DataIO.Viper.DriverInterface.Driver;
    using System.Collections.Generic;
    using ViperExceptions;
    using Newtonsoft.Json;

    public class AlgoAtxp : BaseAlgo, IDriverOperationQueue
    {
        /// <summary>
        /// OTP geometry in bytes and pages: with the constructor's 128 and 2 the OTP region spans
        /// 256 bytes, and Validate uses both values to place its boundary.
        /// </summary>
        public long OtpPageSize { get; set; }
        public long NumOtpPages { get; set; }
        /// <summary>
        /// Created once in Init and handed to every region and operation, so fields set on it
        /// later, such as JobOperation, are seen by all of them when they run.
        /// </summary>
        public AlgoAtxpAlgorithmSettings Parameters { get; set; }

        [MemoryRegion("OTP")]
        public AlgoAtxpOtp Otp { get; set; }

        [MemoryRegion("Flash")]
        public FlashOperation FlashCrc32 { get; set; }

        /// <summary>
        /// Init copies these scalar values into Parameters, so changing them after Init does not
        /// reach the operations already built.
        /// </summary>
        public AlgoAtxp()
        {
            // Id
            this.Name = "Adesto ATXPxxx Support";
            this.DriverFeature = "Standard Support";
            this.ReleaseStatus = DriverReleaseStatus.V3;
            this.AlgoTypeVersion = 1;
            this.Version = 0;
            this.AlgoFlavor = 0;
            this.Keywords = "Serial Flash Memory";

            // DeviceId, Version, AlgoTypeVersion and AlgoFlavor all feed CalculateDriverId below,
            // so changing any of them changes DriverId.
            this.DeviceId = 0x4365;
            // Matches the geometry set below: 0x4000 pages of 256 bytes is 4,194,304 bytes, which
            // is 32 Mbit.
            this.MemorySize = "32MBit";
            this.Manufacturer = ManufacturerList.Adesto;
            this.DeviceMenuName = "ATXP032-CCUE-Y";

            // Added to show all parts covered by this algo        
            this.PartNamesString = "ATXP032-CCUE-Y,ATXP032-CCUE-T,ATXP032-UUE-T,ATXP032-DWF";
            this.DevicePackage = "BGA24";

            // This is the ADAPTER number that will be used for this algo
            this.AdapterListString = "110122";

            // This is the ID read from a device claimed by this algo
            this.ChipId = new byte[11] { 0x7F, 0x7F, 0x7F, 0x7F, 0x7F, 0x7F, 0x7F, 0x43, 0xA7, 0x0, 0x01 };

            // Page Size must be in bytes and is dependent on the device and programming algorithm
            this.PageSize = 256;

            // Number of Pages (not bytes) in the user accessible memory region
            // This does not include any spare/redundancy areas accessible by the user
            this.NumUserPages = 0x4000;

            this.IoVoltage = VoltageLevel.Mv1800;

            // Number of bytes in 1 OTP region
            this.OtpPageSize = 128;
            // Number of OTP regions (each of OtpPageSize bytes)
            this.NumOtpPages = 2;

            // Generates algorithm specific driver identifier
            this.DriverId = this.CalculateDriverId(this.DeviceId, this.Version, this.AlgoTypeVersion, this.AlgoFlavor);

            // sets clock speed
            this.ClockSpeed = ClockFrequency.SeventyFiveMhz;

            // default settings in inherited class StdSpiAlgorithmSettings
            this.InitTimeoutMs = 3000;
            // EraseTimeoutMs is not set here, so Init passes on the inherited value.
            this.BusyTimeoutMs = 500;
             
            // Text shown to the user; its drive strength table lists the same five codes as
            // AlgoAtxpControlRegister.IoDriveSelect, whose configurable option points to these
            // notes, so keep the two in step.
            this.FootNotes = @"Register Definition:" + "\r\n"
                                                     + "I/O Pin Strength Control Register: B7 - B0" + "\r\n"
                                                           + "  Bit\t\t Name\t\t\t\t\t\t\t    Settings:" + "\r\n"
                                                           + "  2-0\t\t I/O Drive Select [3:0]\t\t\t\t0x00 - 50 Ohms (Default)" + "\r\n"
                                                           + "\r\n" 
                                                           + "I/O Pin Strength Control Register Settings:" + "\r\n"
                                                           + "  Setting\t Description" + "\r\n"
                                                           + "  0x00\t\t 50 Ohms - Default" + "\r\n"
                                                           + "  0x01\t\t 33 Ohms - Supports highest load / speed" + "\r\n"
                                                           + "  0x02\t\t 66 Ohms - Supports lower energy consumption" + "\r\n"
                                                           + "  0x03\t\t 100 Ohms - Supports lowest energy consumption" + "\r\n"
                                                           + "  0x04\t\t 40 Ohms - Supports higher load / speed" + "\r\n"
                                                           + "\r\n" 
                                                           + "Additional Notes:" + "\r\n"
                                                           + "\t128 Byte Customer OTP Area:" + "\r\n"
                                                           + "\t\t- Locked once byte 127 has been programmed ( values 0x00 to 0xFF)" + "\r\n"
                                                           + "\t\t- Once locked the OTP Area cannot be programmed to again and will fail if attempted" + "\r\n"
                                                           + "\t128 Byte Factory OTP Area:" + "\r\n"
                                                           + "\t\t- Contains unique identifier placed by the factory" + "\r\n"
                                                           + "\t\t- Cannot change";

            this.PinResourceFilter = new string[]{"EX1 &SKIP"     
                                                    , "EX9"
                                                    , "EX10" 
                                                    , "EX11" 
                                                    , "EX12" 
                                                    , "EX13" 
                                                    , "EX14" 
                                                    , "EX15" 
                                                    , "EX16" 
                                                    , "EX17&SKIP" 
                                                    , "EX18&SKIP"}; 
                                      
            this.AlgoVersioning = new AlgoVersioning("1.8.9.17", "spi_V04");
        }

        /// <summary>
        /// Called by the driver to initialize the algorithm.
        /// </summary>
        public override void Init()
        {
            // Configure this algorithm for the selected adapters
            this.AdapterIds = this.CreateAdapterListFromAdapterString(this.AdapterListString);

            // Configure the part names based on the configuration string
            this.PartNames = this.CreatePartNamesListFromPartNamesString(this.PartNamesString);

            // Instantiate the API for this device
            FpgaApiV04 = this.FpgaApi as AlgoFpgaApiv04;

            // The flash region uses this command both for reading and for program verification; it
            // is passed twice to FlashOperation.
            SQspiCommandParameters readCommand = new SQspiCommandParameters("SPI Read", 0x0B, 1, 1, 1, 4, 0, 8);
            SQspiCommandParameters writeCommand = new SQspiCommandParameters("SPI Page Program", 0x02, 1, 1, 1, 4, 0, 0, 5, 6, 0xFC, 0x00, 0xFF);
            // The OTP read command is later passed as both the read and the program-verify command
            // of the OTP region.
            SQspiCommandParameters otpReadCommand = new SQspiCommandParameters("SPI Read OTP", 0x77, 1, 1, 1, 4, 0, 8);
            SQspiCommandParameters otpWriteCommand = new SQspiCommandParameters("SPI Page Program OTP", 0x9B, 1, 1, 1, 4, 0, 0, 5, 6, 0xFE, 0x00, 0xFF);

            // Copies the constructor's values into the one settings object shared by every
            // operation built below; Support4ByteAddressing is set to true here rather than taken
            // from a property.
            this.Parameters = new AlgoAtxpAlgorithmSettings(this)
            {
                DutId = this.DutId,
                PageSize = this.PageSize,
                OtpPageSize = this.OtpPageSize,
                NumUserPages = this.NumUserPages,
                ClockSpeed = this.ClockSpeed,
                DataWidth = this.DataWidth,
                DataMode = this.DataMode,
                IoVoltage = this.IoVoltage,
                InitTimeoutMs = this.InitTimeoutMs,
                BusyTimeoutMs = this.BusyTimeoutMs,
                EraseTimeoutMs = this.EraseTimeoutMs,
                ChipId = this.ChipId,
                BlankState = this.BlankState,
                StatusRegisterMask = this.StatusRegisterMask,
                Support4ByteAddressing = true
            };

            IDictionary<string, string> flashFeatures = new Dictionary<string, string>();
            // Passed to FlashOperation as a string; 262144 is 0x40000 bytes, or 1024 of the
            // 256-byte pages.
            flashFeatures.Add("MaxSubRangeSize", "262144");
            // Flash is added to MemoryRegions before the OTP region, and Validate applies its
            // OTP-size limit to MemoryRegionIndex 1, so the order of these two Adds matters.
            this.FlashCrc32 = new FlashOperation("Flash", this.NumUserPages, flashFeatures, FpgaApiV04, Parameters, readCommand, readCommand, writeCommand);

            // Add region to collection
            this.MemoryRegions.Add(FlashCrc32);

            // OTP Area
            IDictionary<string, string> otpFeatures = new Dictionary<string, string>();
            // memPageOffset 0 is handed to every OTP operation the region creates.
            this.Otp = new AlgoAtxpOtp("OTP Security Register", this.NumOtpPages, otpFeatures, FpgaApiV04, Parameters, otpReadCommand, otpReadCommand, otpWriteCommand, 0);

            // Add OTP region to region collection
            this.MemoryRegions.Add(this.Otp);

            // ConstructOperationQueue picks PreRegionOperations[0] to [2] and
            // PostRegionOperations[1] by position, so the order of these Adds decides what each
            // index reaches; with the lists starting empty, [0] is the ID check, [1] the unique ID
            // read, [2] the unlock and post [1] the control register.
            this.PreRegionOperations.Add(new AlgoAtxpIdCheck(FpgaApiV04, Parameters));
            this.PreRegionOperations.Add(new AlgoAtxpReadUniqueId(FpgaApiV04, Parameters));
            this.PreRegionOperations.Add(new AlgoAtxpUnlockFlash(FpgaApiV04, Parameters));
            this.PreRegionOperations.Add(new AlgoAtxpChangeMode(FpgaApiV04, Parameters, AlgoAtxpChangeMode.SelectMode.opiMode));
            this.PostRegionOperations.Add(new AlgoAtxpChangeMode(FpgaApiV04, Parameters, AlgoAtxpChangeMode.SelectMode.spiMode));
            this.PostRegionOperations.Add(new AlgoAtxpControlRegister(FpgaApiV04, Parameters));

            this.PowerUp = new PowerUpOperation(FpgaApiV04, this.Parameters);
            this.PowerDown = new PowerDownOperation(FpgaApiV04, this.Parameters);

            // ConstructOperationQueue queues this as an Erase step for some JobBceProcessEnum
            // values.
            this.EraseOperation = new AlgoAtxpErase(FpgaApiV04, Parameters);
        }

        /// <summary>
        /// Formats Parameters.UniqueId as text with no prefix and serializes it with Json.NET
        /// together with the value 1 and a new DeviceInfoList.
        /// </summary>
        public override string CollectDeviceInfo()
        {
            // Get collection test result
            string uniqueId = FpgaApiV04.CreateStringFromBuffer("", this.Parameters.UniqueId);

            var deviceInfo = new DeviceInfo<string>(uniqueId);
            var deviceList = new DeviceInfoList();

            // Serialize deviceList
            string infoJson = JsonConvert.SerializeObject(new DeviceInfosJson<int, DeviceInfo<string>, DeviceInfoList>(1, deviceInfo, deviceList));

            return (infoJson);
        }

        /// <summary>
        /// Return the region operations 
        /// Which of these regions are executed are controlled by UI and the CustomSerial module
        /// </summary>
        /// <param name="type">normal, single step, upload</param>
        /// <param name="enabledRegions">array containing of enabled regions</param>
        /// <returns>Queue of operations</returns>
        public virtual Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {
            // PreRegionOperations[0] always goes first and PostRegionOperations[1] last; a flow
            // type other than Normal or Upload gets only those two.
            var queue = new Queue<DriverOperation>();

            var process = System.Convert.ToInt32(this.JobProcessEnum);
            queue.Enqueue(new DriverOperation(DriverOperationType.Seq, this.PreRegionOperations[0]));

            if (type == ExecutionFlowType.Normal)
            {
                // AlgoAtxpControlRegister reads this at the end of the queue: ReadOnlyUpload, set
                // for a Program job, makes it write and verify the drive strength, while
                // ReadOnlyDownload, set for any other job, makes it only verify.
                this.Parameters.JobOperation = (process == (int)JobProcessTypeDefs.Program ? JobOperation.ReadOnlyUpload : JobOperation.ReadOnlyDownload);
                queue.Enqueue(new DriverOperation(DriverOperationType.Seq, this.PreRegionOperations[1]));
                queue.Enqueue(new DriverOperation(DriverOperationType.Seq, this.PreRegionOperations[2]));

                // Blank Check the device
                int bce = System.Convert.ToInt32(this.JobBceProcessEnum);
                // JobBceProcessEnum as an int selects the extra steps: 4 queues a Parallel step,
                // Erase and BlankCheck; 3 queues Erase and BlankCheck; 1 only Erase; 2 only
                // BlankCheck; any other value none of them.
                if (bce == 4)
                {
                    // No operation is passed, only the enabled regions.
                    queue.Enqueue(new DriverOperation(DriverOperationType.Parallel, null, enabledRegions));
                }

                if (bce == 4 || bce == 3 || bce == 1)
                {
                    queue.Enqueue(new DriverOperation(DriverOperationType.Erase, this.EraseOperation));
                }

                if (bce == 4 || bce == 3 || bce == 2)
                {
                    queue.Enqueue(new DriverOperation(DriverOperationType.BlankCheck, null, enabledRegions));
                }

                // With no regions enabled the Normal flow skips Program and Verify and still runs
                // the other steps, whereas the Upload flow below throws.
                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    switch (process)
                    {
                        // A Program job programs and then verifies the same regions; a Verify job
                        // only verifies; other job types queue neither.
                        case (int)JobProcessTypeDefs.Program:
                            queue.Enqueue(new DriverOperation(DriverOperationType.Program, null, enabledRegions));
                            queue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, enabledRegions));
                            break;
                        case (int)JobProcessTypeDefs.Verify:
                            queue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, enabledRegions));
                            break;
                        default:
                            break;
                    }
                }
            }
            else if (type == ExecutionFlowType.Upload)
            {
                // Program makes AlgoAtxpControlRegister only read and log the drive strength
                // register at the end of an upload.
                this.Parameters.JobOperation = JobOperation.Program;
                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    queue.Enqueue(new DriverOperation(DriverOperationType.Upload, null, enabledRegions));
                }
                else
                {
                    throw new ViperException(ErrorCodes.InvalidRequest, "ConstructOperationQueue has been called without a region enabled.");
                }
            }

            // Reached by every flow type that does not throw.
            queue.Enqueue(new DriverOperation(DriverOperationType.Seq, this.PostRegionOperations[1]));
            return (queue);
        }

        /// <summary>
        /// Combines ValidateOperations with a check that data for MemoryRegionIndex 1 stays below
        /// the first half of the OTP pages, adding one error for each sub-range that does not.
        /// </summary>
        public override bool Validate(ref System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            var base_status = this.ValidateOperations(ref errors, this.PreRegionOperations, this.PreRegionOperationsSet2, this.PostRegionOperations, this.PostRegionOperationsSet2);

            // Region or sub-region cannot be in Factory pre-programmed area
            foreach (MemoryRange mr in this.MemoryRanges)
            {
                if (mr.MemoryRegionIndex == 1)
                {
                    foreach (var subRange in mr.SubRangeIndexes)
                    {
                        // With OtpPageSize 128 and NumOtpPages 2 this is 128 * (2 / 2) = 128: a
                        // sub-range at 0x70 of 0x20 bytes ends at 0x8F and is rejected, while one
                        // at 0x00 of 0x80 bytes ends at 0x7F and passes.
                        long factoryBlockEndByte = this.OtpPageSize * (this.NumOtpPages / 2L);
                        if (subRange.FullStartByteOffset >= factoryBlockEndByte || (subRange.FullStartByteOffset + subRange.ByteLength - 1) >= factoryBlockEndByte)
                        {
                            string msg = string.Format("Data found in Factory pre-programmed area starting at 0x{0:X8}", subRange.FullStartByteOffset);
                            errors.Add(new DriverValidationError((int)ValidationStatus.FlashResourcesRestricted, msg));
                            // The result is true once any sub-range is rejected, whatever
                            // ValidateOperations returned.
                            base_status = true;
                        }
                    }
                }
            }

            return (base_status);
        }
    }
}
