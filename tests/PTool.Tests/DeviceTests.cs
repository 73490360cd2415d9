/*
 * Checks a connected SelsatiaDevice against the fixed state of the controller: its identity, touch
 * reports, images, parameter flash and security key. Every test starts from Bench.Connect, which
 * resets the shared controller first. The device is steered through usbHidCommunication's static
 * FingerSource and the device's own fields.
 */
using System.Drawing;
using System.Windows.Forms;
using ct_device;
using flash;
using UsbHid;
using Xunit;

namespace PTool.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void ReadDeviceIdGivesTypeProtocolAndRevision()
        {
            SelsatiaDevice device = Bench.Connect();
            // The expected values come from the identity buffer. LastCS 41 is the controller's
            // last CS column, and the VID is the default because a freshly erased parameter flash
            // has no stored marker in word 0.
            Assert.Equal("S", device.ControllerType);
            Assert.Equal(1, device.ProtocolVersion);
            Assert.Equal(421, device.SVNRevision);
            Assert.Equal("1.3.42", device.FWVersion);
            Assert.Equal("S1.3.42 (r421)", device.get_fwIdString());
            Assert.Equal(41, device.LastCS);
            Assert.Equal(0x1A2Bu, device.m_Parameters.getMyUsbVid());
        }

        [Fact]
        public void TouchReportFollowsTheFingerAndItsLift()
        {
            SelsatiaDevice device = Bench.Connect();
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            TouchesContainer touches = new TouchesContainer(device.nTouchesMax);
            // The controller scales screen points to 0..32767. With the screen at 0,0 the middle
            // column gives 16383, about 0.49998, which rounds to 0.5 at two decimal places. ID 1
            // is the slot id the controller always reports.
            usbHidCommunication.FingerSource = () => new Point(screen.Width / 2, screen.Height / 4);
            Assert.True(device.ControllerGetTouches(touches));
            Assert.Equal(1, touches.touches[0].ID);
            Assert.True(touches.touches[0].tipsw);
            Assert.Equal(0.5, touches.touches[0].x, 2);
            Assert.Equal(0.25, touches.touches[0].y, 2);
            Assert.Equal(1, device.m_TouchesContainer.nTotal);

            // The first report after a lift repeats the last position with the tip switch cleared.
            // After that the controller has nothing new and returns no report, so the third call
            // is false.
            usbHidCommunication.FingerSource = () => null;
            Assert.True(device.ControllerGetTouches(touches));
            Assert.False(touches.touches[0].tipsw);
            Assert.False(device.ControllerGetTouches(touches));
        }

        [Fact]
        public void ImageFillsAFrameOfTheSelectedSource()
        {
            SelsatiaDevice device = Bench.Connect();
            ushort[] frame = new ushort[device.FrameWidth * device.FrameHeight];
            device.ControllerGetImg(frame);
            // Cell 10,10 lies on the panel, where the baseline is 3000 + 2·10 + 3·10 = 3050, plus
            // or minus 8 of noise. Cell 0 is an unused channel at 200 ± 8. This holds only while
            // the left mouse button is up, because the mouse is the finger.
            Assert.InRange(frame[10 * device.FrameWidth + 10], 2900, 3200);
            Assert.InRange(frame[0], 150, 250);
            device.currentImgSrc = 1;
            device.ControllerGetImg(frame);
            // Source 1 is the reference minus the raw count, clamped at 0. With no finger this
            // leaves only noise from both captures, well under 40.
            Assert.InRange(frame[10 * device.FrameWidth + 10], 0, 40);
        }

        [Fact]
        public void ParameterFlashReadsEightWhenEmptyAndKeepsWhatWasWritten()
        {
            SelsatiaDevice device = Bench.Connect();
            // The parameter flash of a new controller is erased. A write before UnlockFlash is
            // refused with the controller's flash-locked status.
            Assert.Equal(Flash.ERR_EMPTY, device.PFlashOperation(SetupConfigOpCode.Mod_READ));
            device.m_HeadedParameters.m_Parameters[device.m_HeadedParameters.IndexOf("GAIN")].Value = "7";
            Assert.Equal(Flash.ERR_LOCKED, device.PFlashOperation(SetupConfigOpCode.Mod_WRITE));

            Assert.Equal(0, device.m_Flash.UnlockFlash(device.m_HidTouch));
            Assert.Equal(0, device.PFlashOperation(SetupConfigOpCode.Mod_WRITE));
            device.m_HeadedParameters.m_Parameters[device.m_HeadedParameters.IndexOf("DX")].Value = "0x1234";
            Assert.Equal(0, device.PFlashOperation(SetupConfigOpCode.Mod_WRITE_NEW));
            device.m_Flash.LockFlash(device.m_HidTouch);

            // A second device sees the same static controller, so reading its flash proves that
            // both written values were kept.
            SelsatiaDevice other = new SelsatiaDevice();
            other.MonitorDevice();
            Assert.Equal(0, other.PFlashOperation(SetupConfigOpCode.Mod_READ));
            Assert.Equal(7u, other.m_HeadedParameters.m_Parameters[other.m_HeadedParameters.IndexOf("GAIN")].getUInt());
            Assert.Equal(0x1234u, other.m_HeadedParameters.m_Parameters[other.m_HeadedParameters.IndexOf("DX")].getUInt());
        }

        [Fact]
        public void SecurityKeyMatchesOnlyTheIdentityItWasComputedFrom()
        {
            SelsatiaDevice device = Bench.Connect();
            Assert.Equal(1, device.Vnd_Check_HashCode());
            // The controller derives its key from its own serial number, so changing the device's
            // copy of the serial must make the check fail.
            device.serialNo += 1;
            Assert.Equal(0, device.Vnd_Check_HashCode());
        }
    }
}
