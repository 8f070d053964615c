/*
 * Drives an FTDI device in synchronous bit-bang mode so it acts as an SPI master, sending each
 * byte most significant bit first. Open records which pin bit carries each signal and configures
 * the device. Communicate and Close use the device handle that Open stores, so Open must succeed
 * first. Communicate turns each transmit byte into pin samples and writes them in one call. It
 * then reads back the same number of samples and rebuilds the received bytes from the MISO bit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FTD2XX_NET;

namespace BBSPI
{
    public class SPIEmulatorViaBitBang{
            /// <summary>
            /// Bit positions of each signal within the pin byte, set by Open and used by GetByteVal
            /// and the MISO decode.
            /// </summary>
            int misoBit;
            int mosiBit;
            int sckBit;
            int ssBit;

            FTDI ftdev = null;


            public bool Open(Byte misoBit,Byte mosiBit,Byte sckBit,Byte ssBit,UInt32 baudRate)
            {
                this.misoBit = misoBit;
                this.mosiBit = mosiBit;
                this.sckBit = sckBit;
                this.ssBit = ssBit;
                //Open Device
                ftdev = new FTDI();
                FTDI.FT_STATUS ftStatus = ftdev.OpenByIndex(0);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    Console.WriteLine("#FT_OpenByIndex()に失敗");
                    return false;
                }

                //BitBang Mode
                ftStatus = ftdev.SetBitMode(GetByteVal(1,1,1), 4); // BitBang SyncMode
                // The mask built by GetByteVal(1,1,1) makes only the MOSI, SCK and SS pins
                // outputs, so MISO stays an input that can be sampled.
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    Console.WriteLine("#FT_SetBitMode()に失敗");
                    // Each failure after the device is opened closes it before returning false, so
                    // a failed Open leaves no open handle.
                    ftdev.Close();
                    return false;
                }


                // Baud Rate
                ftStatus = ftdev.SetBaudRate(baudRate);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    Console.WriteLine("#FT_SetBaudRate()に失敗");
                    ftdev.Close();
                    return false;
                }
                ftStatus = ftdev.SetLatency(2);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    Console.WriteLine("#FT_SetLatency()に失敗");
                    ftdev.Close();
                    return false;
                }

                return true;
            }



            public bool Communicate(List<Byte> txData,ref List<Byte> rxData)
            {


                UInt32 txBytes = 0;
                Byte[] txDatas = txData.ToArray();
                // Sixteen samples per byte, one with SCK low and one with SCK high for each bit,
                // plus two header and two trailer samples; for example, 3 bytes give 3*8*2+4 = 52.
                int writeDataSize = (txDatas.Length * 8 * 2) + 4;

                Byte[] writeData = new byte[writeDataSize];

                // Header: all lines high (idle, SS deasserted), then all low, which asserts SS
                // with SCK low before the first bit.
                writeData[0] = GetByteVal(1, 1, 1);
                writeData[1] = GetByteVal(0, 0, 0);
                for(int writeCounter=0,sourceCounter=0;sourceCounter<txDatas.Length;sourceCounter++)
                {
                    Byte currentValue = txDatas[sourceCounter];
                    for(int i=0;i<8;i++)
                    {
                        int bitVal;
                        if ((0x80 & currentValue) != 0)
                        {
                            bitVal = 1;
                        }
                        else
                        {
                            bitVal = 0;
                        }
                        // MOSI is set while SCK is low and held while SCK rises, so the data is
                        // stable on the rising edge; shifting left walks from bit 7 down to bit 0.
                        writeData[2 + writeCounter] = GetByteVal(bitVal, 0, 0);
                        writeData[2 + writeCounter+1] = GetByteVal(bitVal, 1, 0);
                        writeCounter += 2;
                        currentValue <<= 1;
                    }

                }
                // Trailer: SCK returns high with SS still low, then SS rises to end the
                // transaction.
                writeData[writeDataSize - 2] = GetByteVal(1, 1, 0);
                writeData[writeDataSize - 1] = GetByteVal(1, 1, 1);

                // Write
                FTDI.FT_STATUS ftStatus = ftdev.Write(writeData, writeDataSize, ref txBytes);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    Console.WriteLine("#FT_Write()に失敗");
                    return false;
                }

                // Synchronous bit-bang yields one pin sample per written byte, so the read asks
                // for exactly writeDataSize bytes.
                Byte[] readData = new byte[writeDataSize];
                UInt32 rxBytes = 0;
                ftStatus = ftdev.Read(readData, (UInt32)writeDataSize, ref rxBytes);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    Console.WriteLine("#FT_Read()に失敗");
                    return false;
                }

                Byte outdata = 0x00;
                // Bit k of byte b comes from readData[4 + 16*b + 2*k]; for example, bit 0 of byte
                // 1 is readData[20]. Results are appended to rxData, so the caller must clear it
                // between calls.
                for(int readCounter=4, byteCounter=0; byteCounter < txDatas.Length;byteCounter++)
                {
                    outdata = 0x00;
                    for(int tmpCounter=0;tmpCounter<8*2;tmpCounter+=2)
                    {
                        outdata <<= 1;
                        if ((readData[readCounter + tmpCounter] & (1<<misoBit)) != 0)
                        {
                            outdata |= 0x01;
                        }
                    }
                    readCounter += 16;
                    rxData.Add(outdata);
                }
                return true;
            }

            public bool Close()
            {
                FTDI.FT_STATUS ftStatus = ftdev.Close();
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// With the program's mapping MOSI=0, SCK=4, SS=2, GetByteVal(1,1,1) is 0x15 and
            /// GetByteVal(1,1,0) is 0x11.
            /// </summary>
            byte GetByteVal(int mosi , int sck,int ss)
            {
                int val = 0;
                if(mosi !=0)
                {
                    val |= 1 << mosiBit;
                }
                if(sck !=0)
                {
                    val |= 1 << sckBit;
                }
                if(ss != 0)
                {
                    val |= 1 << ssBit;
                }

                return (byte)val;
            }
    }
}
