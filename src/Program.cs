/*
 * Decides whether the machine matches one of two known hardware IDs and reports the answer as the
 * process exit code. Main returns CheckSSID's result, which is 1 on a match and 0 otherwise or on
 * any error. CheckSSID first runs a hidden sc query, then loads the ECIO driver, reads one PCI
 * configuration dword through SparkIO, and unloads the driver before comparing. CheckME does a
 * similar match through WMI's list of PnP devices, and Log appends text to a file next to the
 * executable.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Management;

namespace CheckDevice
{
    class MyDefine
    {
        public const uint IDT_20868086 = 0x20868086;
        public const uint IDT_20878086 = 0x20878086;
    }

    class Program
    {
        [DllImport("SparkIO.dll")]
        private static extern bool ReadPciDword(byte Bus, byte Dev, byte Func, uint Offset, ref uint pData);

        //Load and unload driver
        [DllImport("ECIO.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void LoadDriver();

        [DllImport("ECIO.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void UnloadDriver();

        static int Main(string[] args)
        {
            return CheckSSID();
        }

        private static bool CheckME()
        {
            bool ReturnValue = false;

            try
            {
                string deviceID = null;

                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                        "root\\CIMV2",
                        "SELECT * FROM Win32_PnPEntity WHERE Description = '"
                        + "Intel(R) Management Engine Interface " + "'");

                foreach (ManagementObject me in searcher.Get())
                {
                    // Only the first matching device is used.
                    deviceID = me["DeviceID"].ToString();
                    break;
                }

                if (deviceID != null)
                {
                    string[] hw_info = deviceID.Split('_');
                    if (hw_info.Length >= 4)
                    {
                        // Searching only the first 8 characters for position 0 means the piece
                        // must start with the ID, so a DeviceID ending in SUBSYS_20878086&REV_00
                        // gives index 3 as "20878086&REV". A piece shorter than 8 characters makes
                        // IndexOf throw, and the catch turns that into false.
                        if (hw_info[3].IndexOf("20878086", 0, 8) == 0)
                        {
                            ReturnValue = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return ReturnValue;
            }

            return ReturnValue;
        }

        private static int CheckSSID()
        {
            int ReturnValue = 0;

            byte bus = 0;
            byte device = 0;
            byte function = 0;

            // Bus 0, device 0, function 0 at offset 0x2C is the PCI subsystem vendor and subsystem
            // ID dword.
            UInt32 mOffset = 0x2c;

            UInt32 m_Data;
            m_Data = 0;

            try
            {
                UnloadDriver_WKD();

                LoadDriver();

                try
                {
                    // The bool result is not checked, so if nothing is written, m_Data stays 0 and
                    // matches neither constant.
                    ReadPciDword(bus, device, function, mOffset, ref m_Data);
                }
                finally
                {
                    // The finally keeps the driver from staying loaded when the read throws, but a
                    // throw from LoadDriver skips it.
                    UnloadDriver();
                }

                if(m_Data == MyDefine.IDT_20868086 || m_Data == MyDefine.IDT_20878086)
                {
                    ReturnValue = 1;
                }
            }
            catch (Exception)
            {
                // Any failure, such as a DLL that cannot be loaded, yields 0.
                return ReturnValue;
            }

            return ReturnValue;
        }

        private static void Log(String logMessage)
        {
            string dirPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName; //for console A/P

            try
            {
                // Each call appends one line to result.txt in the executable's folder, and write
                // errors are ignored.
                using (StreamWriter w = File.AppendText(@dirPath+"\\result.txt"))
                {
                    w.WriteLine("{0}", logMessage);
                }
            }
            catch
            {
                return;
            }
        }

        private static void UnloadDriver_WKD()
        {
            try
            {
                Process cmdProcess = new Process();
                ProcessStartInfo cmdStartInfo = new ProcessStartInfo();

                cmdStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                cmdStartInfo.FileName = @"sc";
                cmdStartInfo.Arguments = "query sparkio";
                cmdProcess.StartInfo.UseShellExecute = false;
                cmdProcess.StartInfo = cmdStartInfo;
                cmdProcess.Start();

                // Waits at most 5 seconds without killing the process afterwards, and any error is
                // swallowed so the check continues.
                cmdProcess.WaitForExit(5000);
            }
            catch
            {
                return;
            }
        }
    }
}
