/*
 * Receives UDP datagrams on two sockets, one for the current protocol and one for the legacy
 * protocol, and turns them into package events. Each socket has a blocking receive loop. Each loop
 * drops datagrams sent from this host's own address and pushes the rest, paired with their sender
 * endpoint, onto one shared queue. A pool of parser workers drains that queue. Each parser picks
 * the legacy or the current parser by the sender's port and raises the matching event. Start must
 * hand over both sockets before anything is received. Stop ends every loop through a shared flag
 * and by closing the sockets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ZaldaNor.Packages;
using ZaldaNor.Packages.LegacyVPProtocol;



namespace ZaldaNor.Controllers
{
    class Reader
    {
        /// <summary>
        /// Read only by the constructor to build the parser pool. Four parsers drain the queue at
        /// once, so events for different datagrams can fire on different threads and out of arrival
        /// order.
        /// </summary>
        public int ParserPoolSize { get; } = 4;


        UdpClient client;
        UdpClient legacyClient;
        /// <summary>
        /// Shared stop flag for all six workers. Start clears it and Stop sets it.
        /// </summary>
        bool KillWorker = false;
        /// <summary>
        /// Parsers treat any datagram whose source port equals this value as legacy. Writer also
        /// sends legacy packages to this port.
        /// </summary>
        internal const int legacyPort = 62997;

        public event Action<VPPackage> packageReceived;


        /// <summary>
        /// The single local address most recently matched by IsLocalDevice. Datagrams from it are
        /// discarded.
        /// </summary>
        IPAddress localDevice;

        public event Action<LegacyVPPackage> legacyPackageReceived;


        BackgroundWorker readerWorker = new BackgroundWorker();
        BackgroundWorker legacyReaderWorker = new BackgroundWorker();
        List<BackgroundWorker> parserPool = new List<BackgroundWorker>();

        /// <summary>
        /// Unbounded hand-off between the two receive loops (producers) and the parser pool
        /// (consumers).
        /// </summary>
        ConcurrentQueue<(byte[], IPEndPoint)> readerQueue = new ConcurrentQueue<(byte[], IPEndPoint)>();
        DateTime LastLocalDeviceUpdate = DateTime.Now;


        /// <summary>
        /// Workers are created once here. Start and Stop reuse them, so a Reader can be restarted.
        /// </summary>
        public Reader()
        {
            readerWorker.DoWork += ReaderWorker_DoWork;
            legacyReaderWorker.DoWork += LegacyReaderWorker_DoWork;

            for(int i = 0; i < ParserPoolSize; i++)
            {
                var bgw = new BackgroundWorker();
                bgw.DoWork += Parser_DoWork;
                parserPool.Add(bgw);
            }
        }

        void LegacyReaderWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!KillWorker)
            {
                try
                {
                    IPEndPoint remoteEndPoint = null;

                    byte[] result = legacyClient.Receive(ref remoteEndPoint);

                    // Drops datagrams that this host sent itself.
                    if(IsLocalDevice(remoteEndPoint))
                    {
                        continue;
                    }

                    readerQueue.Enqueue((result, remoteEndPoint));
                }
                catch (Exception ex)
                {
                    // Receive throws once Stop closes the socket. The exception is swallowed here,
                    // and the loop then ends on the KillWorker check.
                    Console.WriteLine("Reader worker caught exception");
                }
            }
            Console.WriteLine("Reader stooped");
        }



        /// <summary>
        /// The sockets are stored before the workers start because the receive loops read them at
        /// once. The IsBusy checks avoid RunWorkerAsync throwing on a worker that is still running.
        /// </summary>
        public void Start(UdpClient client, UdpClient legacyClient)
        {
            this.client = client;
            this.legacyClient = legacyClient;
            KillWorker = false;
            if(!readerWorker.IsBusy)
                readerWorker.RunWorkerAsync();
            if (!legacyReaderWorker.IsBusy)
                legacyReaderWorker.RunWorkerAsync();

            foreach(var worker in parserPool)
            {
                if(!worker.IsBusy)
                    worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Both sockets are closed here, which unblocks their Receive calls and frees their ports
        /// for the next Start.
        /// </summary>
        public async Task Stop(bool waitForTermination = false)
        {
            KillWorker = true;
            client?.Close();
            legacyClient?.Close();

            if (waitForTermination)
            {
                await Task.Run(()=>
                {
                    // Polls every 50 ms; both sockets are closed above, so the receive loops end.
                    while (parserPool.Where(o=>o.IsBusy).Count() > 0)
                    {
                        System.Threading.Thread.Sleep(50);
                    }
                    while (readerWorker.IsBusy)
                    {
                        System.Threading.Thread.Sleep(50);
                    }
                    while (legacyReaderWorker.IsBusy)
                    {
                        System.Threading.Thread.Sleep(50);
                    }
                });
            }
        }

        bool IsLocalDevice(IPEndPoint endpoint)
        {
            // Refreshes the host address list when nothing is cached or the cache is over 5
            // seconds old. The timestamp only moves when the sender matches a local address, so
            // once 5 seconds pass, the DNS lookup runs for every datagram until one arrives from a
            // local address.
            if (localDevice == null || (DateTime.Now - LastLocalDeviceUpdate).TotalSeconds > 5)
            {
                string myHost = System.Net.Dns.GetHostName();
                IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(myHost);

                IPAddress[] addresses = hostEntry.AddressList;
                foreach (var item in addresses)
                {

                    if (endpoint.Address.Equals(item))
                    {
                        localDevice = item;
                        LastLocalDeviceUpdate = DateTime.Now;
                        break;
                    }
                }
            }


            // Until some datagram has come from a local address, nothing is treated as local.
            if (localDevice == null)
            {
                return false;
            }

            if (localDevice.Equals(endpoint.Address))
            {
                return true;
            }
            return false;
        }

        void ReaderWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!KillWorker)
            {

                try
                {
                    IPEndPoint remoteEndPoint = null;

                    byte[] result = client.Receive(ref remoteEndPoint);


                    if (IsLocalDevice(remoteEndPoint))
                    {
                        continue;
                    }

                    readerQueue.Enqueue((result, remoteEndPoint));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Reader worker caught exception");

                }
            }
            Console.WriteLine("Reader stooped");
        }

        void Parser_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!KillWorker)
            {
                try
                {
                    // TryDequeue can still fail after Count was positive, because another parser
                    // may take the item first.
                    if (readerQueue.Count > 0)
                    {
                        (byte[], IPEndPoint) result = (null, null);
                        if (readerQueue.TryDequeue(out result))
                        {
                            // For example, a datagram from port 62997 goes to the legacy parser.
                            // One from any other port goes to the current parser.
                            if (result.Item2.Port == legacyPort)
                            {
                                var parsed = parseLegacyBytes(result.Item1, result.Item2);
                                if (parsed != null)
                                {
                                    legacyPackageReceived?.Invoke(parsed);                                    
                                }
                            }
                            else
                            {                                 
                                var parsed = parseBytes(result.Item1, result.Item2);

                                if (parsed != null)
                                {
                                    packageReceived?.Invoke(parsed);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Short sleep while idle, so an empty queue does not spin the CPU.
                        System.Threading.Thread.Sleep(5);
                    }
                }
                catch(Exception ex)
                {
                    Console.WriteLine("Did crash reader - {0}", ex.Message);
                }
            }
        }


        VPPackage parseBytes(byte[] data, IPEndPoint from)
        {
            try
            {
                return VPPackage.FromBytes(data, from);
            }
            catch(Exception e)
            {
                // Decodes only the header, for diagnostics. If this also throws, the exception
                // reaches the catch in Parser_DoWork and the datagram is dropped.
                var header = VPHeader.FromBytes(data);

                Console.WriteLine("Reader parser caught exception - Pacakage Type {0}", header.PackageType);

                if(header.PackageType == MESSAGE_TYPES.MT_Command_Response)
                {                    
                    // The command status starts right after the header, so HeaderLength bytes are
                    // skipped first.
                    var commandresponse = ZaldaNor.Packages.Response.VPCommandResponse.CommandResponseStatus.FromBytes(data.Skip(header.HeaderLength).ToArray());
                    Console.WriteLine("Failed command type {0}", commandresponse.Command);
                }
            }
            return null;
        }

        LegacyVPPackage parseLegacyBytes(byte[] data, IPEndPoint from)
        {
            try
            {
                return LegacyVPPackage.FromBytes(data, from);
            }
            catch (Exception e)
            {
                Console.WriteLine("Reader parser caught exception");
            }
            return null;
        }
        
    }
}
