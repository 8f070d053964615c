// Stand-in for FTDI's managed wrapper FTD2XX_NET and one USB adapter behind it, which these
// machines have neither of. It holds only the members that src/ calls. It models one adapter at
// index 0 in synchronous bit-bang mode, with pin D1 (RXD) jumpered to D0 (TXD) as on a loopback
// plug, so D1 reads the level that D0 drives.
using System;
using System.Collections.Generic;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED
        }

        bool opened;
        byte outputMask;
        byte outputLevels;
        UInt32 baudRate;
        byte latency;
        Queue<byte> received = new Queue<byte>();

        public FT_STATUS OpenByIndex(UInt32 index)
        {
            if (index != 0)
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }
            opened = true;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetBitMode(byte mask, byte bitMode)
        {
            if (!opened)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            outputMask = mask;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetBaudRate(UInt32 baudRate)
        {
            if (!opened)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            this.baudRate = baudRate;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetLatency(byte latency)
        {
            if (!opened)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            this.latency = latency;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref UInt32 numBytesWritten)
        {
            if (!opened)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            // Synchronous bit-bang: the pins are sampled before each byte drives the outputs.
            for (int i = 0; i < numBytesToWrite; i++)
            {
                received.Enqueue(SamplePins());
                outputLevels = (byte)(dataBuffer[i] & outputMask);
            }
            numBytesWritten = (UInt32)numBytesToWrite;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Read(byte[] dataBuffer, UInt32 numBytesToRead, ref UInt32 numBytesRead)
        {
            if (!opened)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            numBytesRead = 0;
            while (numBytesRead < numBytesToRead && received.Count > 0)
            {
                dataBuffer[numBytesRead++] = received.Dequeue();
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            if (!opened)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            opened = false;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Pins that are not outputs read low, except D1, which reads D0 through the jumper.
        /// </summary>
        byte SamplePins()
        {
            if ((outputMask & 0x02) != 0)
            {
                return outputLevels;
            }
            return (byte)(outputLevels | ((outputLevels & 0x01) << 1));
        }
    }
}
