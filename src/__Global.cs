using System;

namespace OPC3
{
    /// <summary>
    /// Device kinds the program can drive; None (0) marks that no device is active.
    /// </summary>
    enum TDevice
    {
        None = 0, //Inactive
        OPC_R1 = 1
    }

    /// <summary>
    /// How the program reaches the device; None (0) means no device is connected.
    /// </summary>
    enum TDeviceInterface
    {
        None = 0,                //No device
        USB = 1,
        PIC18FSPI_Simple = 2,
        USBISS = 3
    }

    /// <summary>
    /// Shared command codes, setting labels and limits used across the program.
    /// </summary>
    public class __Global
    {
        //SPI commands
        /// <summary>
        /// Each constant is the command byte sent over SPI to select an instrument operation.
        /// </summary>
        public const Int32 SPIWriteConfig = 0x3A;
        public const Int32 SPIReadConfig = 0x3C;
        public const Int32 SPIReadHist = 0x30;
        public const Int32 SPIReadPM = 0x32;
        public const Int32 SPIReadInfoStr = 0x3F;
        public const Int32 SPICheckStatus = 0xCF;
        public const Int32 SPIEnableBootloader = 0x41;
        public const Int32 SPIWriteDAC = 0x04;
        public const Int32 SPIWriteBinWeightingIndex = 0x05;
        public const Int32 SPISaveConfigInNVR = 0x43;
        public const Int32 SPIShutdown = 0x03;
        public const Int32 SPIReadSerialStr = 0x10;
        public const Int32 SPIWriteSerialStr = 0x11;
        public const Int32 SPIReadFirmwareVerN = 0x12;
        public const Int32 SPIReadDACstatus = 0x13;
        public const Int32 SPIReset = 0x06;
        public const Int32 SPISampling = 0xF3;
        public const Int32 SPIBusy = 0x31;

        //Text constants (headings)
        /// <summary>
        /// These headings are the labels for configuration values, so changing the text changes how
        /// a setting is named wherever the label is matched or shown.
        /// </summary>
        public const string HeadingBB = "Bin boundaries ADC op";
        public const string HeadingBB_um = "Bin boundaries in microns";
        public const string HeadingBW = "Bin weightings";
        public const string HeadingGSC = "Gain scaling coefficient";
        public const string HeadingSFR = "Sample flow rate (ml/s)";
        public const string HeadingLaserDAC = "Laser digital pot setting";
        public const string HeadingToFtoSFRfactor = "ToF to SFR factor";
        public const string HeadingAMSamplingIntervalCount = "AMSamplingIntervalCount";
        public const string HeadingAMIdleIntervalCount = "AMIdleIntervalCount";
        public const string HeadingAMMaxDataArraysInFile = "AMMaxDataArraysInFile";
        public const string HeadingAMFanONinIdle = "AMFanOnInIdle";
        public const string HeadingAMLaserONinIdle = "AMLaserOnInIdle";
        public const string HeadingOnlySavePMDataToSD = "AMOnlySavePMDataToSD";
        public const string HeadingValidationPeriod = "Particle validation period (us)";
        public const string HeadingMaxTOF = "Maximum TOF (us)";
        public const string HeadingPMValues = "PM values (A, B, C) (um)";
        public const string HeadingPresetBinWeightingIndex = "Preset bin weighting";

        //Const values used in configs
        public const double MinSampleFlowRate = 0.1; //ml / s

        //Other const
        public const double MinSamplingPeriodInSeconds = 1e-6; //1 (s) = 1000000 (us)-> Tick = 1 us

        /// <summary>
        /// Turns a flag into the text "ON" or "OFF"; true gives "ON", false gives "OFF".
        /// </summary>
        public static string BooleanToONOFF(bool Value)
        {
            string r;

            if (Value)
                r = "ON";
            else
                r = "OFF";
            return r;
        }
    }
    
}
