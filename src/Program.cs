/*
 * Turns a raw firmware .bin into an update package made of fixed 106-byte frames and writes it as
 * a .mcu file next to the input. Main gathers the soft version, machine type and board type,
 * either from a config file given with the firmware path as two arguments or from console prompts.
 * It fixes the cache address and hands a bin_fw to SaveAndSwitch, which builds the output name and
 * calls ReadBinAndSwitch. ReadBinAndSwitch reserves frame 0 in ListSwitchPkg and appends one
 * CRC16-protected frame per 100 bytes read. It then fills frame 0 with image-wide details,
 * including a CRC32 of all padded data, and SaveSwitchBinToFile writes the frames in list order.
 * Static fields carry the output name, path and total size back to Main for the closing summary,
 * while the string-based number-base helpers stand apart from that path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;


namespace txtTobin
{
    class Program
    {
        private StringBuilder AlltxtFileString = new StringBuilder();
        private CRC8_16 CrcClassA = new CRC8_16();
        /// <summary>
        /// Supplies crc16_ccitt for the 104-byte CRC span of each frame and CRC32Software for the
        /// whole padded image in ReadBinAndSwitch.
        /// </summary>
        private allcrc ALLCRC = new allcrc();

        /// <summary>
        /// getKeyWord matches these keys as plain substrings anywhere in a config line, so any line
        /// that holds the key text is a candidate.
        /// </summary>
        private static String soft_version_key = "SOFT_VERSION";
        private static String board_type_key = "BOARD_TYPE";
        private static String machine_type_key = "MACHINE_TYPE";
        private static String app_start_addr_key = "APP_START_ADDR";
        private static String app_cache_addr_key = "APP_CACHE_ADDR";
        private static String app_config_addr_key = "APP_CONFIG_ADDR";

        /// <summary>
        /// Matches any run of characters outside 0-9, A-F and a-f, so a successful match means the
        /// text is not pure hex; an empty string does not match at all.
        /// </summary>
        public static String PATTERN = @"([^A-Fa-f0-9]|\s+?)+";

        /// <summary>
        /// Written little-endian into the header frame's cache-address field, so 0x08009000 becomes
        /// 00 90 00 08; Main assigns it in every mode before conversion.
        /// </summary>
        private const UInt32 AppStartCacheAddr = 0x8009000;  //app程序缓冲区
        private const string ToolsVersiong = "V0.03";
        /// <summary>
        /// A frame is 106 bytes: the first 104 are covered by the CRC16 and the last two hold it
        /// low byte first; in a data frame those 104 are a 4-byte prefix (index, board type, soft
        /// version) plus 100 firmware bytes.
        /// </summary>
        private const int FwFrameMaxLen = 106;        //每帧长度
        private const int FwFrameCrcLen = 104;        //每帧参与CRC的长度
        private const int SourceMaxLen = 100;         //每帧固件数据长度

        /// <summary>
        /// 0 means console prompts, 1 means more than two arguments (rejected), 2 means config file
        /// plus firmware path; Main picks the mode from args.Length.
        /// </summary>
        private static int use_config_src = 0;        //使用配置文件
        /// <summary>
        /// SaveAndSwitch sets the name and path and ReadBinAndSwitch sets total_firware_length;
        /// Main prints all three only after a successful conversion.
        /// </summary>
        private static string update_firware_path = "";
        private static string update_firware_name = "";
        private static int total_firware_length = 0;
        /// <summary>
        /// Frames in output order; index 0 is the header frame, reserved before any data frame is
        /// added, so the list must be empty when ReadBinAndSwitch starts for index 0 to be this
        /// run's header.
        /// </summary>
        private List<AppSwitch> ListSwitchPkg = new List<AppSwitch>();
        /// <summary>
        /// Settings Main collects for one conversion; Main fills bin_file_name, app_ver, soft_ver,
        /// machine_type, board_type and app_cache_addr, while hard_ver keeps its default 0, so the
        /// header carries 00 then FF for it.
        /// </summary>
        public class bin_fw
        {
            public string bin_file_name;  //固件的原始名字

            /// <summary>
            /// Soft version text as typed or read, e.g. "12"; it becomes part of the output file
            /// name, not of any frame.
            /// </summary>
            public string app_ver;      //应用层用户使用的一段版本号
            public byte soft_ver;       //存储软件版本的一段长度
            public byte hard_ver;       //存储硬件版本的一段长度
            public byte fw_type;        //固件类型
            public UInt32 app_run_addr;     //执行addr
            public UInt32 app_cache_addr;   //缓存addr
            public Int16 machine_type;      //机器类型
            public byte board_type;          //板卡类型
            public byte error_num;          //升级次数
            public byte is_enc_key;         //是否需要加密，0表示不加密
            public byte[] enc_key = new byte[64];   //AES秘钥

        };


        /// <summary>
        /// 判断一个字符串是否为合法16进制
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        static public bool IsIllegalHexadecimal(String hex)
        {
            // True means illegal, because any character outside the hex digits makes the pattern
            // match; callers test for false and check for empty input themselves, since an empty
            // string counts as legal here.
            return Regex.IsMatch(hex, PATTERN);
        }

        //将普通字符串变成16进制数组
        /// <summary>
        /// 将普通字符串变成16进制数组
        /// </summary>
        /// <param name="hexString">16进制字符串</param>
        /// <returns>16进制 数组</returns>
        static public byte[] strToHexByte(string hexString)
        {
            //预处理，对无效字符进行替换
            hexString = hexString.Replace(" ", "");
            hexString = hexString.Replace("\r\n", "");

            // A non-hex input only prints a message; the conversion below still runs, and
            // Convert.ToByte throws FormatException on the first pair that is not hex.
            if (Regex.IsMatch(hexString, PATTERN))
            {
                // 输入的不是16进制字符串
                Console.Write("输入的不是数字\r\n");
            }

            // An odd length gets a 0 inserted before the last digit, so "ABC" becomes "AB0C" and
            // yields 0xAB, 0x0C.
            if (hexString.Length % 2 != 0)
            {
                hexString = hexString.Insert(hexString.Length - 1, "0");
            }

            // Each pair of characters becomes one byte, high nibble first.
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                //将string转换成16进制的byte
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return returnBytes;
        }

        /// <summary>
        /// 10进制转2进制
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static string DecToBin(string x)
        {
            string str = null;
            int DecimalNum = Convert.ToInt32(x);

            int i = 0;
            //短除法除以2进制
            long result = 0;
            //计数器
            long currentIndex = 0;
            // Each remainder is a binary digit stored as a decimal digit at place i, so 5 gives 1
            // + 0*10 + 1*100 = 101; zero or negative input skips the loop and returns "0".
            while (DecimalNum > 0)
            {
                result = DecimalNum % 2;
                DecimalNum /= 2;

                currentIndex += result * Pow(10, i);
                i++;
            }

            str = Convert.ToString(currentIndex);

            return str;
        }

        /// <summary>
        /// hex字符串转ASCII码字符串
        /// </summary>
        /// <param name="hexString">hex字符串</param>
        /// <returns>ASCII字符串</returns>
        public static string HexToAscii(string hexString)
        {
            StringBuilder sb = new StringBuilder();

            // Takes the string two characters at a time and turns each pair into one char code, so
            // "4142" becomes "AB"; a trailing odd character is dropped because the loop stops at
            // Length - 2.
            for (int i = 0; i <= hexString.Length - 2; i += 2)
            {
                //16进制转化为10进制
                //然后10进制强制类型转换为字符
                sb.Append(Convert.ToString(Convert.ToChar(int.Parse(hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber))));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 10进制转8进制
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static string DecToOtc(string x)
        {
            string str = null;
            int DecimalNum = Convert.ToInt32(x);

            int i = 0;
            //短除法除以8进制
            long result = 0;
            //计数器
            long currentIndex = 0;
            // Same digit packing as DecToBin but in base 8: 64 gives remainders 0, 0, 1 and the
            // result 100.
            while (DecimalNum > 0)
            {
                result = DecimalNum % 8;
                DecimalNum /= 8;

                currentIndex += result * Pow(10, i);
                i++;
            }

            str = Convert.ToString(currentIndex);

            return str;
        }

        /// <summary>
        /// 10进制转16进制
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static string DecToHex(string x)
        {
            // Null or empty input returns "0" before Convert.ToInt32 can see it.
            if (string.IsNullOrEmpty(x))
            {
                return "0";
            }
            string str = null;
            int DecimalNum = Convert.ToInt32(x);
            //定义堆栈
            Stack stack = new Stack();
            int i = 0;
            //短除法除以16进制
            while (DecimalNum > 0)
            {
                // Remainders are pushed least significant first, so popping yields the most
                // significant digit first, and ToHex turns "10"-"15" into A-F: 255 pushes "15"
                // twice and gives "FF".
                stack.Push(Convert.ToString(DecimalNum % 16));
                DecimalNum /= 16;
                i++;
            }

            while (stack.Count != 0)
                str += ToHex(Convert.ToString(stack.Pop()));

            // Zero or negative input never enters the loop and leaves str null, so it is reported
            // as "0".
            if (string.IsNullOrEmpty(str))
            {
                str = "0";
            }
            return str;
        }

        /// <summary>
        /// 2进制转10进制
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static string BinToDec(string x)
        {
            string str = null;
            int i = 0;
            //短除法除以2进制   
            int num = Convert.ToInt32(x);
            //短除法除以2进制
            long result = 0;
            //计数器
            long currentIndex = 0;
            // Reads the input's decimal digits as binary digits from the right, weighting digit i
            // by 2^i: "1011" gives 1 + 2 + 0 + 8 = 11.
            while (num > 0)
            {
                result = num % 10;
                num /= 10;

                currentIndex += result * Pow(2, i);
                i++;
            }

            str = Convert.ToString(currentIndex);
            return str;
        }

        /// <summary>
        /// 2进制转10进制
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static string BinToDec(string x, Int16 iLength)
        {
            StringBuilder str = new StringBuilder();
            int len = 0;
            // The chunk count is the ceiling of Length / iLength, so a short tail still gets its
            // own chunk.
            len = x.Length / iLength;
            if (x.Length % iLength > 0)
            {
                len++;
            }
            int num = 0;
            for (int k = 0; k < len; k++)
            {
                // The last chunk takes whatever is left when fewer than iLength characters remain.
                if ((k + 1) * iLength > x.Length)
                {
                    num = Convert.ToInt32(x.Substring(k * iLength, (x.Length - k * iLength)));
                }
                else
                {
                    num = Convert.ToInt32(x.Substring(k * iLength, iLength));
                }

                int i = 0;
                //短除法除以2进制
                long result = 0;
                //计数器
                long currentIndex = 0;
                while (num > 0)
                {
                    result = num % 10;
                    num /= 10;

                    currentIndex += result * Pow(2, i);
                    i++;
                }

                // Each chunk is written as at least two decimal digits, so "00010001" with iLength
                // 4 gives "01" + "01" = "0101".
                str.AppendFormat("{0:D2}", currentIndex);
            }
            return str.ToString();
        }

        /// <summary>
        /// 8位2进制转16进制
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static string BinToHex(string x, Int16 iLength)
        {
            StringBuilder str = new StringBuilder();
            int len = 0;
            len = x.Length / iLength;
            if (x.Length % iLength > 0)
            {
                len++;
            }
            int num = 0;
            for (int k = 0; k < len; k++)
            {
                if ((k + 1) * iLength > x.Length)
                {
                    num = Convert.ToInt32(x.Substring(k * iLength, (x.Length - k * iLength)));
                }
                else
                {
                    num = Convert.ToInt32(x.Substring(k * iLength, iLength));
                }

                int i = 0;
                //短除法除以2进制
                long result = 0;
                //计数器
                long currentIndex = 0;
                // Each chunk's value goes through DecToHex, so "11110001" with iLength 4 gives "F"
                // then "1", i.e. "F1"; an all-zero chunk adds "0", and a chunk worth 16 or more
                // (possible when iLength is above 4) adds two or more hex digits.
                while (num > 0)
                {
                    result = num % 10;
                    num /= 10;

                    currentIndex += result * Pow(2, i);
                    i++;
                }
                //Int16 转换为hex字符串
                str.Append(DecToHex(currentIndex.ToString()));
            }
            return str.ToString();
        }

        /// <summary>
        /// 8进制转10进制
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static string OctToDec(string x)
        {
            string str = null;
            int DecimalNum = Convert.ToInt32(x);

            int i = 0;
            //短除法除以8进制
            long result = 0;
            //计数器
            long currentIndex = 0;
            // Weights decimal digits by powers of 8 from the right: "17" gives 7 + 1*8 = 15.
            while (DecimalNum > 0)
            {
                result = DecimalNum % 10;
                DecimalNum /= 10;

                currentIndex += result * Pow(8, i);
                i++;
            }

            str = Convert.ToString(currentIndex);
            return str;
        }

        /// <summary>
        /// 16进制转10进制
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static string HexToDec(string x)
        {
            if (string.IsNullOrEmpty(x))
            {
                return "0";
            }
            string str = null;
            //定义堆栈
            Stack stack = new Stack();
            int i = 0;
            int k = 0;
            int d = x.Length;
            long result = 0;
            //从右往左一次进栈
            while (i < d)
            {
                // Pushes each character's value from left to right, so the last character is
                // popped first with weight 16^0: "1F" gives 15*1 + 1*16 = 31. ToDec maps only
                // uppercase A-F; other characters go to Convert.ToInt64 as they are.
                stack.Push(ToDec(Convert.ToString(x[i])));
                i++;
            }
            while (stack.Count != 0)
            {
                result += Convert.ToInt64(stack.Pop()) * (Pow(16, k));
                k++;
            }
            str = Convert.ToString(result);
            return str;
        }

        #region 辅助方法
        //幂运算
        private static long Pow(long x, long y)
        {
            // Multiplies x by itself y - 1 times, with temp holding the base: Pow(10, 3) goes 10,
            // 100, 1000. A y of 0 returns 1, and a negative y returns x unchanged.
            long i = 1;
            //temp = 保证x的值不变
            long temp;
            temp = x;
            if (y == 0)
                return 1;
            else
            {
                while (i < y)
                {
                    x *= temp;
                    i++;
                }

            }
            return x;
        }
        #region Hex转换

        /// <summary>
        /// Maps a single uppercase hex letter to its decimal text; digits and anything else come
        /// back unchanged, which lets "0"-"9" pass straight to Convert.ToInt64.
        /// </summary>
        private static string ToDec(string x)
        {
            switch (x)
            {
                case "A":
                    return "10";
                case "B":
                    return "11";
                case "C":
                    return "12";
                case "D":
                    return "13";
                case "E":
                    return "14";
                case "F":
                    return "15";
            }
            return x;
        }

        /// <summary>
        /// Inverse of ToDec for one remainder: "10"-"15" become A-F, and "0"-"9" pass through.
        /// </summary>
        private static string ToHex(string x)
        {
            switch (x)
            {
                case "10":
                    return "A";
                case "11":
                    return "B";
                case "12":
                    return "C";
                case "13":
                    return "D";
                case "14":
                    return "E";
                case "15":
                    return "F";
            }
            return x;
        }
        #endregion

        //convert byte[] to hex string 
        /// <summary>
        ///convert byte[] to hex string 
        /// </summary>
        /// <param name="bytes">传入的字节数组</param>
        /// <returns>该字节数组的16进制字符串表达格式</returns>
        public static string ToHexString(byte[] bytes) // 0xae00cf => "AE00CF"
        {
            string hexString = string.Empty;
            // Null input yields an empty string; otherwise each byte adds two uppercase digits, so
            // {0xAE, 0x00} gives "AE00".
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();

                for (int i = 0; i < bytes.Length; i++)
                {
                    strB.Append(bytes[i].ToString("X2"));
                }
                hexString = strB.ToString();
            }
            return hexString;
        }

        #endregion

        //写入转化后的数据到文件，数据为switch升级数据
        public int SaveSwitchBinToFile(string path, List<AppSwitch> list_bin)
        {
            //创建

            FileStream fileStream = new FileStream(path, FileMode.Create);

            // FileMode.Create replaces an existing output. Each frame's 106-byte array is written
            // raw in list order, so the header frame lands first; the encoding only affects string
            // writes and none occur here. Closing the writer also closes the stream.
            BinaryWriter binaryWriter = new BinaryWriter(fileStream, Encoding.Unicode);

            for (int i = 0; i < list_bin.Count; i++)
            {
                binaryWriter.Write(list_bin[i].switch_source);
            }

            binaryWriter.Close();

            return 0;
        }

        //读出bin文件，并且转化成switch格式
        public int ReadBinAndSwitch(bin_fw fw_info, string bin_path, string save_path)
        {
            // Reads the bin in 100-byte chunks and wraps each in a data frame; on the first empty
            // read it fills the header frame and writes everything, and that branch is the only
            // exit that saves the file.
            int SourcePos = 0;
            // Holds every data byte, padded to whole frames, for the whole-image CRC32.
            byte[] firware_src = new byte[new FileInfo(bin_path).Length + SourceMaxLen];//保存总数据，用于总数据校验。
            // Advances by exactly 100 per data frame, since short reads are padded here too; its
            // final value is the byte count fed to CRC32Software.
            int firware_src_index = 0; 
            byte[] Source;

            FileStream fs = new FileStream(bin_path, FileMode.Open);


            BinaryReader binaryReader = new BinaryReader(fs);

            //主包用来填写总包头
            AppSwitch sourcepkg_main = new AppSwitch();
            // Frame 0 is added empty first and filled only after the last data frame, because its
            // frame count and CRC32 depend on all the data.
            Array.Clear(sourcepkg_main.switch_source, 0, FwFrameMaxLen);
            ListSwitchPkg.Add(sourcepkg_main);


            // Holds the next frame's index; after the last data frame it equals data frames + 1,
            // i.e. the total frame count including the header.
            UInt16 fw_bao_index = 0;
            fw_bao_index++; //序列号0为头包，数据包从1开始

            do
            {
                AppSwitch sourcepkg = new AppSwitch();
                SourcePos = 0;

                // ReadBytes returns fewer than 100 bytes only at the end of the stream and an
                // empty array once the stream is used up, and the empty array drives the branch
                // below.
                Source = binaryReader.ReadBytes(SourceMaxLen);

                // A 250-byte bin gives data frames 1, 2 and 3 (the last holds 50 bytes plus 50 of
                // 0xFF); the fourth read is empty, fw_bao_index is 4, CRC32 covers 300 bytes and
                // the output is 4 * 106 = 424 bytes. An empty bin gives a header-only 106-byte
                // file with CRC32 over zero bytes.
                if (Source.Length == 0)
                {

                    // ListSwitchPkg[0] returns a copy of the struct, but the copy shares the same
                    // switch_source array, so the writes below land in the stored header frame.
                    ushort crc;

                    //这是个头包，单独发送，不需要统计CRC
                    ListSwitchPkg[0].switch_source[SourcePos++] = 00;
                    ListSwitchPkg[0].switch_source[SourcePos++] = 00;
                    // Bytes 0-1 are the header's own index 0; bytes 2-3 carry the total frame
                    // count, little-endian.
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(fw_bao_index & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(fw_bao_index >> 8 & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = fw_info.board_type;
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(fw_info.soft_ver & 0xFF);
                    // Each version byte is followed by its bitwise complement as a check byte, so
                    // soft_ver 0x12 is written as 12 ED.
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(~(fw_info.soft_ver) & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(fw_info.hard_ver & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(~(fw_info.hard_ver) & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(fw_info.app_cache_addr & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(fw_info.app_cache_addr >> 8 & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(fw_info.app_cache_addr >> 16 & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(fw_info.app_cache_addr >> 24 & 0xFF);


                    // CRC32 runs over the padded image rather than the raw file, so the 0xFF fill
                    // of a short last frame is included.
                    UInt32 crc32 = ALLCRC.CRC32Software(firware_src, firware_src_index);

                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(crc32 & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(crc32 >> 8 & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(crc32 >> 16 & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(crc32 >> 24 & 0xFF);

                    // Build time from the local clock: the year as two bytes little-endian, then
                    // month, day, hour and minute one byte each, then two zero bytes at offsets
                    // 23-24.
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(DateTime.Now.Year & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(DateTime.Now.Year >> 8 & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(DateTime.Now.Month & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(DateTime.Now.Day & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(DateTime.Now.Hour & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(DateTime.Now.Minute & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = 0;
                    ListSwitchPkg[0].switch_source[SourcePos++] = 0;

                    //app_ver 区域填0
                    for(int i = 0; i < 64; i++)
                    {
                        ListSwitchPkg[0].switch_source[SourcePos++] = 0;
                    }
                    // Machine type is written high byte first, unlike the other multi-byte fields:
                    // 0x0102 gives 01 02 at offsets 89-90.
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(fw_info.machine_type >> 8 & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(fw_info.machine_type & 0xFF);

                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(fw_info.board_type & 0xFF);

                    // 补齐到CRC计算长度
                    int dx1 = (FwFrameCrcLen - SourcePos);
                    // Pads from offset 92 up to 104 with zeros, so the header CRC covers the same
                    // 104-byte span as data frames.
                    for (int i = 0; i < dx1; i++)
                    {
                        ListSwitchPkg[0].switch_source[SourcePos++] = 0;
                    }

                    // CRC16 over bytes 0-103, stored low byte first at 104-105, the same as in
                    // data frames.
                    crc= ALLCRC.crc16_ccitt(ListSwitchPkg[0].switch_source, FwFrameCrcLen);

                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)(crc & 0xFF);
                    ListSwitchPkg[0].switch_source[SourcePos++] = (byte)((crc >> 8) & 0xFF);



                    // Writes only after all frames exist; the method then returns without reaching
                    // the loop condition.
                    SaveSwitchBinToFile(save_path, ListSwitchPkg);
                   
                    // Total package size including the header, which matches the length written to
                    // save_path.
                    total_firware_length = fw_bao_index * FwFrameMaxLen;
                    binaryReader.Close();
                    return 0;
                }

                Array.Clear(sourcepkg.switch_source, 0, FwFrameMaxLen);

                SourcePos = 0;

                // Data frame layout: index little-endian, board type, soft version, 100 data
                // bytes, then CRC16; frames are numbered 1, 2, 3 and so on, with the header alone
                // at 0.
                sourcepkg.switch_source[SourcePos++] = (byte)(fw_bao_index & 0xFF);
                sourcepkg.switch_source[SourcePos++] = (byte)(fw_bao_index >> 8 & 0xFF);
                sourcepkg.switch_source[SourcePos++] = fw_info.board_type;
                sourcepkg.switch_source[SourcePos++] = fw_info.soft_ver;
                
                //some data
                for (int i = 0; i < Source.Length; i++)
                {
                    sourcepkg.switch_source[SourcePos++] = Source[i];
                    firware_src[firware_src_index++] = Source[i];
                }

                //100个字节数据
                if (Source.Length < SourceMaxLen)
                {
                    // A short final chunk is padded with 0xFF in both the frame and the CRC32
                    // buffer, keeping every data frame at 100 payload bytes.
                    for (int i = Source.Length; i < SourceMaxLen; i++)
                    {
                        sourcepkg.switch_source[SourcePos++] = 0xFF;
                        firware_src[firware_src_index++] = 0xFF;
                    }
                }
                ushort crc16;
                crc16 = ALLCRC.crc16_ccitt(sourcepkg.switch_source, FwFrameCrcLen);
                sourcepkg.switch_source[SourcePos++] = (byte)(crc16 & 0xFF);
                sourcepkg.switch_source[SourcePos++] = (byte)(crc16 >> 8 & 0xFF);

                fw_bao_index++;
                ListSwitchPkg.Add(sourcepkg);

            } while (Source.Length != 0);

            return 0;
        }

        /// <summary>
        /// Resolves bin_file_name against the program's base directory and returns -1 if the file
        /// is missing; otherwise it builds the output name and path, publishes them through the
        /// static fields and runs the conversion.
        /// </summary>
        public int SaveAndSwitch(bin_fw fw_info)
        {
            string bin_path;
            string save_path;
            string save_name;

            //判断固件是否存在
            if (!File.Exists((System.AppDomain.CurrentDomain.BaseDirectory + fw_info.bin_file_name)))
            {
                Console.Write(fw_info.bin_file_name + "文件不存在！！ \r\n");
                Console.Write("说明：请把此工具放到bin所在的文件夹！！\r\n");
                Console.Write("完整路径" + System.AppDomain.CurrentDomain.BaseDirectory + fw_info.bin_file_name + "\r\n");
                return -1;
            }
            // The output name is everything before the first ".bin" plus "_", app_ver and ".mcu",
            // so "app.bin" with version "12" becomes "app_12.mcu"; a bin_file_name with a relative
            // directory keeps it, so the package lands beside the bin.
            string temp = fw_info.bin_file_name;
            //切割成字符串数组

            string[] list_nodes = temp.Split(new String[] { ".bin" }, StringSplitOptions.RemoveEmptyEntries);


            save_name = temp.Insert(temp.LastIndexOf('.') < 0 ? temp.Length : temp.LastIndexOf('.'), "_" + fw_info.app_ver);
            //加上版本号

            save_name = list_nodes[0] + "_" + fw_info.app_ver + ".mcu";

            //拼接文件名
            save_path = System.AppDomain.CurrentDomain.BaseDirectory + save_name;           //destination file
            bin_path = System.AppDomain.CurrentDomain.BaseDirectory + fw_info.bin_file_name;   //bin file

            update_firware_name = save_name;
            update_firware_path = save_path;

            // A non-zero result prints a message and returns -1.
            if(ReadBinAndSwitch(fw_info, bin_path,save_path) != 0)
            {
                Console.Write("格式转化错误！！\r\n");
                return -1;
            }
            return 0;

        }

        //从文件中获取字符串 String0-字符串；String1-头部（左侧）；String2-尾部（右侧）
        public static string MidStrEx_New(string sourse, string startstr, string endstr)
        {
            // startstr and endstr go into the pattern as regex text without escaping; the lazy
            // middle returns the shortest text between a start match and the next end match, and
            // with no match Value is an empty string.
            Regex rg = new Regex("(?<=(" + startstr + "))[.\\s\\S]*?(?=(" + endstr + "))", RegexOptions.Multiline | RegexOptions.Singleline);
            return rg.Match(sourse).Value;
        }
        //获取配置文件
        public static string getKeyWord(string file_path, string key_word)
        {
            string line;
            // Scans every line, so when several lines contain key_word the last one wins; returns
            // null when none does.
            StreamReader fs = new StreamReader(file_path);
            string retValue = null; 

            while (fs.Peek() >= 0)
            {
                line = fs.ReadLine();
                if (line.Contains(key_word))
                {
                    // Keeps the text inside the outermost parentheses, so "#define SOFT_VERSION
                    // (0x12)" yields "0x12"; a matching line without parentheses comes back whole.
                    // Contains is a plain substring test, so a longer name that holds the key also
                    // matches.
                    retValue = Regex.Replace(line, @"(.*\()(.*)(\).*)", "$2");
                }
            }

            fs.Close();
            return retValue;
        }


        static void Main(string[] args)
        {
            string Data = "";                     
            bin_fw bin_fw_Data = new bin_fw();
            // This instance owns ListSwitchPkg, and Main runs exactly one conversion with it, so
            // the list starts empty as ReadBinAndSwitch needs.
            Program ps = new Program();
            String current_path = System.AppDomain.CurrentDomain.BaseDirectory;
            string firware_path = "";

            List<string> args_list = new List<string>();
            List<string> config_list = new List<string>();  //每一项包含了可选项的所有信息

            foreach (string node in args)
            {
                args_list.Add(node);
            }

            String help_msg = "==================================================================================\r\n" +
                            "* 工 具 名： mcu_tools.exe (melvevan update tools)                                 \r\n" +
                            "* 参    数： mcu_tools.exe 配置文件 固件路径。                                    \r\n" +
                            "* 功能描述:  bin文件转化为升级包工具。                                            \r\n" +
                            "* 备    注： 此工具只适用于美餐自定义升级,只识别固定格式的配置文件。              \r\n" +
                            "* 工具版本:  V0.0.02                                                              \r\n" +
                            "* 作    者： cyronor                                                               \r\n" +
                            "* 创建时间： 2021-01-05 060606                                                    \r\n" +
                            "================================================================================== ";            

            Console.Write(help_msg + "\r\n");


            // Exactly two arguments select config mode, more than two select the unsupported mode,
            // and zero or one fall back to console prompts, in which case a lone argument is
            // ignored.
            if (args.Length == 2 )                  //有参数
            {
                use_config_src = 2;   //使用配置文件                
                Console.Write("配 置 文 件：\t" + args_list[0] + "\r\n");
            }
            else if (args.Length > 2) {             //有参数
                use_config_src = 1;  //使用枚举配置
                Console.Write("枚举配置\r\n");
            }
            else                                    //无参数
            {
                use_config_src = 0;     //单项输入   
                Console.Write("单项输入\r\n");
            }

            if (use_config_src == 2)
            {
                //从文件中读取所有配置信息
                string config_file_path = "";
                config_file_path = args_list[0];
                firware_path = args_list[1];
                Console.Write("固 件 路 径：\t" + args_list[1] + "\r\n");

                //判断固件路径是否正确
                if (File.Exists(args_list[1]))
                {
                    // Stored relative to the base directory, because SaveAndSwitch prefixes that
                    // directory again when it checks and reads the file.
                    bin_fw_Data.bin_file_name = Path.GetRelativePath(current_path, args_list[1]);
                }
                else                                    //如果是有可能出现错误，退出程序
                {
                    Console.Write("固件不存在，请检查路径是否正确!\r\n" );
                    Console.Write("固件路径：" + args_list[1] + "\r\n");
                    goto Lerror;
                }

                // ?? "" turns a missing key into an empty string, which then fails the check; the
                // 0x or 0X prefix and spaces are stripped, so "(0x12)" gives "12". byte.Parse
                // needs the value to fit in 00-FF and throws otherwise.
                string soft_version = (getKeyWord(config_file_path, soft_version_key) ?? "").Replace("0x", "").Replace("0X", "").Trim(' ');
                if (soft_version != "" && IsIllegalHexadecimal(soft_version) == false)
                {
                    bin_fw_Data.soft_ver = byte.Parse(soft_version, System.Globalization.NumberStyles.HexNumber);
                    // app_ver keeps the text, so leading zeros survive into the output name:
                    // "0x05" names the package with "_05".
                    bin_fw_Data.app_ver = soft_version;
                    Console.Write("软 件 版 本：\t" + soft_version + "\r\n");
                }
                else
                {
                    Console.Write("软件版本不合法：" + soft_version + "\r\n");
                    goto Lerror;
                }

                string machine_type = (getKeyWord(config_file_path, machine_type_key) ?? "").Replace("0x", "").Replace("0X", "").Trim(' ');
                if (machine_type != "" && IsIllegalHexadecimal(machine_type) == false)
                {
                    // Int16.Parse with HexNumber reads up to four hex digits as two's complement,
                    // so "FFFF" becomes -1; the header stores the raw 16 bits, high byte first.
                    bin_fw_Data.machine_type =Int16.Parse(machine_type, System.Globalization.NumberStyles.HexNumber);
                    Console.Write("机器种类码：\t" + machine_type + "\r\n");
                }
                else
                {
                    Console.Write("机器种类码不合法：" + machine_type + "\r\n");
                    goto Lerror;
                }

                string board_type = (getKeyWord(config_file_path, board_type_key) ?? "").Replace("0x", "").Replace("0X", "").Trim(' ');
                if (board_type != "" && IsIllegalHexadecimal(board_type) == false)
                {
                    // One byte, written into the header at offsets 4 and 91 and into every data
                    // frame.
                    bin_fw_Data.board_type = byte.Parse(board_type, System.Globalization.NumberStyles.HexNumber);
                    Console.Write("板 卡 类 型：\t" + board_type + "\r\n");
                }
                else
                {
                    Console.Write("板卡类型不合法：\t" + board_type + "\r\n");
                    goto Lerror;
                }
            }
            else if (use_config_src == 1)
            {
                // More than two arguments are rejected here and end at Lerror.
                Console.Write("暂不支持\r\n");
                goto Lerror;
            }
            else
            {                 
                //从用户输入读入
                    Console.Write("请输入软件版本号(HEX): ");
                // Console answers are not stripped of a 0x prefix, so they must be bare hex; an
                // empty line aborts.
                Data = Console.ReadLine();
                if (Data == "")
                {
                    goto Lerror;
                }
                else
                {
                    // Accepts one or two hex digits; app_ver keeps the text exactly as typed, so
                    // "5" and "05" give different package names.
                    if (IsIllegalHexadecimal(Data) == false && (Convert.ToUInt32(Data, 16) < 0xEFFF) && (Data.Length <= 2))
                    {
                        bin_fw_Data.soft_ver = byte.Parse(Data, System.Globalization.NumberStyles.HexNumber);
                        bin_fw_Data.app_ver = Data;
                    }
                    else
                    {
                        goto Lerror;
                    }
                }

                Console.Write("请输入机器种类码(HEX): ");
                Data = Console.ReadLine();
                if (Data == "")
                {
                    goto Lerror;
                }
                else
                {

                    // Up to four hex digits, read as two's complement just like in the config
                    // path.
                    if (IsIllegalHexadecimal(Data) == false && (Convert.ToUInt32(Data, 16) < 0xEFFF) && (Data.Length <= 4))
                    {
                        //确认显示范围
                        bin_fw_Data.machine_type = Int16.Parse(Data, System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        goto Lerror;
                    }
                }

                Console.Write("请输入板卡类型号(HEX): ");
                Data = Console.ReadLine();
                // An empty board type is asked for again; a bad one only prints a message and goes
                // on with board type 0.
                while (Data == "")
                {
                    Console.Write("输入的板卡类型无效，请重新输入！\r\n");
                    Console.Write("请输入板卡类型号(HEX): ");
                    Data = Console.ReadLine();
                }
                if (IsIllegalHexadecimal(Data) == false && (Convert.ToUInt32(Data, 16) < 0xEFFF) && (Data.Length <= 2))
                {
                    bin_fw_Data.board_type = byte.Parse(Data, System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    Console.Write("输入数据错误！\r\n");
                }

                Console.Write("请输入固件名称(xxx.bin):");
                Data = Console.ReadLine();
                while (Data == "")
                {
                    Console.Write("请输入固件名称(xxx.bin):");
                    Data = Console.ReadLine();
                }
                // The name must be at most 16 characters and end with exactly ".bin"; the
                // comparison is case-sensitive, so "FW.BIN" is rejected. SaveAndSwitch looks for
                // it in the program's base directory.
                if (Data.Length <= 16)
                {
                    string file_type = System.IO.Path.GetExtension(Data);
                    if (!string.Equals(file_type, ".bin"))
                    {
                        Console.Write("输入固件名称应为： xxxx.bin\n");
                        goto Lerror;
                    }
                    bin_fw_Data.bin_file_name = Data.Trim('\r').Trim('\n');
                }
                else
                {
                    goto Lerror;
                }
            }

            // Set in every mode after the input is gathered; it is the only source of the header's
            // cache address.
            bin_fw_Data.app_cache_addr = AppStartCacheAddr;

            Console.Write("开始进行格式转化，请稍等...\r\n");
            // SaveAndSwitch returns 0 on success and -1 on failure, so >= 0 means the package was
            // written and the static name, size and path are set.
            if (ps.SaveAndSwitch(bin_fw_Data) >= 0)
            {
                Console.Write("转化完成\r\n");
                
                Console.Write("*************************************固件信息*************************************\r\n");
                Console.Write("升级包名：" + update_firware_name + "\r\n");
                // The size counts all frames including the header, e.g. 424 bytes for a 250-byte
                // bin.
                Console.Write("升级大小：" + Convert.ToString(total_firware_length) + "字节\r\n");
                Console.Write("升级包路径：" + update_firware_path + "\r\n");
                Console.Write("***************************************结束***************************************\r\n");

            }
            else
            {
                Console.Write("转化失败\r\n");
            }

        return;

            // Every input or validation failure jumps here; it prints two messages and pauses 2500
            // ms before returning.
            Lerror:;
            Console.Write("输入数据错误！\r\n");
            Console.Write("应用程序即将退出...！\r\n");
            Thread.Sleep(2500);
            return;
        }
    }
}
