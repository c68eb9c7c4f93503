namespace ObleMex.Rfid.AsciiOperations
{
    using AsciiProtocol;
    using AsciiProtocol.Parameters;
    using System;

    /// <summary>
    /// Supplies output power bounds and the serial number, both taken from whichever library
    /// configuration matches the last identified device.
    /// </summary>
    public class AsciiReaderConfiguration : IReaderConfiguration, IOutputPowerBounds, IAntennaParameterBounds
    {
        private ILibraryConfiguration configuration;

        private AsciiProtocol.Commands.VersionInformationCommand lastVersion;

        public int MaximumOutputPower
        {
            get 
            { 
                return this.Configuration.MaximumOutputPower;
            } 
        }

        public int MinimumOutputPower
        {
            get 
            { 
                return this.Configuration.MinimumOutputPower;
            } 
        }

        public string SerialNumber 
        {
            get
            {
                return lastVersion?.SerialNumber;
            }
        }

        public ILibraryConfiguration Configuration
        {
            get
            {
                // Falls back to the library default until a device has been identified, so power
                // bounds can be read before any connection.
                return configuration ?? (configuration = LibraryConfiguration.Default);
            }

            set
            {
                configuration = value;
            }
        }

        public void Update(AsciiProtocol.Commands.VersionInformationCommand version, 
            AsciiProtocol.Commands.ShowRegionCommand showRegion)
        {
            // The configuration is rebuilt only when the serial number or firmware differs, so
            // identifying the same device again keeps it. A null version identifies no device and
            // keeps it too. The region result is not used here.
            if (version != null && (lastVersion?.SerialNumber != version.SerialNumber 
                || lastVersion?.FirmwareVersion != version.FirmwareVersion))
            {
                this.lastVersion = version;
                this.configuration = LibraryConfiguration.ConfigurationForDevice(
                    lastVersion.SerialNumber,
                    new Version(lastVersion.FirmwareVersion));
            }
        }
    }
}
