/*
 * Passes Transaction requests to a WatbusClientClass and delivers the responses back through
 * callbacks. QueueRequest adds requests to WatbusRequestQueue under its lock. A worker thread
 * started by the constructor runs every 10 ms; on each pass it forwards at most one request to the
 * client and hands any response from GetNextResponse to its callbacks. QueueResponse and
 * PullResponse keep a separate ResponseQueue, which callers drain one item per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

namespace ModbusEditor
{
    public class TransactionManagerClass
    {
        private Thread TransManagerThread;
        private bool Terminated;

        public Queue<Transaction> WatbusRequestQueue;
        public Queue<Transaction> WatbusSentQueue;
        public Queue<Transaction> ResponseQueue;

        public WatbusClientClass WatbusClient = null;

        /// <summary>
        /// These running counts are updated only by the worker thread: MetricsSent counts requests
        /// forwarded to the client, and MetricsResponses counts responses received.
        /// </summary>
        public long MetricsSent;
        public long MetricsResponses;

        public TransactionManagerClass()
        {
            Terminated = false;
            MetricsResponses = 0;
            MetricsSent = 0;

            // Initialize the queues
            WatbusRequestQueue = new Queue<Transaction>();
            WatbusSentQueue = new Queue<Transaction>();
            ResponseQueue = new Queue<Transaction>();

            // Attempt to create a Watbus Client
            WatbusClient = new WatbusClientClass();

            // Initialize worker thread
            TransManagerThread = new Thread(TransManagerTask);

            // Raise its priority
            TransManagerThread.Priority = ThreadPriority.AboveNormal;

            // Start it up
            TransManagerThread.Start();
        }

        ~TransactionManagerClass()
        {
            // Clear queues
            WatbusRequestQueue.Clear();

            Terminated = true;
        }

        private void TransManagerTask()
        {
            Transaction Trans, Response;

            while (!Terminated)
            {
                lock (WatbusRequestQueue)
                {
                    // Only one request is forwarded per loop pass, so a backlog drains at about
                    // one request every 10 ms.
                    if (WatbusRequestQueue.Count > 0)
                    {
                        // Count the number sent
                        MetricsSent++;

                        // Pull from Watbus Request Queue
                        Trans = WatbusRequestQueue.Dequeue();

                        // Send to Watbus Library
                        if (Trans.PriorityWrite > 0)
                            WatbusClient.AddToTxQueueFront(Trans);
                        else
                            WatbusClient.AddToTxQueue(Trans);
                    }
                }

                // Pull Watbus Responses
                Response = WatbusClient.GetNextResponse();

                // The response is fetched outside the request lock; if both ReadCallback and
                // WriteCallback are set, both run here on the worker thread.
                if (Response != null)
                {
                    MetricsResponses++;

                    // Return responses
                    if (Response.ReadCallback != null)
                    {
                        Response.ReadCallback(Response);
                    }
                    if (Response.WriteCallback != null)
                    {
                        Response.WriteCallback(Response);
                    }
                }

                Thread.Sleep(10);
            }
        }

        public void Terminate()
        {
            Terminated = true;
        }

        public void QueueRequest(Transaction Trans)
        {
            // Transactions without a WatbusDevice are dropped and never reach the queue.
            if (Trans.WatbusDevice != null)
            {
                lock (WatbusRequestQueue)
                {
                    // Check for special discover command
                    if (Trans.Command == "Discover")
                    {
                        // A Discover request is rewritten into a ReadClass of class 1, instance 1,
                        // with an 80 ms timeout and a retry number of 1, then queued like any
                        // other request.
                        Trans.Command = "ReadClass";
                        Trans.Class = 1;
                        Trans.Instance = 1;
                        Trans.TimeoutTime = TimeSpan.FromMilliseconds(80);
                        Trans.RetryNumber = 1;

                        WatbusRequestQueue.Enqueue(Trans);
                    }
                    else
                    {
                        WatbusRequestQueue.Enqueue(Trans);
                    }
                }
            }
        }

        public int GetWatbusRequestQueueSize()
        {
            // Reads Count without taking the queue lock.
            return WatbusRequestQueue.Count;
        }

        public void QueueResponse(Transaction Trans)
        {
            lock (ResponseQueue)
            {
                ResponseQueue.Enqueue(Trans);
            }
        }

        /// <summary>
        /// Removes and handles at most one response per call; when the queue is empty, nothing
        /// happens.
        /// </summary>
        public void PullResponse()
        {
            Transaction Trans;
            lock (ResponseQueue)
            {
                // Pull response from queue
                if (ResponseQueue.Count > 0)
                {
                    Trans = ResponseQueue.Dequeue();

                    // Return response
                    if (Trans.ReadCallback != null)
                    {
                        // The callback runs while ResponseQueue is still locked, so other threads
                        // calling QueueResponse wait until it returns; unlike the worker loop,
                        // this path never invokes WriteCallback.
                        Trans.ReadCallback(Trans);
                    }
                }
            }
        }
    }
}
