using System;
using System.Collections.Concurrent;

namespace ModbusEditor
{
	/// <summary>
	/// Called with a transaction once its reply is in.
	/// </summary>
	public delegate void Callback(Transaction Trans);

	public class WatbusClientClass
	{
		public ConcurrentQueue<Transaction> TxQueue;
		public ConcurrentQueue<Transaction> PriorityTxQueue;
		public ConcurrentQueue<Transaction> RxQueue;

		public WatbusClientClass()
		{
			TxQueue = new ConcurrentQueue<Transaction>();
			PriorityTxQueue = new ConcurrentQueue<Transaction>();
			RxQueue = new ConcurrentQueue<Transaction>();
		}

		/// <summary>
		/// Runs on the finalizer thread. Unsent transactions are discarded and never reach RxQueue.
		/// </summary>
		~WatbusClientClass()
		{
			//cleanup after unsent transactions
			Transaction discarded;
			while (TxQueue.Count > 0)
				TxQueue.TryDequeue(out discarded);

			while (PriorityTxQueue.Count > 0)
				PriorityTxQueue.TryDequeue(out discarded);
		}

		/// <summary>
		/// The method used to add transactions to the queue. It adds the current time stamp
		/// as well as changes state.
		/// </summary>
		/// <param name="Trans">the transaction that needs to be added to the queue</param>
		public void AddToTxQueue(Transaction Trans)
		{
			// Stamped before Enqueue, so a consumer never dequeues a transaction that lacks its
			// queue time and "InQueue" state.
			Trans.PutInQueueTime = DateTime.Now;
			Trans.State = "InQueue";
			TxQueue.Enqueue(Trans);
		}
		/// <summary>
		/// The method used to add transactions to the queue. It adds the current time stamp
		/// as well as changes state.
		/// </summary>
		/// <param name="Trans">the transaction that needs to be added to the queue</param>
		public void AddToTxQueueFront(Transaction Trans)
		{
			Trans.PutInQueueTime = DateTime.Now;
			Trans.State = "InQueue";

			//now add our new items
			PriorityTxQueue.Enqueue(Trans);
		}

		public Transaction GetNextResponse()
		{
			// An empty queue gives null. TryDequeue still handles another consumer taking the last
			// item after this check.
			if (RxQueue.Count == 0)
				return null;

			try
			{
				Transaction result;
				if (RxQueue.TryDequeue(out result))
				{
					return result;
				}

				return null;
			}
			catch
			{
				return null;
			}
		}

	} //class
}
