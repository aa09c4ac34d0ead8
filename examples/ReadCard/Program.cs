using System;
using System.Text;

/// <summary>
/// Reads block 0 of page 1 of the M1 card on the reader, after writing the text given as argument
/// into it, cut or zero-padded to 16 bytes.
/// </summary>
class ReadCard
{
    const short V_ID = 0x0000, P_ID = 0x0000; // the reader's USB ids

    static void Check(string name, byte status)
    {
        if (status == 0)
            return;
        Console.WriteLine(name + " failed with status " + status);
        Environment.Exit(1);
    }

    static int Main(string[] args)
    {
        byte[] version = new byte[64];
        librf100.rf_version(version);
        Console.WriteLine("driver: " + Encoding.ASCII.GetString(version).Split('\0')[0]);
        IntPtr dev = librf100.rf_open(0, V_ID, P_ID);
        if (dev == librf100.INVALID_HANDLE_VALUE)
        {
            Console.WriteLine("no reader found");
            return 1;
        }
        Check("rf_beep", librf100.rf_beep(dev, 50));

        byte[] tagType = new byte[2], snr = new byte[4], block = new byte[16];
        byte[] keyA = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
        Check("rf_RequestA", librf100.rf_RequestA(dev, 0x52, tagType));
        Check("rf_M1AnticollA", librf100.rf_M1AnticollA(dev, snr));
        Check("rf_M1SelectA", librf100.rf_M1SelectA(dev, snr));
        Console.WriteLine("card serial: " + Convert.ToHexString(snr));
        Check("rf_M1AuthStateA", librf100.rf_M1AuthStateA(dev, 0x60, 1, keyA, snr));

        byte addr = librf100.rf_M1AddrA(1, 0);
        if (args.Length > 0)
        {
            byte[] text = Encoding.UTF8.GetBytes(args[0]);
            Array.Copy(text, block, Math.Min(text.Length, block.Length));
            Check("rf_M1WriteA", librf100.rf_M1WriteA(dev, addr, block));
        }
        Check("rf_M1ReadA", librf100.rf_M1ReadA(dev, addr, block));
        Console.WriteLine("block " + addr + ": " + Convert.ToHexString(block));
        Console.WriteLine("as text: " + Encoding.UTF8.GetString(block).TrimEnd('\0'));

        Check("rf_M1HaltA", librf100.rf_M1HaltA(dev));
        librf100.rf_close(dev);
        return 0;
    }
}
