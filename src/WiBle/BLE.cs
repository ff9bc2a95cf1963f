using System;
using System.Collections.Generic;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using System.Text;

namespace WiBle
{
	/// <summary>
	/// Handles scanning, connecting and characteristic lookup through the single Plugin.BLE
	/// adapter.
	/// </summary>
	public abstract class BLE: BleBase
	{
		protected BLE()
		{
		}

		private volatile bool Setup=false;								// we have scanned and found the right device signal
		private volatile bool DevConnected = false;						// device has connected
		private bool CharsSet=false;										// we have the right service and characteristic (have we verified the device provides this?)

		// the adapter sees devices around that have services and characteristics.
		// there is one adapter per app (I believe)

		protected IDevice Device;						// the device we found
		protected IService SV_SENS;										// the service on the device we found

		protected IService SV_PLAY;

		protected ICharacteristic CH_SensPressure;                                    
		protected ICharacteristic CH_SensData;
		protected ICharacteristic CH_PlayMode;
		protected ICharacteristic CH_PlayFin;
		protected ICharacteristic CH_PlayLastResult;
		protected ICharacteristic CH_SensDataCount;

		private const string SENSSVC = "91d33353-b234-478d-80ac-6859f7adbfa2";
		private const string PLAYSVC = "51f9d71a-10ee-46f3-9f40-f1d2acb8cd93";
		private const string SENSPRESSURECHAR = "5ae9302d-bd6a-4d1c-83ce-5902301258e4";
		private const string SENSDATACHAR = "690526ac-d38a-44f6-8855-1c3aba31d76b";
		private const string SENSDATACOUNTCHAR = "247269d3-ae01-4caf-afe6-d0624d73d4e6";
		private const string PLAYSTARTCHAR = "84efa242-4309-4e9c-a13a-6a2b1afb9891";
		private const string PLAYFINCHAR = "fa89d0ae-b298-4c06-a443-744e78790311";
		private const string PLAYRETCHAR = "38fa703b-11df-4bb2-add6-120680df7c41";

		// These need to match whatever the firmware is exposing
		Guid UID_SensorService = Guid.Parse(SENSSVC);

		Guid UID_PlayService = Guid.Parse(PLAYSVC);

		Guid UID_SensorPressureChar = Guid.Parse(SENSPRESSURECHAR);

		Guid UID_SensorDataChar = Guid.Parse(SENSDATACHAR);

		Guid UID_SensorDataCountChar = Guid.Parse(SENSDATACOUNTCHAR);

		Guid UID_PlayStartChar = Guid.Parse(PLAYSTARTCHAR);

		Guid UID_PlayFinishChar = Guid.Parse(PLAYFINCHAR);

		Guid UID_PlayLastResultChar = Guid.Parse(PLAYRETCHAR);

		public Encoding WifiCharEncoding { get; set; } = Encoding.UTF8;

		private List<String> dids;
		/// <summary>
		/// Gets a value indicating whether this connected is connected.
		/// </summary>
		/// <value><c>true</c> if connected; otherwise, <c>false</c>.</value>
		public bool Connected { 	get { return DevConnected; }	}		// are we connected?

		/// <summary>
		/// Registers the adapter events only once; registering them again would make every event
		/// fire more than once.
		/// </summary>
		public void TrySetup()
        {
			if (Setup)
				return;

			CrossBluetoothLE.Current.Adapter.DeviceDiscovered += Ad_DeviceDiscovered;
			CrossBluetoothLE.Current.Adapter.DeviceConnected += Ad_DeviceConnected;
			CrossBluetoothLE.Current.Adapter.DeviceDisconnected += Ad_DeviceDisconnected;
			CrossBluetoothLE.Current.Adapter.DeviceConnectionLost += Ad_DeviceConnectionLost;
			Setup = true;
		}




		private void Ad_DeviceConnectionLost(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceErrorEventArgs e)
		{
			// The link is already gone here, so only the local state is cleared and no disconnect
			// request is sent.
			Disconnect(true);
		}

		private async void Ad_DeviceDisconnected(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
		{
			Disconnect(true);
        }
		public async Task Disconnect(bool OnDisconnect=false)
        {
			// Flags are cleared before the awaited disconnect, so ready() turns false at once.
			DevConnected = false;
			CharsSet = false;
			if(!OnDisconnect && Device!=null)
            {
				try
				{

					await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(Device);
				}
                catch(Exception ce)
                {

                }
			}
			Device?.Dispose();
			Device = null;
			SV_SENS = null;
			SV_PLAY = null;
			CH_SensPressure = null;
			CH_SensData = null;
			CH_SensDataCount = null;
			CH_PlayMode = null;
			CH_PlayFin = null;
			CH_PlayLastResult = null;



		}
		private async void Ad_DeviceConnected(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
		{
			// Services are looked up as soon as the device connects; ready() stays false until
			// every characteristic is assigned.
			Device = e.Device;	// record, and try and connect

			DevConnected = true;

			SV_SENS=(await Device.GetServiceAsync(UID_SensorService));                     //bt device
			SV_PLAY = (await Device.GetServiceAsync(UID_PlayService));

			// A device without both services is not the one wanted, so it is disconnected and
			// scanning must start again.
			if (SV_SENS == null || SV_PLAY==null)
			{
				await Disconnect(false);
				return;
			}

			CH_PlayFin = await SV_PLAY.GetCharacteristicAsync(UID_PlayFinishChar);
			CH_PlayLastResult = await SV_PLAY.GetCharacteristicAsync(UID_PlayLastResultChar);
			CH_PlayMode = await SV_PLAY.GetCharacteristicAsync(UID_PlayStartChar);
			CH_SensData = await SV_SENS.GetCharacteristicAsync(UID_SensorDataChar);
			CH_SensDataCount = await SV_SENS.GetCharacteristicAsync(UID_SensorDataCountChar);
			CH_SensPressure = await SV_SENS.GetCharacteristicAsync(UID_SensorPressureChar);

			CharsSet = true;

		}

		private void Ad_DeviceDiscovered(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
		{
			IAdapter adapter = CrossBluetoothLE.Current.Adapter;

			// dids is set in TryScan, so this handler needs a scan to have started first.
			if (!DevConnected && dids.Contains(e.Device.Name))                      // have we connected yet
			{
				// Neither call is awaited; connection completion is reported through
				// Ad_DeviceConnected.
				adapter.ConnectToDeviceAsync(e.Device);			// connect - 
				    adapter.StopScanningForDevicesAsync();				// stop 
			}
		}
		/// <summary>
		/// Check if ready.
		/// </summary>
		/// <returns><c>true</c>, if ready, <c>false</c> otherwise.</returns>
		public bool ready()
        {
			return  (CharsSet && DevConnected && Setup);
        }
		/// <summary>
		/// Waiting to be ready.
		/// </summary>
		/// <returns>true if it becomes ready, false if it timesout</returns>
		/// <param name="del">Delay for timeout, default is 30 seconds. Must be a multiple of 500</param>
		public async Task<bool> WaitForReady(int del = 30000)
        {
			int delsofar = 0;
			// Polls every 500 ms; del is counted in 500 ms steps, so 30000 allows about 60 checks.
			while (!Setup || !CharsSet || !DevConnected)
			{
				delsofar += 500;
				if (delsofar > del)
					return false;
				await Task.Delay(500);
			}
			return true;
        }
		/// <summary>
		/// Tries the scan for the given device list.
		/// </summary>
		/// <returns><c>true</c>, if scan was tryed, <c>false</c> if we dont have setup.</returns>
		/// <param name="ids">Id names </param>
		/// <param name="TO">Scan timeout in milliseconds.</param>
		public bool TryScan(string[] ids, int TO = 30000)
        {
			
			if (!Setup)
				return false;

			if (DevConnected && CharsSet)
				return true;
			// The semaphore keeps concurrent callers from starting two scans.
			sem.Wait();
            IAdapter adapter = CrossBluetoothLE.Current.Adapter;

			// Returns false while a scan or connection is already in progress.
			if ( DevConnected || adapter.IsScanning)
            {
				sem.Release();
				return false;
			}	// been there, done that

			adapter.ScanMode = Plugin.BLE.Abstractions.Contracts.ScanMode.Balanced;
			adapter.ScanTimeout = TO;
			dids = new List<String>(ids);
			adapter.StartScanningForDevicesAsync();						// tell the world we are here.
			sem.Release();


			return true;
        }

        public int LastCode { get; set; }
        public const int BadRead = -300;
        private static int _Play_LastID;
        static private readonly SemaphoreSlim ssem = new SemaphoreSlim(1,1);
        public static async Task<bool> Play_LastID_CheckAndUpdate(int nextval)
        {
            await ssem.WaitAsync();
            Thread.MemoryBarrier();
            bool changed = false;
            // Reports true only when the value differs from the one last stored, and then stores
            // it, so each new ID is reported once.
            if (_Play_LastID != nextval)
            {
                _Play_LastID = nextval;
                changed = true;
            }
            Thread.MemoryBarrier();
            ssem.Release();
            return changed;
        }
        public static ushort LastRead = 0;
        public override async Task<int> Play_ID()
        {
            
			// The lock is released only after the read completes; it is awaited, so the caller's
			// thread is not blocked while an earlier read holds it.
			await sem.WaitAsync();
			byte[] result;
            try
			{
				(byte[], int) R = await CH_PlayFin.ReadAsync();
                LastCode = R.Item2;
				result = R.Item1;
			}
			finally { sem.Release(); }

			if (result.Length != 0)
				return result[0];
			return -1;	
		}
		public override async Task<Int16[]> Play_LastResult() 
        {
			Int16[] ss = null;
			await sem.WaitAsync();
			try
			{
				(byte[], int) R = await CH_PlayLastResult.ReadAsync();          // this returns an array of bytes!!!!!!!!!!!
				ss = Helpers.getInt16s(R.Item1);
				LastCode = R.Item2;
			}
			finally
			{ sem.Release(); }
			return ss;

		}

		private static BLE B = null;
		private SemaphoreSlim sem = new SemaphoreSlim(1);

		public int MaxTimeout = 30000;

		public enum Tri
		{
			False = 0,
			True = 1,
			Error = -1,
		}
    }
}
