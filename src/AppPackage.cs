using System.Runtime.InteropServices;

namespace txtTobin
{
    //86+10+10 = 106
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct AppSource
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 86)]
        public byte[] source;   //86 

        public ushort fw_pkg_index; //2 
        public byte board_type;     //1 
        public byte soft_ver;       //1 
        public ushort pkg_crc_value;    //2 
    };

    //用来接受app回应的数据包格式
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct AppReply
    {
        public ushort fw_pkg_index;

        public byte err_code;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] rev_data;

        public ushort pkg_crc_value;
    };
    

    //信息类
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct AppFirwareInfo
    {
        public ushort fw_pkg_index; //2
        public byte board_type;     //1 板卡类型
        public byte soft_ver;       //1 应用软件版本

        public byte soft_ver_2;     //1 应用软件版本（异或版本）
        public byte hard_ver;       //1 硬件版本号
        public byte hard_ver_2;     //1 硬件版本号（异或版本）

        public uint app_cache_addr; //4 MCU  cache固件存放地址
        public uint firware_crc_32; //4 固件CRC校验和

        public uint year;    //4 年      
        public byte month;  //1 月
        public byte day;    //1 日
        public byte hour;   //1 小时
        public byte min;    //1 分
            

        /// <summary>
        /// The 64-byte size matches the app version area in the header frame.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]    //扩展ASII 字符类型
        public string app_version;   //64 应用软件的一段版本信息 

        public short machine_type;  //2 针对某个机型
        public byte fw_check;       //1 是否将固件信息做CRC校验后存入固件

    };


    //转换包
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct AppSwitch
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 106)]
        public byte[] switch_source;       //106

        public AppSwitch() { switch_source = new byte[106]; }
    };

    //mcu 主机交互转换包
    //共55个Byte 
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]     //按字节对齐
    public unsafe struct MCU_APP_REPLY_PACKAGE
    {
        public ushort receive_count;          //MCU对于每个相应包的统计 - 2     

        public byte udp_send_seq_num;         //主机发送的顺序号 - 1                                             

        public ushort fw_pkg_seq_num;          //固件包的序列号 - 2     

        public byte opFlag;                   // 0 连续收到相同序列号的包，仅返回响应码
                                              // 1 请求固件信息（固件类型、固件大小、当前运行 版本）
                                              // 2 请求固件包信息 （包长度、当前顺序号）
                                              // 3 请求传输状态
        public byte appflag;                  //0 BOOT状态
                                              //1 APP 正常工作状态

        public ushort error_status;           //错误码 - 2   
        //无错误，设置为0。（返回32位）
        //      0             - 正常状态
        //最低一位为1 - UDP校验和出错
        //低二位为1 - UDP序列出错
        //低三位为1 - TCP校验和出错
        //低四位为1 - UDP序列出错

        //保存结构
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] data;                   //保存结构 - 40 
       
        public ushort crc_Value;               //crc统计 - 2   
    };

    
}
