/*
 * Holds one SPI transaction: the bytes to send and the bytes received back.
 */
using System;
using System.Collections.Generic;

    namespace BBSPI
{
    struct ComVal
    {
        public List<Byte> tx;
        public List<Byte> rx;
    };
}
