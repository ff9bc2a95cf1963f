// Stand-in for Plugin.BLE, not served here: the members MimeTor's WiBle calls, over a radio that
// holds one device, the simulated TackleDevice_1 dummy (TackleDummy.cs).
namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
    }

    public enum ScanMode { Passive, LowPower, Balanced, LowLatency }

    public interface IAdapter
    {
        event EventHandler<EventArgs.DeviceEventArgs> DeviceDiscovered;
        event EventHandler<EventArgs.DeviceEventArgs> DeviceConnected;
        event EventHandler<EventArgs.DeviceEventArgs> DeviceDisconnected;
        event EventHandler<EventArgs.DeviceErrorEventArgs> DeviceConnectionLost;
        bool IsScanning { get; }
        ScanMode ScanMode { get; set; }
        int ScanTimeout { get; set; }
        Task StartScanningForDevicesAsync();
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device);
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice : IDisposable
    {
        string Name { get; }
        Task<IService?> GetServiceAsync(Guid id);
    }

    public interface IService
    {
        Task<ICharacteristic?> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        Task<(byte[] data, int resultCode)> ReadAsync();
        Task<int> WriteAsync(byte[] data);
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public required Contracts.IDevice Device { get; init; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public string? ErrorMessage { get; init; }
    }
}

namespace Plugin.BLE
{
    using Plugin.BLE.Abstractions.Contracts;
    using Plugin.BLE.Abstractions.EventArgs;

    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();

        class BluetoothLE : IBluetoothLE
        {
            public IAdapter Adapter { get; } = new Adapter();
        }
    }

    class Adapter : IAdapter
    {
        public event EventHandler<DeviceEventArgs>? DeviceDiscovered;
        public event EventHandler<DeviceEventArgs>? DeviceConnected;
        public event EventHandler<DeviceEventArgs>? DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs>? DeviceConnectionLost;

        CancellationTokenSource scan = new();

        public bool IsScanning { get; private set; }
        public ScanMode ScanMode { get; set; }
        public int ScanTimeout { get; set; } = 10000;

        // Finds the dummy once it is powered on, until ScanTimeout or StopScanningForDevicesAsync.
        public async Task StartScanningForDevicesAsync()
        {
            scan = new CancellationTokenSource(ScanTimeout);
            IsScanning = true;
            try
            {
                do await Task.Delay(100, scan.Token);
                while (!TackleDummy.Current.PoweredOn);
                IsScanning = false;
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = TackleDummy.Current });
            }
            catch (OperationCanceledException) { }
            finally { IsScanning = false; }
        }

        public Task StopScanningForDevicesAsync()
        {
            scan.Cancel();
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device)
        {
            if (!TackleDummy.Current.Connect())
                throw new InvalidOperationException($"{device.Name} does not answer");
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            TackleDummy.Current.Disconnect();
            DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }

        internal void LoseConnection(IDevice device) =>
            DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = "powered off" });
    }
}
