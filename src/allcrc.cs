/*
 * Computes two bitwise checksums over the first len (or length) bytes of an array, so a caller can
 * checksum a prefix of a larger buffer. Both shift most significant bit first from a fixed start
 * value and apply no final XOR. A zero length returns the start value unchanged: 0x0000 for the
 * 16-bit one and 0xFFFFFFFF for the 32-bit one.
 */
using System;

namespace txtTobin
{
    //CRC校验类（保留，暂无成员被调用）
    class CRC8_16
    {
    }

    //升级包使用的CRC校验
    class allcrc
    {
        /// <summary>
        /// CRC-16/CCITT：多项式0x1021，初值0x0000，高位先行，不反转，无结果异或
        /// </summary>
        /// <param name="buf">数据</param>
        /// <param name="len">参与校验的长度</param>
        /// <returns>CRC16</returns>
        public ushort crc16_ccitt(byte[] buf, int len)
        {
            ushort crc = 0x0000;
            for (int i = 0; i < len; i++)
            {
                // The byte goes into the top 8 bits of the register, so the eight shifts below
                // consume it high bit first.
                crc ^= (ushort)(buf[i] << 8);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        // The ushort cast drops the bit shifted out of bit 15, which keeps the
                        // register at 16 bits.
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    }
                    else
                    {
                        crc = (ushort)(crc << 1);
                    }
                }
            }
            return crc;
        }

        /// <summary>
        /// 与STM32硬件CRC单元一致的软件CRC32：多项式0x04C11DB7，初值0xFFFFFFFF，
        /// 每个字节作为一个32位字（0x000000XX）按高位先行计算，不反转，无结果异或
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="length">参与校验的长度</param>
        /// <returns>CRC32</returns>
        public UInt32 CRC32Software(byte[] data, int length)
        {
            UInt32 crc = 0xFFFFFFFF;
            for (int i = 0; i < length; i++)
            {
                // The byte is XORed into the low 8 bits, as the word 0x000000XX, so all 32 shifts
                // are needed to move it fully through the register.
                crc ^= data[i];
                for (int j = 0; j < 32; j++)
                {
                    if ((crc & 0x80000000) != 0)
                    {
                        crc = (crc << 1) ^ 0x04C11DB7;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }
            return crc;
        }
    }
}
