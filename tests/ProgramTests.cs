/*
 * Runs the program's entry point in-process and checks the package it writes. Each test writes
 * fixture files beside the test binary, redirects the console, invokes Main, then reads the .mcu
 * file back and recomputes its checksums with allcrc. Run first deletes old packages and rewrites
 * the fixtures, while RunMain uses whatever is on disk, so a test can change a file and convert
 * again.
 */
using System;
using System.IO;
using System.Linq;
using txtTobin;
using Xunit;

// Main reads Console.In, writes Console.Out and the package beside itself; the tests of one
// class run one at a time.
public class ProgramTests
{
    static readonly string Dir = AppContext.BaseDirectory;
    /// <summary>
    /// 250 bytes of i*7 truncated to a byte, so every frame carries different data.
    /// </summary>
    static readonly byte[] Image = Enumerable.Range(0, 250).Select(i => (byte)(i * 7)).ToArray();
    static readonly allcrc Crc = new allcrc();

    static string Run(string input, params string[] args)
    {
        // Clearing packages first lets the error test prove a failed run wrote nothing.
        foreach (string mcu in Directory.GetFiles(Dir, "*.mcu"))
        {
            File.Delete(mcu);
        }
        File.WriteAllBytes(Path.Combine(Dir, "fw.bin"), Image);
        File.WriteAllText(Path.Combine(Dir, "cfg.txt"), "SOFT_VERSION(0x12)\nMACHINE_TYPE(0x0102)\nBOARD_TYPE(0x03)\n");
        File.WriteAllText(Path.Combine(Dir, "bad.txt"), "SOFT_VERSION(0xZZ)\n");
        return RunMain(input, args);
    }

    static string RunMain(string input, params string[] args)
    {
        Directory.SetCurrentDirectory(Dir);
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader(input));
        // The args array is wrapped in object[] so it reaches Main as its single string[]
        // parameter.
        typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { args });
        return output.ToString();
    }

    static byte[] Package() => File.ReadAllBytes(Path.Combine(Dir, "fw_12.mcu"));

    /// <summary>
    /// A frame is 106 bytes: 104 bytes of content followed by the CRC-16 of those 104 bytes.
    /// </summary>
    static void AssertCrc16(byte[] frame) =>
        Assert.Equal(Crc.crc16_ccitt(frame, 104), BitConverter.ToUInt16(frame, 104));

    [Fact]
    public void ConfigFileModeWritesHeaderAndDataFrames()
    {
        Assert.Contains("转化完成", Run("", "cfg.txt", "fw.bin"));
        byte[] package = Package();
        // The 250-byte image padded to 300 gives 3 data frames of 100 bytes, plus the header, so 4
        // × 106 = 424.
        Assert.Equal(424, package.Length);

        byte[] header = package.Take(106).ToArray();
        // 0xED is 0x12 XOR 0xFF, the complement of the version; the 4 and 3 equal the frame count
        // with and without the header here.
        Assert.Equal(new byte[] { 0, 0, 4, 0, 3, 0x12, 0xED, 0, 0xFF }, header.Take(9));
        Assert.Equal(0x08009000u, BitConverter.ToUInt32(header, 9));
        Assert.Equal(DateTime.Now.Year, BitConverter.ToUInt16(header, 17));
        Assert.Equal(new byte[] { 0x01, 0x02, 0x03 }, header.Skip(89).Take(3));
        AssertCrc16(header);

        byte[] padded = Image.Concat(Enumerable.Repeat((byte)0xFF, 50)).ToArray();
        // The CRC-32 at offset 13 covers the whole padded image, not just the 250 real bytes.
        Assert.Equal(Crc.CRC32Software(padded, 300), BitConverter.ToUInt32(header, 13));
        for (int k = 1; k <= 3; k++)
        {
            byte[] frame = package.Skip(k * 106).Take(106).ToArray();
            Assert.Equal(new byte[] { (byte)k, 0, 3, 0x12 }, frame.Take(4));
            Assert.Equal(padded.Skip((k - 1) * 100).Take(100), frame.Skip(4).Take(100));
            AssertCrc16(frame);
        }

        // 65550 bytes exceeds 65535, so this checks that the CRC-32 covers an image too long for a
        // 16-bit length. It also checks that the package is written beside a binary in another
        // folder.
        byte[] large = Enumerable.Range(0, 65550).Select(i => (byte)(i % 251)).ToArray();
        string other = Directory.CreateDirectory(Path.Combine(Dir, "other")).FullName;
        File.WriteAllBytes(Path.Combine(other, "fw.bin"), large);
        Assert.Contains("转化完成", RunMain("", "cfg.txt", Path.Combine(other, "fw.bin")));
        byte[] largePadded = large.Concat(Enumerable.Repeat((byte)0xFF, 50)).ToArray();
        byte[] largePackage = File.ReadAllBytes(Path.Combine(other, "fw_12.mcu"));
        Assert.Equal(Crc.CRC32Software(largePadded, largePadded.Length), BitConverter.ToUInt32(largePackage, 13));
    }

    [Fact]
    public void PromptModeWritesPackageWithCacheAddress()
    {
        // The answers are given in prompt order: version, machine type, board type, firmware file.
        Assert.Contains("转化完成", Run("12\n0102\n03\nfw.bin\n"));
        Assert.Equal(0x08009000u, BitConverter.ToUInt32(Package(), 9));
    }

    [Fact]
    public void SecondSmallerConversionLeavesNoStaleFrames()
    {
        Run("", "cfg.txt", "fw.bin");
        File.WriteAllBytes(Path.Combine(Dir, "fw.bin"), Image.Take(150).ToArray());
        // 150 bytes padded to 200 gives 2 data frames plus the header, so 3 × 106 = 318. A
        // 318-byte file proves the earlier 424-byte package was not left partly overwritten.
        Assert.Contains("升级大小：318字节", RunMain("", "cfg.txt", "fw.bin"));
        Assert.Equal(318, Package().Length);
    }

    [Fact]
    public void ErrorPathsPrintMessageAndWriteNoPackage()
    {
        Assert.Contains("固件不存在", Run("", "cfg.txt", "none.bin"));
        Assert.Empty(Directory.GetFiles(Dir, "*.mcu"));
        Assert.Contains("软件版本不合法", Run("", "bad.txt", "fw.bin"));
        Assert.Empty(Directory.GetFiles(Dir, "*.mcu"));
        Assert.Contains("暂不支持", Run("", "cfg.txt", "fw.bin", "x"));
        Assert.Empty(Directory.GetFiles(Dir, "*.mcu"));
        // An empty first answer is rejected.
        Assert.Contains("输入数据错误", Run("\n"));
        Assert.Empty(Directory.GetFiles(Dir, "*.mcu"));
        // A name not ending in .bin makes the program print the expected xxxx.bin form.
        Assert.Contains("xxxx.bin", Run("12\n0102\n03\nfw.txt\n"));
        Assert.Empty(Directory.GetFiles(Dir, "*.mcu"));
    }

    [Fact]
    public void NumberAndHexStringHelpers()
    {
        Assert.Equal("FF", Program.DecToHex("255"));
        Assert.Equal("255", Program.HexToDec("FF"));
        Assert.Equal("101", Program.DecToBin("5"));
        Assert.Equal("5", Program.BinToDec("101"));
        Assert.Equal("0005", Program.BinToDec("00000101", 4));
        Assert.Equal("FA", Program.BinToHex("11111010", 4));
        Assert.Equal("10", Program.DecToOtc("8"));
        Assert.Equal("15", Program.OctToDec("17"));
        Assert.Equal("AE00CF", Program.ToHexString(Program.strToHexByte("AE 00 CF")));
        // An odd-length string keeps its lone last digit as a byte of its own: ABC becomes AB 0C.
        Assert.Equal(new byte[] { 0xAB, 0x0C }, Program.strToHexByte("ABC"));
        Assert.Equal("AB", Program.HexToAscii("4142"));
        Assert.False(Program.IsIllegalHexadecimal("1A"));
        Assert.True(Program.IsIllegalHexadecimal("1G"));

        string keys = Path.Combine(Dir, "keys.txt");
        File.WriteAllText(keys, "SOFT_VERSION(0x12)\nBOARD_TYPE(0x03)\nSOFT_VERSION(0x13)\n");
        // When the key appears twice, the later value is returned, with its 0x prefix kept.
        Assert.Equal("0x13", Program.getKeyWord(keys, "SOFT_VERSION"));
    }
}
