// Stand-in for the programmer host's driver engine: it hands an algorithm the programmer, then
// runs the algorithm's operation queue for one job on the chip in the socket.
namespace DataIO.Viper.DriverBase.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using AlgoApi;
    using AlgoFoundation;
    using DataIO.Logger;
    using DataIO.Viper.DriverInterface.Driver;

    public class DriverHost
    {
        private static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        private readonly BaseAlgo _algo;
        private readonly AlgoFpgaApiv04 _api;

        public DriverHost(BaseAlgo algo, AlgoFpgaApiv04 api)
        {
            _algo = algo;
            _api = api;
            _algo.FpgaApi = api;
            _algo.Init();
        }

        /// <summary>What CollectDeviceInfo returned after the last Normal run.</summary>
        public string DeviceInfo { get; private set; }

        /// <summary>
        /// Runs one job over the regions whose indexes are the keys of regionData: Normal flow takes
        /// each region's data from it, Upload flow puts each region's contents into it. Returns the
        /// validation errors; with any, nothing runs.
        /// </summary>
        public Collection<DriverValidationError> Run(ExecutionFlowType flow, IDictionary<int, byte[]> regionData)
        {
            int[] regions = regionData.Keys.OrderBy(index => index).ToArray();
            _algo.MemoryRanges.Clear();
            if (flow == ExecutionFlowType.Normal)
            {
                foreach (int index in regions)
                {
                    var range = new MemoryRange { MemoryRegionIndex = index };
                    range.SubRangeIndexes.Add(new MemorySubRange { FullStartByteOffset = 0, ByteLength = regionData[index].Length });
                    _algo.MemoryRanges.Add(range);
                }
            }

            var errors = new Collection<DriverValidationError>();
            if (_algo.Validate(ref errors))
            {
                foreach (DriverValidationError error in errors)
                {
                    Logger.Info("Validation error {0}: {1}", error.Code, error.Message);
                }
                return errors;
            }

            Queue<DriverOperation> queue = ((IDriverOperationQueue)_algo).ConstructOperationQueue(flow, regions);
            _algo.PowerUp.Run();
            try
            {
                foreach (DriverOperation operation in queue)
                {
                    RunOperation(operation, regionData);
                }
            }
            finally
            {
                _algo.PowerDown.Run();
            }

            if (flow == ExecutionFlowType.Normal)
            {
                DeviceInfo = _algo.CollectDeviceInfo();
            }
            return errors;
        }

        private void RunOperation(DriverOperation operation, IDictionary<int, byte[]> regionData)
        {
            if (operation.Type == DriverOperationType.Seq || operation.Type == DriverOperationType.Erase)
            {
                Logger.Info("{0}: {1}", operation.Type, operation.Operation.Name);
                operation.Operation.Run();
                return;
            }
            Logger.Info("{0}: regions {1}", operation.Type, string.Join(", ", operation.Regions));
            if (operation.Type == DriverOperationType.Parallel)
            {
                return;
            }

            foreach (int index in operation.Regions)
            {
                MemoryRegionV4 region = _algo.MemoryRegions[index];
                if (operation.Type == DriverOperationType.Upload)
                {
                    var reader = region.Operations.OfType<IProduceData>().First();
                    var contents = new byte[region.NumberOfSlices * region.SliceSizeBytes];
                    RunSlices(reader, region, contents, reader.Read);
                    regionData[index] = contents;
                    continue;
                }

                IConsumeData consumer = operation.Type == DriverOperationType.BlankCheck
                    ? region.BlankCheckOperation.First()
                    : region.Operations.OfType<IConsumeData>().First(op => op.ModifiesDevice == (operation.Type == DriverOperationType.Program));
                byte[] pattern = (consumer as IRepeatData)?.RepeatData;
                RunSlices(consumer, region, Image(region, regionData[index], pattern), slice =>
                {
                    _api.DataBuffer = slice.Data;
                    consumer.BeginWrite(slice);
                    consumer.EndWrite(slice);
                });
            }
        }

        /// <summary>
        /// The data as whole slices: the pattern repeated over the data's length for a blank check,
        /// else the data with its last slice filled up with the region's blank value.
        /// </summary>
        private static byte[] Image(MemoryRegionV4 region, byte[] data, byte[] pattern)
        {
            long sliceSize = region.SliceSizeBytes;
            var image = new byte[(data.Length + sliceSize - 1) / sliceSize * sliceSize];
            for (long i = 0; i < image.Length; i++)
            {
                image[i] = pattern != null ? pattern[i % pattern.Length] : i < data.Length ? data[i] : region.BlankValue;
            }
            return image;
        }

        /// <summary>Hands the range over in calls of at most the region's MaxSubRangeSize bytes.</summary>
        private static void RunSlices(ISliceOperationV3 operation, MemoryRegionV4 region, byte[] data, Action<IMultiSlice> step)
        {
            long sliceSize = region.SliceSizeBytes;
            long count = data.Length / sliceSize;
            long perCall = region.Features.TryGetValue("MaxSubRangeSize", out string maxBytes) ? long.Parse(maxBytes) / sliceSize : count;
            operation.BeginRange(region, 0);
            for (long first = 0; first < count; first += perCall)
            {
                var slice = new MultiSlice(first, Math.Min(perCall, count - first), sliceSize);
                Array.Copy(data, first * sliceSize, slice.Data, 0, slice.Length);
                step(slice);
                Array.Copy(slice.Data, 0, data, first * sliceSize, slice.Length);
            }
            operation.EndRange();
        }
    }
}
