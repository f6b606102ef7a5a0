/*
 * Sends packages through two outgoing queues, one for the current protocol and one for the legacy
 * protocol. One consumer worker drains both. It stamps each current package with a running message
 * id and sends it to the destination on UdpPort, while legacy packages go to the legacy port.
 * Packages carrying Ack data are tracked until a reply arrives, and a second worker re-queues them
 * on timeout and reports failure through their callback. Replies arrive through the Reader's
 * packageReceived event. They complete pending acks, and they fill in responses for callers
 * waiting in PushPackageAndWaitForResponse. Each shared collection has its own lock object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ZaldaNor.Controllers.ControllerModels;
using ZaldaNor.Packages;
using ZaldaNor.Packages.LegacyVPProtocol;
using ZaldaNor.Packages.Request;
using ZaldaNor.Packages.Response;

namespace ZaldaNor.Controllers
{
    class Writer
    {
        Queue<VPPackage> writeQueue;
        Queue<LegacyVPPackage> legacyWriteQueue;

        /// <summary>
        /// Packages sent with Ack data that are still waiting for a reply. Guarded by ackLock.
        /// </summary>
        internal List<VPPackage> AckPackageQueue;
        /// <summary>
        /// Each pending request paired with its response. The response stays null until a matching
        /// reply arrives. Guarded by awaitRespLock.
        /// </summary>
        internal List<(VPRequestPackage, VPResponsePackage)> AwaitingResponseQueue;

        bool KillWorker = false;
        UdpClient client;
        UdpClient legacyClient;

        public int PackagesInQueue => writeQueue.Count;
        public int LegacyPackagesInQueue => legacyWriteQueue.Count;

        public int UdpPort { get; set; }

        /// <summary>
        /// Stamped onto each outgoing current-protocol package as its message id. In the default
        /// unchecked context it wraps from 65535 to 0.
        /// </summary>
        ushort MessageCNT { get; set; } = 0;


        object queueLock = new object();
        object legacyQueueLock = new object();
        object ackLock = new object();
        object awaitRespLock = new object();
        BackgroundWorker packageConsumer = new BackgroundWorker();
        BackgroundWorker AckResender = new BackgroundWorker();


        public Writer()
        {
            writeQueue = new Queue<VPPackage>();
            legacyWriteQueue = new Queue<LegacyVPPackage>();

            AckPackageQueue = new List<VPPackage>();
            AwaitingResponseQueue = new List<(VPRequestPackage, VPResponsePackage)>();

            packageConsumer.DoWork += PackageConsumer_DoWork;
            AckResender.DoWork += AckResender_DoWork;

            // Subscribes to the reader reached through VPClient.Reader, so that reader must exist
            // before a Writer is constructed.
            VPClient.Reader.packageReceived += Reader_packageReceived;
        }

        void AckResender_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!KillWorker)
            {
                var toDelete = new List<VPPackage>();

                lock(ackLock)
                {
                    // Checked every 100 ms. With the defaults (500 ms, 10 retries), the count
                    // reaches 11 after the first send plus 10 resends. The next expiry then finds
                    // 11 > 10 and drops the package.
                    foreach(var item in AckPackageQueue.Where(o=>(DateTime.Now - o.Ack.LastSent) > o.Ack.ResendDelay))
                    {
                        if(item.Ack.PackageSentCount > item.Ack.TimesToRetry)
                        {
                            toDelete.Add(item);
                        }
                        else
                        {
                            // Re-queues the same object. The consumer gives it a new message id,
                            // so only a reply to the latest send can match.
                            PushPackage(item);
                            Console.WriteLine("Resending package {0}", item.Ack.MessageId);
                        }
                    }

                    foreach (var item in toDelete)
                    {
                        AckPackageQueue.Remove(item);
                        Console.WriteLine("Ack failed after {0} attempts for message {1} - {2}", item.Ack.PackageSentCount, item.Ack.MessageId, item.Destination);
                        if(item.Ack.CallbackFunction != null)
                            Task.Run(()=>item.Ack.CallbackFunction.Invoke(false));
                    }
                }
                


                    Thread.Sleep(100);
            }
        }

        private void Reader_packageReceived(VPPackage obj)
        {
            lock(ackLock)
            {
                // A reply matches a pending package when both its message id and its sender
                // address match.
                var pkgs = AckPackageQueue.Where(o => o.Header.MessageId == obj.Header.MessageId && o.Destination.Equals( obj.From));
                if(pkgs.Count() > 0)
                {
                    var pkg = pkgs.First();
                    AckPackageQueue.Remove(pkg);
                    // PackageSentCount includes the first send, so it is reduced by one to give
                    // the number of retries.
                    Console.WriteLine("Ack success after {0} retries for message {1} - {2}", pkg.Ack.PackageSentCount - 1, pkg.Header.MessageId, pkg.Destination.ToString());
                    if(pkg.Ack.CallbackFunction != null)
                        Task.Run(() => pkg.Ack.CallbackFunction.Invoke(true));
                }
            }

            if(AwaitingResponseQueue.Count() > 0)
            {
                lock (awaitRespLock)
                {
                    var reqs = AwaitingResponseQueue.Where(o => o.Item1.Header.MessageId == obj.Header.MessageId && o.Item1.Destination.Equals(obj.From));

                    if (reqs.Count() > 0)
                    {
                        var req = reqs.First();
                        AwaitingResponseQueue.Remove(req);
                        // Value tuples cannot be changed in place, so the entry is replaced. If
                        // the reply is not a VPResponsePackage, the response stays null and the
                        // waiter keeps polling.
                        AwaitingResponseQueue.Add((req.Item1, obj as VPResponsePackage));
                    }
                }
            }
                
        }

        public void Start(UdpClient client, UdpClient legacyClient)
        {
            this.client = client;
            this.legacyClient = legacyClient;
            KillWorker = false;
            if(!packageConsumer.IsBusy)
                packageConsumer.RunWorkerAsync();

            if (!AckResender.IsBusy)
                AckResender.RunWorkerAsync();
        }

        public async Task Stop(bool waitForTermination = false)
        {
            KillWorker = true;
            if (waitForTermination)
            {
                await Task.Run(()=>
                {
                    while (packageConsumer.IsBusy)
                    {
                        System.Threading.Thread.Sleep(50);
                    }
                    while (AckResender.IsBusy)
                    {
                        System.Threading.Thread.Sleep(50);
                    }
                });
            }
        }

        public void PushPackage(VPPackage package)
        {
            if (package == null)
                return;

            lock (queueLock)
            {
                writeQueue.Enqueue(package);
            }
        }

        public async Task<VPResponsePackage> PushPackageAndWaitForResponse(VPRequestPackage package, TimeSpan waitTime)
        {
            if (package == null)
                return null;

            lock (awaitRespLock)
            {
                // The request is registered before it is queued, so a very fast reply still finds
                // its entry.
                AwaitingResponseQueue.Add((package, null));
            }

            PushPackage(package);

            VPResponsePackage responsePackage = null;

            await Task.Run(() =>
            {
                var started = DateTime.Now;
                while (DateTime.Now - started < waitTime)
                {
                    lock (awaitRespLock)
                    {
                        // Polls every 10 ms until a response is filled in or waitTime runs out. On
                        // timeout, responsePackage stays null.
                        if (AwaitingResponseQueue.Where(o => o.Item1 == package && o.Item2 != null).Count() > 0)
                        {
                            responsePackage = AwaitingResponseQueue.Where(o => o.Item1 == package && o.Item2 != null).First().Item2;
                            break;
                        }
                    }
                    Thread.Sleep(10);
                }
            });

            lock (awaitRespLock)
            {
               // The entry is still present at this point because the receive handler only ever
               // swaps it for another tuple with the same request.
               AwaitingResponseQueue.Remove(AwaitingResponseQueue.Where(o => o.Item1 == package).First());
            }
            return responsePackage;
        }

        public async Task<VPResponsePackage> PushPackageAndWaitForResponseWithRetries(VPRequestPackage package, TimeSpan waitTime, int Retries)
        {
            // Repeats the whole push-and-wait cycle, and each attempt goes out under a new message
            // id. If Retries is zero or less, nothing is sent and null is returned.
            for (int i = 0; i < Retries; i++)
            {
                var firstResult = await PushPackageAndWaitForResponse(package, waitTime);
                if(firstResult != null)
                {
                    return firstResult;
                }
            }
            return null;
        }

        public void PushPackage(LegacyVPPackage package)
        {
            if (package == null)
                return;

            lock (legacyQueueLock)
            {
                legacyWriteQueue.Enqueue(package);
            }
        }

        VPPackage PopPackage()
        {
            VPPackage result;
            if (PackagesInQueue > 0)
            {
                lock (queueLock)
                {
                    result = writeQueue.Dequeue();
                }
            }
            else
            {
                return null;
            }

            return result;
        }

        LegacyVPPackage PopLegacyPackage()
        {
            LegacyVPPackage result;
            if (LegacyPackagesInQueue > 0)
            {
                lock (legacyQueueLock)
                {
                    result = legacyWriteQueue.Dequeue();
                }
            }
            else
            {
                return null;
            }

            return result;
        }

        void PackageConsumer_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!KillWorker)
            {
                if (PackagesInQueue > 0 || LegacyPackagesInQueue > 0)
                {
                    if (PackagesInQueue > 0)
                    {
                        // With only one consumer, the queue stays non-empty between the count
                        // check and the pop.
                        var package = PopPackage();
                        package.Header.MessageId = MessageCNT;

                        if (package.Ack != null)
                        {
                            lock (ackLock)
                            {
                                // A resent package is already in the list. It is removed and
                                // re-added with its new id, time and count, so it never appears
                                // twice.
                                if (AckPackageQueue.Contains(package))
                                {
                                    AckPackageQueue.Remove(package);
                                }
                                package.Ack.MessageId = MessageCNT;
                                package.Ack.LastSent = DateTime.Now;
                                package.Ack.PackageSentCount += 1;
                                AckPackageQueue.Add(package);
                            }
                        }


                        try
                        {
                            // A send failure is swallowed. An acked package is still registered,
                            // so the resender will try it again.
                            client.Send(package.ToArray(), package.PackageLength, new System.Net.IPEndPoint(package.Destination, UdpPort));
                            // The counter only advances after a successful send, so the next
                            // package reuses the id after a failure.
                            MessageCNT += 1;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (LegacyPackagesInQueue > 0)
                    {
                        var package = PopLegacyPackage();
                        if (package != null)
                        {
                            try
                            {
                                // Legacy packages go to the header's destination IP on the same
                                // fixed port that the Reader uses to recognise legacy replies.
                                legacyClient.Send(package.ToArray(), package.ToArray().Count(), new System.Net.IPEndPoint(package.Header.DestinationIP, Reader.legacyPort));
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }                    
                }
                else
                {
                    // Sleeps only when both queues are empty. Otherwise one package from each
                    // queue is handled per pass.
                    Thread.Sleep(5);
                }
            }
            Console.WriteLine("Writer stopped");
        }
    }
}
