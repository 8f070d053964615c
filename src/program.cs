/*
 * Parses command-line option pairs into SPI transactions and settings, opens the bit-bang emulator
 * and runs every transaction in order once per round. Each round prints a counter, the time and
 * every received byte in hex, then clears the received lists. Rounds repeat count times with
 * interval milliseconds between them, or without end when count is 0.
 */
using System;
using System.Collections.Generic;

namespace BBSPI
{
    class Program
    {
        static int Main(string[] args)
        {
            SPIEmulatorViaBitBang ftdev;
            // Any exception from constructing the emulator is reported as the library failing to
            // load, and the program exits with 1.
            try {
                ftdev = new SPIEmulatorViaBitBang();
            }catch{
                Console.WriteLine("FTD2XX_NET.dllが読み込めません.");
                return 1;
            }
            List<ComVal> cominfo = new List<ComVal>();
            UInt32 baudRate = 115200;
            int count = 1;
            int interval = 1000;


            // Options come as flag/value pairs, so an odd count or fewer than two arguments is
            // rejected.
            if(args.Length < 2 || args.Length % 2 != 0)
            {
                Console.WriteLine("ToFewArgs");
                return 1;
            }
            for (int i = 0; i < args.Length; i+=2)
            {
                switch (args[i])
                {
                    // Each -d adds one transaction from comma-separated hex bytes; for example,
                    // "9F,00" sends 0x9F then 0x00. A token that isn't hex or exceeds FF throws.
                    case "-d":
                        ComVal val = new ComVal();
                        val.rx = new List<Byte>();
                        val.tx = new List<Byte>();
                        string[] bytes = args[i + 1].Split(new char[] { ',' });
                        for (int j = 0; j < bytes.Length; j++)
                        {
                            val.tx.Add(Convert.ToByte(bytes[j], 16));
                        }
                        cominfo.Add(val);
                        break;
                    case "-b":
                        baudRate = Convert.ToUInt32(args[i + 1]);
                        break;
                    // With fewer than two parts, the defaults of 1 round and 1000 ms stay.
                    case "-r":
                        string[] param = args[i+1].Split(new char[] { ',' });
                        if(param.Length >= 2)
                        {
                            count = Convert.ToInt32(param[0]);
                            interval = Convert.ToInt32(param[1]);
                        }
                        
                        break;
                    default:
                        Console.WriteLine("NON supported argument");
                        return 1;
                }
            }

                Byte misoBit = 1;
                Byte mosiBit = 0;
                Byte clkBit = 4;
                Byte ssBit = 2;
            
            bool rv = ftdev.Open(misoBit,mosiBit,clkBit,ssBit,baudRate);
                if (!rv)
                {
                    return 1;
                }
                for(int cnt =0; true; )
                {
                    // Communicate
                    for (int i = 0; i < cominfo.Count; i++)
                    {
                        // curVal is a copy of the struct, but its rx field points to the same list
                        // as the stored element, so bytes that Communicate appends show up in
                        // cominfo.
                        ComVal curVal = cominfo[i];
                        rv = ftdev.Communicate(curVal.tx, ref curVal.rx);
                        if (!rv)
                        {
                            return 1;
                        }
                    }
                    Console.Write(cnt.ToString()+",");
                    Console.Write(DateTime.Now.ToString("HH:mm:ss,fff") + ",");
                    for (int i = 0; i < cominfo.Count; i++)
                    {
                        ComVal curVal = cominfo[i];
                        for(int j=0;j<curVal.rx.Count;j++)
                            Console.Write(string.Format("{0:X02},", curVal.rx[j]));
                        curVal.rx.Clear();
                    }
                
                    Console.WriteLine();
                    cnt++;
                    // A count of 0 never breaks, so rounds continue until the process is stopped.
                    if(count != 0)
                        if (cnt >= count)
                            break;
                   System.Threading.Thread.Sleep(interval);
                }

            rv = ftdev.Close();
            if (!rv)
            {
                return 1;
            }
            

            return 0;
        }
    }
}
