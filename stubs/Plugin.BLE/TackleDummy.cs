// Stand-in for the TackleDevice_1 tackling dummy (a device, not rebuilt here): a simulated one
// with the services and characteristics that MimeTor's WiBle/BLE.cs names. A hit is a call
// that the caller makes; it bumps the play ID and sets the result and its recording.
using System.Buffers.Binary;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE;

public class TackleDummy : IDevice
{
    static readonly Guid SensorService = Guid.Parse("91d33353-b234-478d-80ac-6859f7adbfa2");
    static readonly Guid PlayService = Guid.Parse("51f9d71a-10ee-46f3-9f40-f1d2acb8cd93");

    public static TackleDummy Current { get; } = new();

    readonly object gate = new();
    bool poweredOn, connected;
    byte playId;
    short[] result = [0, 0];
    short[][] recording = [];
    int readPosition;
    readonly Dictionary<Guid, Service> services;

    TackleDummy()
    {
        services = new()
        {
            [SensorService] = new(new()
            {
                [Guid.Parse("5ae9302d-bd6a-4d1c-83ce-5902301258e4")] = new(this, () => Shorts(Pressure)),
                [Guid.Parse("690526ac-d38a-44f6-8855-1c3aba31d76b")] = new(this, NextRecord, SetReadPosition),
                [Guid.Parse("247269d3-ae01-4caf-afe6-d0624d73d4e6")] = new(this, RecordCount),
            }),
            [PlayService] = new(new()
            {
                [Guid.Parse("84efa242-4309-4e9c-a13a-6a2b1afb9891")] = new(this, () => []),
                [Guid.Parse("fa89d0ae-b298-4c06-a443-744e78790311")] = new(this, () => [playId]),
                [Guid.Parse("38fa703b-11df-4bb2-add6-120680df7c41")] = new(this, () => Shorts(result)),
            }),
        };
    }

    public string Name => "TackleDevice_1";

    // The six pad pressures the dummy reports.
    public short[] Pressure { get; set; } = new short[6];

    // Switching off drops the connection; reads fail until it is found and connected again.
    public bool PoweredOn
    {
        get => poweredOn;
        set
        {
            bool lost;
            lock (gate)
            {
                poweredOn = value;
                lost = connected && !value;
                if (lost) connected = false;
            }
            if (lost) ((Adapter)CrossBluetoothLE.Current.Adapter).LoseConnection(this);
        }
    }

    // A hit: a new play ID, its impact and wrap-up scores, and the pad records taken during it.
    public void Hit(short impact, short wrapup, params short[][] records)
    {
        lock (gate)
        {
            playId++;
            result = [impact, wrapup];
            recording = records;
            readPosition = 0;
        }
    }

    internal bool Connect()
    {
        lock (gate) return connected = poweredOn;
    }

    internal void Disconnect()
    {
        lock (gate) connected = false;
    }

    public Task<IService?> GetServiceAsync(Guid id) =>
        Task.FromResult<IService?>(services.GetValueOrDefault(id));

    public void Dispose() { }

    // The first and last record index, laid out last first.
    byte[] RecordCount()
    {
        var bytes = new byte[8];
        BinaryPrimitives.WriteInt32LittleEndian(bytes, recording.Length);
        BinaryPrimitives.WriteInt32LittleEndian(bytes.AsSpan(4), recording.Length > 0 ? 1 : 0);
        return bytes;
    }

    // Records [index, six values] in order, from index 1; the last is repeated when done.
    byte[] NextRecord()
    {
        if (recording.Length == 0) return [];
        int i = Math.Min(readPosition++, recording.Length - 1);
        return Shorts([(short)(i + 1), .. recording[i]]);
    }

    void SetReadPosition(byte[] data) => readPosition = BinaryPrimitives.ReadInt32LittleEndian(data) - 1;

    static byte[] Shorts(short[] values)
    {
        var bytes = new byte[values.Length * 2];
        for (int i = 0; i < values.Length; i++)
            BinaryPrimitives.WriteInt16LittleEndian(bytes.AsSpan(i * 2), values[i]);
        return bytes;
    }

    class Service(Dictionary<Guid, Characteristic> characteristics) : IService
    {
        public Task<ICharacteristic?> GetCharacteristicAsync(Guid id) =>
            Task.FromResult<ICharacteristic?>(characteristics.GetValueOrDefault(id));
    }

    class Characteristic(TackleDummy dummy, Func<byte[]> read, Action<byte[]>? write = null) : ICharacteristic
    {
        public Task<(byte[] data, int resultCode)> ReadAsync()
        {
            lock (dummy.gate)
            {
                if (!dummy.connected) throw new InvalidOperationException("TackleDevice_1 is not connected");
                return Task.FromResult((read(), 0));
            }
        }

        public Task<int> WriteAsync(byte[] data)
        {
            lock (dummy.gate)
            {
                if (!dummy.connected || write == null) throw new InvalidOperationException("write refused");
                write(data);
                return Task.FromResult(0);
            }
        }
    }
}
