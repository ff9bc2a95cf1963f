/*
 * Keeps one background polling loop that connects to the sensor device and caches its readings, so
 * callers never wait on a radio read. The private constructor starts the loop, which calls BLEInit
 * to set up, scan and wait for readiness. It then reads the play ID, last result and pressure
 * characteristics once per waitTime into fields guarded by memory barriers, and the public
 * overrides return those fields. When null-reference read errors last over three seconds the inner
 * loop ends and the outer loop reconnects. Setting ReadRecording makes the next pass pull the
 * recorded samples and, on Android, append them to a log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MimeTor.Pages;

namespace WiBle
{
    class Helpers
    {
        /// <summary>
        /// Reads pairs of bytes low byte first; an odd trailing byte is dropped. Example: bytes FF
        /// FF give 65535, which the cast to short turns into -1.
        /// </summary>
        public static short[] getInt16s(byte[] a)
        {
            int c = a.Length / 2;
            short[] ret = new short[c];
            for (int i = 0; i < c; i++)
            {
                int b = i * 2;
                ret[i] = (short)((a[b]) + (a[b + 1] << 8));
            }
            return ret;
        }
        /// <summary>
        /// Writes each int as four bytes, low byte first, so 258 becomes 02 01 00 00; this is the
        /// inverse of getInt32s.
        /// </summary>
        public static byte[] setInt32s(int[] a)
        {
            byte[] ret = new byte[a.Length * 4];
            for(int i=0;i<a.Length;i++)
            {
                int j = i * 4;
                ret[j] = (byte)(a[i] & 0xff);
                ret[j+1] = (byte)((a[i] >> 8) & 0xff);
                ret[j+2] = (byte)((a[i] >> 16) & 0xff);
                ret[j+3] = (byte)((a[i] >> 24) & 0xff);
            }
            return ret;
        }
        /// <summary>
        /// Decodes four bytes per int, low byte first; any remainder after the last full group of
        /// four is ignored.
        /// </summary>
        public static int[] getInt32s(byte[] a)
        {
            int c = a.Length / 4;
            int[] ret = new int[c];
            for (int i = 0; i < c; i++)
            {
                int b = i * 4;
                ret[i] = ((a[b]) | (a[b + 1] << 8) | (a[b + 2] << 16) | (a[b + 3] << 24));
            }
            return ret;
        }
    }
    public class BLE_Thread : BLE
    {
        /// <summary>
        /// Single instance, created under BLock by Instance.
        /// </summary>
        static private BLE_Thread B = null;
        static private readonly object BLock = new object();
        private BLE_Thread()
        {
            StartTask();
        }
        public static BLE_Thread Instance()
        {
            // The lock makes the polling loop's own call wait until the first instance is stored,
            // so only one instance and one polling loop are ever made.
            lock (BLock)
            {
                if (B == null)
                    B = new BLE_Thread();
                return B;
            }
        }
        /// <summary>
        /// Blocks the calling thread for up to MaxTimeout while scanning; returns true at once when
        /// already ready, and false when scanning cannot start.
        /// </summary>
        public static bool BLEInit()
        {

            BLE B = Instance();
            B.TrySetup();
            if (B.ready())
                return true;
            // Only devices advertising this exact name are connected to by the discovery handler.
            string[] ids = new string[] { "TackleDevice_1" };
            int timeout = B.MaxTimeout;
            if (!B.TryScan(ids, timeout))
                return false;
            // The task's own result is discarded; readiness is checked again below, so a timeout
            // simply yields false.
            B.WaitForReady(timeout).Wait(timeout);
            return (B.ready());
        }
        public override bool init()
        {
            return BLE_Thread.BLEInit();
        }
        /// <summary>
        /// Values are powers of two, so several states can be combined in one uint.
        /// </summary>
        public enum SensorState : uint
        {
            OK = 0,
            Bad1 = 1,
            Bad2 = 2,
            Bad3 = 4,
            Bad4 = 8,
            Bad5 = 16,
            Bad6 = 32,
        }

        /// <summary>
        /// Pause between polling passes.
        /// </summary>
        public TimeSpan waitTime = TimeSpan.FromSeconds(1);
        protected void StartTask()
        {
            // LongRunning gives the loop its own thread, but PollingLoop is async void, so any
            // exception it throws is never seen here.
            Task.Factory.StartNew(() =>PollingLoop(), TaskCreationOptions.LongRunning);
        }
        protected bool Running = true;
        protected int VPlay_ID = -1;
        /// <summary>
        /// Returned by Play_LastResult until the first successful read replaces it.
        /// </summary>
        protected short[] VPlay_LastResult = new short[]{ -1, -1 };
        private bool _BLEConnected=false;
        private double _Battery=80;

        /// <summary>
        /// The barriers make a value written by the polling thread visible to readers on other
        /// threads.
        /// </summary>
        public bool BLEConnected { get { Thread.MemoryBarrier();bool T = _BLEConnected; Thread.MemoryBarrier(); return T; } set { Thread.MemoryBarrier(); _BLEConnected = value; Thread.MemoryBarrier(); } }
        public double Battery { get { Thread.MemoryBarrier(); double T = _Battery; Thread.MemoryBarrier(); return T; } set { Thread.MemoryBarrier(); _Battery = value; Thread.MemoryBarrier(); } }

        private short[] VSensorsResult;
        /// <summary>
        /// Uses the cached ID, so it stays false until a poll has read a non-empty payload.
        /// </summary>
        public async Task<bool> HasConnected()
        {
            if (await Play_ID() < 0)
                return false;
            return true;
        }

        /// <summary>
        /// Set by callers to request a one-time dump of recorded data; the polling loop clears it
        /// after a pass that throws nothing.
        /// </summary>
        public bool ReadRecording 
        {
            get;
            set;
        }
        private async void PollingLoop()
        {
            while(Running)
            {
                // Reset on every connection attempt so readers see a disconnected state while
                // BLEInit runs.
                BLEConnected = false;
                VPlay_ID = -1;
                var R = BLEInit();
                // Runs even when BLEInit failed, holding the loop for up to the default timeout
                // before the next attempt.
                await WaitForReady();
                if (R) 
                {
                    bool NoErr = true;
                    var LastFull = DateTime.Now;
                    while (Running&NoErr) 
                    {
                        bool LoopErr = false;
                        if(ReadRecording)
                        {
                            try
                            { 
                                await RecordDataSimple();
                                // Cleared even when RecordDataSimple returned false; an exception
                                // leaves the flag set so the next pass retries.
                                ReadRecording=false;
                            }
                            catch (Exception e)
                            {

                            }
                            
                        }
                        try
                        {
                            // Only a NullReferenceException, as when a characteristic is not yet
                            // set, counts as a loop error; other read failures are swallowed.
                            VPlay_ID = await MPlay_ID();
                            BLEConnected = true;
                        }
                        catch(NullReferenceException e)
                        {
                            LoopErr = true;
                        }
                        catch (Exception e) {
                        
                        }
                        try
                        {
                            VPlay_LastResult = await MPlay_LastResult();
                        }
                        catch (NullReferenceException e)
                        {
                            LoopErr = true;
                        }
                        catch (Exception e)
                        {
                        }
                        try
                        {
                            // Failures here never mark the pass as an error.
                            VSensorsResult = await SensorValues();

                        }
                        catch (NullReferenceException e)
                        {
                        }
                        catch (Exception e) { 
                        }
                        // Example: the last clean pass ends at 10.0 s and every pass fails after
                        // that; the pass at 13.2 s exceeds three seconds, ends the inner loop and
                        // forces a reconnect.
                        if (!LoopErr)
                            LastFull = DateTime.Now;
                        else if((DateTime.Now - LastFull).TotalSeconds>3)
                            NoErr=false;
                        await Task.Delay(waitTime);
                    }

                }
            }
        }

        private int lastMKeepAliveID = -1;
        /// <summary>
        /// Combines all bytes high byte first, so 01 02 gives 258; on any failure it returns the
        /// previously decoded value.
        /// </summary>
        private async Task<int> MKeepAliveId()
        {
            try
            {
                (byte[],int) R = await CH_PlayMode.ReadAsync();
                LastCode=R.Item2;
                byte[] data = R.Item1;
                if (data.Length != 0)
                {
                    lastMKeepAliveID = 0;
                    foreach (var v in data)
                        lastMKeepAliveID=((lastMKeepAliveID << 8) | v);
                }
                return lastMKeepAliveID;
            }
            catch
            {
                return lastMKeepAliveID;
            }
        }

        /// <summary>
        /// The first byte of the payload is the ID; an empty payload gives -1.
        /// </summary>
        private async Task<int> MPlay_ID()
        {
            (byte[], int) R = await CH_PlayFin.ReadAsync();
            LastCode = R.Item2;
            byte[] data = R.Item1;
            if(data.Length != 0)
                return data[0];
            return -1;
        }

        private async Task<Int16[]> MSensData()
        {
            (byte[], int) R = await CH_SensData.ReadAsync();
            LastCode = R.Item2;
            return Helpers.getInt16s(R.Item1);
        }
        /// <summary>
        /// Expects at least two little-endian ints; the second one is returned first, as start.
        /// </summary>
        private async Task<(int,int)> MSensDataCountGet()
        {
            (byte[], int) R = await CH_SensDataCount.ReadAsync();
            LastCode = R.Item2;
            int[] i = Helpers.getInt32s(R.Item1);
            return (i[1], i[0]);
        }
        private async Task MSensDataCountSet(int pos)
        {
            var data = Helpers.setInt32s(new int[1] { pos });
            await CH_SensData.WriteAsync(data);
        }

        /// <summary>
        /// Each frame starts with a marker in data[0] followed by six values; frames are read until
        /// one repeats the marker of the frame before it. Example: markers 5, 6, 6 store the values
        /// of two frames and stop at the third. The first frame is always stored, so buff is never
        /// empty when written out.
        /// </summary>
        private async Task<bool> RecordDataSimple()
        {
            if (!ReadRecording)
                return false;
            var (start, stop) = await MSensDataCountGet();
            // A start of zero or below means there is nothing to read.
            if ( start <= 0 )
                return false;
            List<short> buff = new List<short>();
            short last = -1;
            Int16[] data = await MSensData();
            while(buff.Count==0 || last!=data[0])
            {
                last = data[0];
                for(int i=1;i<=6;i++)
                {
                    buff.Add(data[i]);
                }
                data = await MSensData();
            }
            // 6 bytes per sample
            // 5 char per byte (253,) - (never more than 5)
            if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.Android)
            {
                // Writes one comma-separated line per dump, ended by CRLF, to a shared file.
                string filePath = SharedFileBase.ADWriteSharedGetURI() + "/ScoresLog.txt";

                var sb = new StringBuilder((buff.Count) *6* 5);
                sb.Append(buff.First());
                for (int i = 1; i < buff.Count; i++)
                {
                    sb.Append(",");
                    sb.Append(buff[i]);
                }
                sb.Append("\r\n");
            
                File.AppendAllText(filePath, sb.ToString());
            }
            return true;
        }
        private async Task<Int16[]> MPlay_LastResult()
        {
            var R = await CH_PlayLastResult.ReadAsync();
            short[] data = Helpers.getInt16s(R.Item1);
            LastCode = R.Item2;
            return data;
        }

        private async Task<Int16[]> SensorValues()
        {
            (byte[], int) data = await CH_SensPressure.ReadAsync();
            Int16[] ret = Helpers.getInt16s(data.Item1);
            LastCode = data.Item2;
            return ret;

        }
        /// <summary>
        /// This and the two overrides below return the last cached poll values without touching the
        /// device.
        /// </summary>
        public override async Task<Int16[]> SensorsResult()
        {
            Thread.MemoryBarrier();
            var V = VSensorsResult;
            Thread.MemoryBarrier();
            return V;
        }
        public override async Task<Int16[]> Play_LastResult()
        {
            Thread.MemoryBarrier();
            var V = VPlay_LastResult;
            Thread.MemoryBarrier();
            return V;
        }
        public override async Task<int> Play_ID()
        {
            Thread.MemoryBarrier();
            var V = VPlay_ID;
            Thread.MemoryBarrier();
            return V;
        }
    }
}
