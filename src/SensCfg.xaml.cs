using System;
using System.Collections.Generic;
using System.Timers;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

using WiBle;

namespace MimeTor;

public partial class SensCfg : ContentPage
{
	/// <summary>
	/// The page moves CheckNoAir, then SetInital after the button, then Config after the baseline
	/// is taken.
	/// </summary>
	public enum _State
	{
		CheckNoAir = 0,
		SetInital = 1,
		Config = 3
	}

	IDispatcherTimer timer = null;
    _State state = SensCfg._State.CheckNoAir;

    int[] VOFF = new int[6];    // Voltage when no Air 
    static double[] ZeroPRef = new double[6]   // Pessure reference when no air
    {
        388.33, 378.42, 382.28, 393.9, 338.52, 338.31
    };
    const int MinBias = 30;  // Minimum Bias Voltage to be active

    /// <summary>
    /// One list of idle samples per sensor, filled only in SetInital.
    /// </summary>
    List<int>[] Med = new List<int>[]
    {
        new  List<int>(), new  List<int>(), new  List<int>(), 
        new  List<int>(), new  List<int>(), new  List<int>()
    };

    public SensCfg()
	{
		InitializeComponent();
	}

	//Performed when this display is changed
	protected override void OnDisappearing()
	{
		base.OnDisappearing();
        timer?.Stop();
    }

    //Performed when this display is shown
    protected override void OnAppearing()
    {
        base.OnAppearing();


        // Stops any earlier timer so returning to the page never leaves two timers ticking.
        timer?.Stop();
        timer = null;

        timer = Dispatcher.CreateTimer();
        timer.Interval = TimeSpan.FromSeconds(1);
        // Runs once a second on the UI thread, so labels can be set directly.
        timer.Tick += async (s, e) =>
        {
            var ble = WiBle.BLE_Thread.Instance();
            await ble.Play_ID();

            if (!ble.BLEConnected)
            {
                S1.Text = "Not Connected";
                return;
            }

            if (state == _State.CheckNoAir)
            {
                S1.Text = "Ensure no air in pads";
                S2.Text = "";
                S3.Text = "";
                S4.Text = "";
                S5.Text = "";
                S6.Text = "";
                BB.IsVisible = true;
                return;
            }
            // Readings are read only after the user confirms the pads are empty.
            short[] dx = await ble.SensorsResult();

            // Short replies are skipped, since six values are indexed below.
            if (dx.Length < 6)
                return;

            if (state == _State.SetInital)
            {
                Med[0].Add(dx[0]);
                Med[1].Add(dx[1]);
                Med[2].Add(dx[2]);
                Med[3].Add(dx[3]);
                Med[4].Add(dx[4]);
                Med[5].Add(dx[5]);

                // Waits for 11 samples, so Count / 2 = 5 picks the middle sorted value as the
                // baseline.
                if (Med[0].Count > 10)
                {
                    // Find Median Values
                    for (int i = 0; i < Med.Length; i++)
                    {
                        Med[i].Sort();
                        VOFF[i] = Med[i][Med[i].Count / 2];
                    }       
                    state = _State.Config;
                }
                return;

            }
            // Green when the adjusted value is above zero, else red.
            Action<int, int, string, Label> act = (x, y, t, L) =>
            {
                if (x > 0) L.TextColor = Colors.Green;
                else L.TextColor = Colors.Red;
                L.Text = x.ToString() + "\t,\t" + y.ToString() + "\t" + t;
            };



            // Shows the reading minus baseline minus MinBias, then the raw reading. Raw 450 with
            // baseline 400 gives 20, shown green.
            act(dx[0] - VOFF[0] - MinBias, dx[0], " F T", S1);
            act(dx[1] - VOFF[1] - MinBias, dx[1], " F M", S2);
            act(dx[2] - VOFF[2] - MinBias, dx[2], " F B", S3);
            act(dx[3] - VOFF[3] - MinBias, dx[3], " B T", S4);
            act(dx[4] - VOFF[4] - MinBias, dx[4], " B M", S5);
            act(dx[5] - VOFF[5] - MinBias, dx[5], " B B", S6);
        };
        timer.Start();

    }

    private void BB_Clicked(object sender, EventArgs e)
    {
        // Hiding the button stops repeat clicks during sampling.
        BB.IsVisible = false;
        state = _State.SetInital;
        S1.Text = "Initializing";
    }
}
