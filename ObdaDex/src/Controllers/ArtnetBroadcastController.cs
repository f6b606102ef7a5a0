/*
 * Sends a repeating Art-Net DMX test pattern from a background worker. On each pass it builds one
 * 512-channel packet per universe, fills the channels in red, green, blue triples from the colour
 * properties, and sends it through the current socket. It then sleeps 1000/Rate ms. With Animate
 * on, only every fifth three-channel group is lit, and the lit group moves on about every 100 ms.
 * Setting Enabled starts or stops the loop. Stop only clears a flag, so the worker ends after
 * finishing its current pass.
 */
using System;
using System.Threading;
using Haukcode.ArtNet.Sockets;
using Haukcode.ArtNet.Packets;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;

namespace ObdaDex.Controllers
{
    public class ArtnetBroadcastController
    {
        BackgroundWorker bgw = new BackgroundWorker();
        ArtNetSocket socket = new ArtNetSocket();

        /// <summary>
        /// Time of the last animation step; the worker compares against it to advance the lit group
        /// at most about every 100 ms.
        /// </summary>
        DateTime LastAnimateUpdate = DateTime.Now;

        public byte Rate { get; set; } = 20;
        public UInt16 UniversesToBroadcast { get; set; } = 10;
        public UInt16 UniverseOffset { get; set; }
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
        /// <summary>
        /// Writing this public field directly changes the flag without calling Start or Stop; only
        /// the Enabled setter does that.
        /// </summary>
        public bool _enabled = false;
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                if(Enabled)
                {
                    Start();
                } else
                {
                    Stop();
                }
            }
        }
        private String _networkAdapter = "";
        public String NetworkAdapter
        {
            get
            {
                return _networkAdapter;
            }
            set
            {
                _networkAdapter = value;
                // A socket opens once, so a change of adapter opens a new one and closes the old.
                var opened = new ArtNetSocket();
                opened.Open(IPAddress.Parse(_networkAdapter), IPAddress.Parse("255.0.0.0"));
                var old = socket;
                socket = opened;
                old.Close();
            }
        }
        public Boolean Animate { get; set; } = true;
        bool runWorker = false;
        public ArtnetBroadcastController()
        {
            bgw.DoWork += Bgw_DoWork;
        }

        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Animation phase from 0 to 4, selecting which group of every five is lit; it is local
            // to one worker run, so a restart begins again at 0.
            int toSet = 0; 
            while(runWorker)
            {
                for(int universeOffset = 0; universeOffset<UniversesToBroadcast; universeOffset++)
                {
                    ArtNetDmxPacket p = new ArtNetDmxPacket
                    {
                        Universe = (short)(universeOffset + UniverseOffset),
                        DmxData = new byte[512]
                    };
                    for (int i = 0; i < 512; i++)
                    {
                        // Three consecutive channels form one group, so channels 0-2 are group 0
                        // and 3-5 group 1; the last two channels, 510 and 511, get only red and
                        // green of group 170.
                        int fixture = i / 3;
                        byte setColor = 0;
                        switch(i%3)
                        {
                            case 0:
                                setColor = Red;
                                break;
                            case 1:
                                setColor = Green;
                                break;
                            case 2:
                                setColor = Blue;
                                break;
                        }
                        if(!Animate)
                        {
                            p.DmxData[i] = setColor;
                        } else
                        {
                            // When animating, a group is lit only if its index mod 5 equals the
                            // phase, e.g. phase 2 lights groups 2, 7, 12 and leaves all other
                            // channels at 0.
                            p.DmxData[i] = ((fixture % 5) == toSet ? setColor : (byte)0);
                        }
                    }
                    socket.Send(p);
                }
                // Rate is in passes per second, so the default of 20 sleeps 50 ms between passes.
                Thread.Sleep((int)(1000f / Rate));

                // The phase advances at most once per pass, so at low rates each step lasts as
                // long as one pass rather than 100 ms.
                if (DateTime.Now - LastAnimateUpdate > TimeSpan.FromMilliseconds(100) )
                {
                    toSet++;
                    LastAnimateUpdate = DateTime.Now;
                }
                if(toSet > 4)
                {
                    toSet = 0;
                }
            }
        }

        private void Start()
        {
            runWorker = true;
            // If the worker is still finishing a pass after Stop, setting the flag lets that same
            // loop carry on instead of starting a second one.
            if (!bgw.IsBusy)
                bgw.RunWorkerAsync();
        }
        public void Stop()
        {
            runWorker = false;
        }
    }
}
