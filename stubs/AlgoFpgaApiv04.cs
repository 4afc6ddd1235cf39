// Stand-in for the programmer's FPGA API (spi_V04) with a simulated Adesto ATXP032 in its socket:
// every answer comes from the chip's state and the call's arguments.
namespace AlgoApi
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text.Json;
    using AlgoFoundation;

    /// <summary>The chip in the socket, as Load and Save keep it in a file.</summary>
    public class SimulatedAtxp032
    {
        public const int FlashSize = 4 * 1024 * 1024;
        public const int FactoryStart = 128;

        public byte[] Flash { get; set; } = Enumerable.Repeat((byte)0xFF, FlashSize).ToArray();

        /// <summary>Page 0 (bytes 0-127) is the customer area, page 1 the factory unique ID.</summary>
        public byte[] Otp { get; set; } = Enumerable.Repeat((byte)0xFF, FactoryStart).Concat(RandomNumberGenerator.GetBytes(128)).ToArray();

        /// <summary>Status/control registers by address; a new chip has protection bits set in register 1.</summary>
        public byte[] Registers { get; set; } = { 0x00, 0x3C, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public byte[] JedecId { get; set; } = { 0x7F, 0x7F, 0x7F, 0x7F, 0x7F, 0x7F, 0x7F, 0x43, 0xA7, 0x00, 0x01 };
        public bool OctalMode { get; set; }

        /// <summary>RPMC keys by counter address.</summary>
        public byte[][] RootKeys { get; set; } = new byte[4][];
        public byte[][] HmacKeys { get; set; } = new byte[4][];
    }

    public class AlgoFpgaApiv04 : IAlgoApi
    {
        /// <summary>The bit of status/control register 2 that shows octal mode.</summary>
        public const byte OctalModeBit = 0x08;

        private spiApiResponse _lastResult = new spiApiResponse();
        private byte _rpmcStatus;

        public SimulatedAtxp032 Chip { get; set; } = new SimulatedAtxp032();
        public bool Powered { get; private set; }

        /// <summary>The programmer's data memory, loaded by the host before a program, verify or blank check.</summary>
        public byte[] DataBuffer { get; set; }

        public void Load(string path)
        {
            Chip = JsonSerializer.Deserialize<SimulatedAtxp032>(File.ReadAllText(path));
        }

        public void Save(string path)
        {
            File.WriteAllText(path, JsonSerializer.Serialize(Chip));
        }

        public spiApiResponse PowerUp(VoltageLevel ioVoltage, ClockFrequency clock, int timeoutMs)
        {
            Powered = true;
            return new spiApiResponse();
        }

        public spiApiResponse PowerDown()
        {
            Powered = false;
            Chip.OctalMode = false;
            return new spiApiResponse();
        }

        public spiApiResponse ResetCommandInterface()
        {
            return Powered ? new spiApiResponse() : Failed("Reset Command Interface", 0);
        }

        public spiApiResponse ReadDataFifo(SQspiCommandParameters command, uint address, uint transferCount, uint transferLength, out byte[] data)
        {
            data = new byte[0];
            if (!Powered)
            {
                return Failed(command.Name, command.Opcode);
            }
            switch (command.Opcode)
            {
                case 0x9F:
                    data = Chip.JedecId.Take((int)transferLength).ToArray();
                    break;
                case 0x77:
                    data = Chip.Otp.Skip((int)address).Take((int)transferLength).ToArray();
                    break;
                case 0x05:
                    data = new[] { Chip.Registers[1] };
                    break;
                case 0x65:
                    data = new[] { (byte)(Chip.Registers[address] | (address == 2 && Chip.OctalMode ? OctalModeBit : 0)) };
                    break;
                case 0x96:
                    data = new byte[transferLength];
                    data[0] = _rpmcStatus;
                    break;
                default:
                    return Failed(command.Name, command.Opcode);
            }
            return new spiApiResponse();
        }

        public spiApiResponse WriteCmdFifoData(SQspiCommandParameters command, uint address, byte[] data, bool writeEnable, bool waitDone)
        {
            if (!Powered)
            {
                return Failed(command.Name, command.Opcode);
            }
            switch (command.Opcode)
            {
                case 0x71:
                    Chip.Registers[address] = data[0];
                    break;
                case 0xE8:
                    Chip.OctalMode = true;
                    break;
                case 0xFF:
                    Chip.OctalMode = false;
                    break;
                case 0x9B:
                    _rpmcStatus = Rpmc(address, data);
                    break;
                default:
                    return Failed(command.Name, command.Opcode);
            }
            return new spiApiResponse();
        }

        public spiApiResponse WriteRegister(SQspiCommandParameters command, byte value, int byteCount)
        {
            if (!Powered || command.Opcode != (uint)SpiJEDEC.WriteStatusRegister)
            {
                return Failed(command.Name, command.Opcode);
            }
            Chip.Registers[1] = value;
            return new spiApiResponse();
        }

        public apiResponseDetails ReadSpecialData(byte opcode, uint length, uint timeoutMs, uint address)
        {
            bool pass = Powered && opcode == (byte)SpiJEDEC.ReadStatusRegister;
            return Details(pass, pass ? new[] { Chip.Registers[1] } : new byte[0]);
        }

        public apiResponseDetails ReadSpecialMemory(byte[] command, uint length, uint addressBytes, uint dummyCycles, uint dataLines)
        {
            bool pass = Powered && command[0] == 0x4B;
            return Details(pass, pass ? Chip.Otp.Skip(SimulatedAtxp032.FactoryStart).Take((int)length).ToArray() : new byte[0]);
        }

        public spiApiResponse EraseDevice(SQspiCommandParameters command, uint numberOfSectors, uint sectorSizeBytes, uint address, uint addressStep)
        {
            if (!Powered || command.Opcode != 0xD8)
            {
                return _lastResult = Failed(command.Name, command.Opcode);
            }
            Array.Fill(Chip.Flash, (byte)0xFF, (int)address, (int)(numberOfSectors * sectorSizeBytes));
            return _lastResult = new spiApiResponse();
        }

        /// <summary>Programs numberOfSlices pages from DataBuffer at sliceOffset pages; programming only clears bits.</summary>
        public spiApiResponse BeginWriteData(SQspiCommandParameters command, long numberOfSlices, long pageSize, long sliceOffset, long transferLength = 0)
        {
            byte[] memory = Memory(command, 0x02, 0x9B);
            if (memory == null)
            {
                return _lastResult = Failed(command.Name, command.Opcode);
            }
            long start = sliceOffset * pageSize;
            for (long i = 0; i < numberOfSlices * pageSize; i++)
            {
                memory[start + i] &= DataBuffer[i];
            }
            return _lastResult = new spiApiResponse();
        }

        /// <summary>Compares the span with DataBuffer; EndVerifyData tells the result.</summary>
        public spiApiResponse BeginVerifyData(SQspiCommandParameters command, long numberOfSlices, long pageSize, long sliceSize, long sliceOffset, long transferLength = 0)
        {
            byte[] memory = Memory(command, 0x0B, 0x77);
            if (memory == null)
            {
                return _lastResult = Failed(command.Name, command.Opcode);
            }
            long start = sliceOffset * pageSize;
            _lastResult = new spiApiResponse();
            for (long i = 0; i < numberOfSlices * pageSize; i++)
            {
                if (memory[start + i] != DataBuffer[i])
                {
                    _lastResult = new spiApiResponse { Fail = true, ResponseValue = (uint)(start + i), ResponseString = string.Format("mismatch at address 0x{0:X6}: expected 0x{1:X2}, read 0x{2:X2}", start + i, DataBuffer[i], memory[start + i]) };
                    break;
                }
            }
            return new spiApiResponse();
        }

        public spiApiResponse EndVerifyData(int timeoutMs = 0)
        {
            return Powered ? _lastResult : Failed("End Verify Data", 0);
        }

        public spiApiResponse ReadData(SQspiCommandParameters command, uint sliceOffset, uint numberOfSlices, uint sliceSizeBytes, uint pageSize, byte[] data, uint timeoutMs)
        {
            byte[] memory = Memory(command, 0x0B, 0x77);
            if (memory == null)
            {
                return Failed(command.Name, command.Opcode);
            }
            Array.Copy(memory, (long)sliceOffset * sliceSizeBytes, data, 0, (long)numberOfSlices * sliceSizeBytes);
            return new spiApiResponse();
        }

        public string CreateStringFromBuffer(string prefix, byte[] data)
        {
            return prefix + string.Join(" ", data.Select(b => b.ToString("X2")));
        }

        private byte[] Memory(SQspiCommandParameters command, uint flashOpcode, uint otpOpcode)
        {
            if (!Powered)
            {
                return null;
            }
            return command.Opcode == flashOpcode ? Chip.Flash : command.Opcode == otpOpcode ? Chip.Otp : null;
        }

        /// <summary>
        /// RPMC command type 0 sets the root key of counter data[0] when the truncated signature
        /// checks; type 1 checks the signature of an HMAC-key update made with that root key.
        /// </summary>
        private byte Rpmc(uint commandType, byte[] data)
        {
            byte counter = data[0];
            if (commandType == 0)
            {
                if (Chip.RootKeys[counter] != null)
                {
                    return 0x02;
                }
                byte[] key = data[2..34];
                byte[] signature = HMACSHA256.HashData(key, new byte[] { 0x9B, 0x00, counter, data[1] });
                if (!signature[4..].SequenceEqual(data[34..62]))
                {
                    return 0x06;
                }
                Chip.RootKeys[counter] = key;
                return 0x80;
            }
            if (commandType == 1 && Chip.RootKeys[counter] != null)
            {
                byte[] keyData = data[2..6];
                byte[] hmacKey = HMACSHA256.HashData(Chip.RootKeys[counter], keyData);
                byte[] signature = HMACSHA256.HashData(hmacKey, new byte[] { 0x9B, 0x01, counter, data[1] }.Concat(keyData).ToArray());
                if (signature.SequenceEqual(data[6..38]))
                {
                    Chip.HmacKeys[counter] = hmacKey;
                    return 0x80;
                }
            }
            return 0x06;
        }

        private spiApiResponse Failed(string name, uint opcode)
        {
            string reason = Powered ? "is not supported" : "failed: the device is not powered";
            return new spiApiResponse { Fail = true, ResponseValue = opcode, ResponseString = string.Format("{0}: opcode 0x{1:X2} {2}", name, opcode, reason) };
        }

        private static apiResponseDetails Details(bool pass, byte[] data)
        {
            return new apiResponseDetails { Status = pass ? spiApiResponseStatus.Pass : spiApiResponseStatus.Fail, ResponseData = data };
        }
    }
}
