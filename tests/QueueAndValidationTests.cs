/*
 * Checks the operation queue that AlgoAtxp builds for the host, along with its validation of
 * memory ranges and status register values, without running any chip step. Describe walks a queue,
 * checks that fixed positions hold the expected step objects, and reduces the queue to a string of
 * operation types for comparison. The cases cover each BCE number and job process, an empty region
 * list, upload with and without a region, OTP ranges around offset 128, and status register values
 * against a mask.
 */
using System.Collections.ObjectModel;
using System.Linq;
using AlgoApi;
using AlgoFoundation;
using AlgoSyritiaAtxp;
using DataIO.Viper.DriverInterface.Driver;
using DorvaTix;
using DorvaTix.StdOperations;
using ViperExceptions;
using Xunit;

namespace AtxpTests
{
    public class QueueAndValidationTests
    {
        /// <summary>
        /// Init runs on a fresh API without a power-up, since only queue building and validation
        /// are tested.
        /// </summary>
        private static AlgoAtxp NewAlgo()
        {
            var algo = new AlgoAtxp { FpgaApi = new AlgoFpgaApiv04() };
            algo.Init();
            return algo;
        }

        /// <summary>The queue's types in order, after checking the operations and regions it carries.</summary>
        private static string Describe(AlgoAtxp algo, ExecutionFlowType flow, int[] regions)
        {
            var queue = algo.ConstructOperationQueue(flow, regions).ToList();
            // In a normal queue, the ID check, unique ID read and unlock take positions 0 to 2; in
            // every queue, the control register step comes last.
            if (flow == ExecutionFlowType.Normal)
            {
                Assert.Same(algo.PreRegionOperations[1], queue[1].Operation);
                Assert.Same(algo.PreRegionOperations[2], queue[2].Operation);
            }
            Assert.Same(algo.PreRegionOperations[0], queue.First().Operation);
            Assert.Same(algo.PostRegionOperations[1], queue.Last().Operation);
            foreach (var op in queue.Where(o => o.Type == DriverOperationType.Erase))
            {
                Assert.Same(algo.EraseOperation, op.Operation);
            }
            // Entries without an operation must carry the very regions array that was passed in,
            // not a copy.
            foreach (var op in queue.Where(o => o.Operation == null))
            {
                Assert.Same(regions, op.Regions);
            }
            return string.Join(" ", queue.Select(o => o.Type));
        }

        /// <summary>
        /// BCE 0 to 3 put nothing, Erase, BlankCheck, or both before Program; BCE 4 with Verify
        /// adds a Parallel entry; process 7 with BCE 5 leaves only the four fixed Seq steps.
        /// </summary>
        [Theory]
        [InlineData(JobProcessTypeDefs.Program, 0, "Seq Seq Seq Program Verify Seq")]
        [InlineData(JobProcessTypeDefs.Program, 1, "Seq Seq Seq Erase Program Verify Seq")]
        [InlineData(JobProcessTypeDefs.Program, 2, "Seq Seq Seq BlankCheck Program Verify Seq")]
        [InlineData(JobProcessTypeDefs.Program, 3, "Seq Seq Seq Erase BlankCheck Program Verify Seq")]
        [InlineData(JobProcessTypeDefs.Verify, 4, "Seq Seq Seq Parallel Erase BlankCheck Verify Seq")]
        [InlineData(7, 5, "Seq Seq Seq Seq")]
        public void NormalQueueFollowsBceAndProcess(object process, int bce, string expectedQueue)
        {
            // process is an object so that enum constants and the bare 7 share one parameter, and
            // Convert.ToInt32 turns either one into a number.
            var algo = NewAlgo();
            algo.JobProcessEnum = process;
            algo.JobBceProcessEnum = bce;

            Assert.Equal(expectedQueue, Describe(algo, ExecutionFlowType.Normal, new[] { 0, 1 }));
            // Process 0 must set the job operation to ReadOnlyUpload, and any other process to
            // ReadOnlyDownload.
            var expected = System.Convert.ToInt32(process) == 0 ? JobOperation.ReadOnlyUpload : JobOperation.ReadOnlyDownload;
            Assert.Equal(expected, algo.Parameters.JobOperation);
        }

        [Fact]
        public void NormalQueueWithoutRegionsSkipsProgramAndVerify()
        {
            var algo = NewAlgo();
            algo.JobProcessEnum = JobProcessTypeDefs.Program;
            algo.JobBceProcessEnum = 0;

            // With no regions, even a Program job has only the fixed Seq steps.
            Assert.Equal("Seq Seq Seq Seq", Describe(algo, ExecutionFlowType.Normal, new int[0]));
        }

        [Fact]
        public void UploadQueueReadsTheRegionsAndOnlyReadsTheDriveStrength()
        {
            var algo = NewAlgo();

            // An upload queue holds the ID check, one Upload entry and the control register step,
            // under JobOperation Program, where that step only reads the register.
            Assert.Equal("Seq Upload Seq", Describe(algo, ExecutionFlowType.Upload, new[] { 1 }));
            Assert.Equal(JobOperation.Program, algo.Parameters.JobOperation);
        }

        [Fact]
        public void UploadWithoutRegionIsRejected()
        {
            var algo = NewAlgo();

            // An upload with no region is refused with InvalidRequest while the queue is being
            // built.
            var error = Assert.Throws<ViperException>(() => algo.ConstructOperationQueue(ExecutionFlowType.Upload, new int[0]));
            Assert.Equal(ErrorCodes.InvalidRequest, error.Code);
        }

        /// <summary>
        /// Offsets 0 to 127 of OTP region 1 are allowed, and any range reaching offset 128 is
        /// refused: 120 + 16 ends at 135, and 128 + 1 starts there. The 4096-byte flash range adds
        /// no error.
        /// </summary>
        [Theory]
        [InlineData(0, 128, false)]
        [InlineData(120, 16, true)]
        [InlineData(128, 1, true)]
        public void ValidateRejectsOtpDataInTheFactoryHalf(long start, long length, bool rejected)
        {
            var algo = NewAlgo();
            var range = new MemoryRange { MemoryRegionIndex = 1 };
            range.SubRangeIndexes.Add(new MemorySubRange { FullStartByteOffset = start, ByteLength = length });
            algo.MemoryRanges.Add(range);
            var flash = new MemoryRange { MemoryRegionIndex = 0 };
            flash.SubRangeIndexes.Add(new MemorySubRange { FullStartByteOffset = 0, ByteLength = 4096 });
            algo.MemoryRanges.Add(flash);
            var errors = new Collection<DriverValidationError>();

            // Validate returns true when it added errors, and the message shows the start as 8 hex
            // digits; for example, 120 gives 00000078.
            Assert.Equal(rejected, algo.Validate(ref errors));
            Assert.Equal(rejected ? 1 : 0, errors.Count);
            if (rejected)
            {
                Assert.Equal((int)ValidationStatus.FlashResourcesRestricted, errors[0].Code);
                Assert.Contains(start.ToString("X8"), errors[0].Message);
            }
        }

        /// <summary>
        /// With mask 0x1C and default bits 0x04: 0x0C stays inside the mask and keeps bit 2, 0x2C
        /// sets 0x20 outside the mask, and 0x08 drops the default bit 2.
        /// </summary>
        [Theory]
        [InlineData(0x0C, 0)]
        [InlineData(0x2C, 1)]
        [InlineData(0x08, 1)]
        public void StatusRegisterValueMustStayInTheMaskAndKeepDefaultBits(byte value, int errorCount)
        {
            var settings = new StdSpiAlgorithmSettings { StatusRegisterMask = 0x1C };
            var register = new StatusRegister(new AlgoFpgaApiv04(), settings, 0x04) { StatusReg = value };
            var errors = new Collection<DriverValidationError>();

            // The step's Validate also returns true exactly when it added errors.
            Assert.Equal(errorCount > 0, register.Validate(errors));
            Assert.Equal(errorCount, errors.Count);
        }
    }
}
