using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Xunit;

namespace RF100CS.Tests
{
    /// <summary>
    /// Each job of librf100 against the driver stand-in in stubs/. Its state lasts for the whole
    /// run, so the tests stay in this one class and each uses its own pages and addresses.
    /// </summary>
    public class LibRf100Tests
    {
        [DllImport("librf100.dll")]
        static extern void stub_plug(int plugged);

        const short V_ID = 0x1234, P_ID = 0x5678;
        static readonly byte[] KeyFF = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
        readonly IntPtr dev = librf100.rf_open(0, V_ID, P_ID);
        readonly List<ulong> notices = new List<ulong>();
        librf100.NotifyCallBack notify;

        static void Ok(byte status) => Assert.Equal(0, status);
        static void Fails(byte status) => Assert.NotEqual(0, status);

        static byte[] Bytes(int count, byte first)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
                bytes[i] = (byte)(first + i);
            return bytes;
        }

        byte[] SelectM1()
        {
            byte[] tagType = new byte[2], snr = new byte[4];
            Ok(librf100.rf_ResetA(dev));
            Ok(librf100.rf_RequestA(dev, 0x52, tagType));
            Ok(librf100.rf_M1AnticollA(dev, snr));
            Ok(librf100.rf_M1SelectA(dev, snr));
            return snr;
        }

        [Fact]
        public void AboutAndVersionGiveText()
        {
            byte[] about = new byte[256], version = new byte[256];
            librf100.rf_about(about);
            librf100.rf_version(version);
            Assert.NotEqual(0, about[0]);
            Assert.NotEqual(0, version[0]);
        }

        [Fact]
        public void OpenGivesAHandleAtIndexZeroOnlyAndCloseEndsIt()
        {
            Assert.NotEqual(librf100.INVALID_HANDLE_VALUE, dev);
            Assert.Equal(librf100.INVALID_HANDLE_VALUE, librf100.rf_open(1, V_ID, P_ID));
            Assert.True(librf100.rf_close(dev));
            Assert.False(librf100.rf_close(dev));
            Fails(librf100.rf_beep(dev, 10));
        }

        [Fact]
        public void PlugNoticesReachTheCallbackUntilUnregistered()
        {
            notify = (wParam, lParam) => notices.Add((ulong)wParam);
            librf100.rf_RegDevNotify(IntPtr.Zero, V_ID, P_ID, notify);
            stub_plug(0);
            IntPtr unplugged = librf100.rf_open(0, V_ID, P_ID);
            byte beep = librf100.rf_beep(dev, 10);
            stub_plug(1);
            librf100.rf_UnregDevNotify(IntPtr.Zero, V_ID, P_ID, notify);
            stub_plug(0);
            stub_plug(1);
            Assert.Equal(librf100.INVALID_HANDLE_VALUE, unplugged);
            Fails(beep);
            Assert.Equal(new ulong[] { 0x8004, 0x8000 }, notices);
        }

        [Fact]
        public void BeepAndLedAnswerTheOpenHandleOnly()
        {
            Ok(librf100.rf_beep(dev, 50));
            Ok(librf100.rf_ledon(dev, 1, 100));
            Fails(librf100.rf_beep(librf100.INVALID_HANDLE_VALUE, 50));
            Fails(librf100.rf_ledon(librf100.INVALID_HANDLE_VALUE, 1, 100));
        }

        [Fact]
        public void UidIsTheSerialOfAnticollision()
        {
            byte[] uid = new byte[4];
            Ok(librf100.rf_rduid(dev, uid));
            Assert.Equal(SelectM1(), uid);
        }

        [Fact]
        public void EepromReadsBackWhatWasWrittenWithinItsSize()
        {
            byte[] data = Bytes(5, 1), back = new byte[5];
            Ok(librf100.rf_eeprom_wr(dev, 100, data, data.Length));
            Ok(librf100.rf_eeprom_rd(dev, 100, back, back.Length));
            Assert.Equal(data, back);
            Fails(librf100.rf_eeprom_rd(dev, 252, back, back.Length));
        }

        [Fact]
        public void RequestSelectAndHalt()
        {
            byte[] tagType = new byte[2], snr = new byte[4];
            Ok(librf100.rf_ResetA(dev));
            Ok(librf100.rf_RequestA(dev, 0x26, tagType));
            Assert.Equal(new byte[] { 0x04, 0x00 }, tagType);
            Ok(librf100.rf_M1AnticollA(dev, snr));
            byte[] other = (byte[])snr.Clone();
            other[0] ^= 0xFF;
            Fails(librf100.rf_M1SelectA(dev, other));
            Ok(librf100.rf_M1SelectA(dev, snr));
            Ok(librf100.rf_M1HaltA(dev));
            Fails(librf100.rf_RequestA(dev, 0x26, tagType));
            Fails(librf100.rf_M1AnticollA(dev, snr));
            Ok(librf100.rf_RequestA(dev, 0x52, tagType));
        }

        [Fact]
        public void M1BlocksNeedTheKeyOfTheirPage()
        {
            byte[] snr = SelectM1(), block = Bytes(16, 0x40), back = new byte[16];
            byte addr = librf100.rf_M1AddrA(2, 1);
            Assert.Equal(9, addr);
            Fails(librf100.rf_M1AuthStateA(dev, 0x60, 2, new byte[6], snr));
            Fails(librf100.rf_M1ReadA(dev, addr, back));
            Ok(librf100.rf_M1AuthStateA(dev, 0x60, 2, KeyFF, snr));
            Ok(librf100.rf_M1WriteA(dev, addr, block));
            Ok(librf100.rf_M1ReadA(dev, addr, back));
            Assert.Equal(block, back);
            Fails(librf100.rf_M1ReadA(dev, librf100.rf_M1AddrA(3, 1), back));
        }

        [Fact]
        public void WriteConfReplacesTheKeysOfThePage()
        {
            byte[] snr = SelectM1(), keyA = Bytes(6, 0xA0), keyB = Bytes(6, 0xB0);
            Ok(librf100.rf_M1AuthStateA(dev, 0x60, 4, KeyFF, snr));
            Ok(librf100.rf_M1WriteConfA(dev, 4, keyA, keyB, new byte[] { 0xFF, 0x07, 0x80, 0x69 }));
            Ok(librf100.rf_M1AuthStateA(dev, 0x60, 4, keyA, snr));
            Ok(librf100.rf_M1AuthStateA(dev, 0x61, 4, keyB, snr));
            Fails(librf100.rf_M1AuthStateA(dev, 0x60, 4, KeyFF, snr));
        }

        [Fact]
        public void ValueBlocksAddUpAndBackUp()
        {
            byte[] snr = SelectM1(), value = new byte[4];
            byte addr = librf100.rf_M1AddrA(5, 1), backup = librf100.rf_M1AddrA(5, 2);
            Ok(librf100.rf_M1AuthStateA(dev, 0x60, 5, KeyFF, snr));
            Ok(librf100.rf_M1ValueInitA(dev, addr, BitConverter.GetBytes(100)));
            Ok(librf100.rf_M1ValueIncA(dev, addr, BitConverter.GetBytes(30)));
            Ok(librf100.rf_M1ValueDecA(dev, addr, BitConverter.GetBytes(45)));
            Ok(librf100.rf_M1ValueReadA(dev, addr, value));
            Assert.Equal(85, BitConverter.ToInt32(value));
            Ok(librf100.rf_M1ValueBakA(dev, addr, backup));
            Ok(librf100.rf_M1ValueReadA(dev, backup, value));
            Assert.Equal(85, BitConverter.ToInt32(value));
            Fails(librf100.rf_M1ValueReadA(dev, librf100.rf_M1AddrA(5, 0), value));
        }

        [Fact]
        public void UlPagesReadBackButTheSerialStays()
        {
            byte[] tagType = new byte[2], snr = new byte[7], pages = Bytes(8, 0x50), back = new byte[16];
            Ok(librf100.rf_ResetA(dev));
            Ok(librf100.rf_RequestA(dev, 0x52, tagType));
            Ok(librf100.rf_ULAnticollA(dev, snr));
            Ok(librf100.rf_ULSelectA(dev, snr));
            Ok(librf100.rf_ULWriteA(dev, 6, pages[..4]));
            Ok(librf100.rf_ULWriteA(dev, 7, pages[4..]));
            Ok(librf100.rf_ULReadA(dev, 6, back));
            Assert.Equal(pages, back[..8]);
            Fails(librf100.rf_ULWriteA(dev, 0, pages));
        }

        [Fact]
        public void WriteSnrGivesTheCardANewSerial()
        {
            byte[] snr = { 0x0A, 0x0B, 0x0C, 0x0D }, uid = new byte[4];
            SelectM1();
            Ok(librf100.rf_WriteSnrA(dev, snr, new byte[11]));
            Assert.Equal(snr, SelectM1());
            Ok(librf100.rf_rduid(dev, uid));
            Assert.Equal(snr, uid);
        }
    }
}
