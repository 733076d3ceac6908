/*
 * Singleton component that reads asset data on two background threads and hands the results back
 * to Unity's main thread. PostDataRequest puts a request on workRequests. Either thread, or Flush
 * on the main thread, takes it, runs OnWork and moves it to mainRequests. Each frame a coroutine
 * then runs DoUpdateMain, which calls OnMain, commits the result and frees the raw data. Bundle
 * requests are only recorded here. activeRequests lets FindRequest return a request while it is in
 * flight. Every static call goes through mInstance, so Init must run first.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Waste.PkgTools;

namespace Waste
{
	// AssetBundle的单例工作线程
	internal class AssetBundleWorker : MonoBehaviour
	{
		/// <summary>
		/// Both threads check this at the top of each loop. It is volatile so they see StopThread's
		/// write without taking a lock.
		/// </summary>
		private volatile bool isStop;                  // 线程停止标志
		/// <summary>
		/// While this is false, the second thread blocks on work2Event before each item.
		/// </summary>
		private volatile bool work2enabled;            // 线程2激活标志
		private Thread thread;                         // 工作线程句柄,-Job@workRequests
		private Thread thread2;                        // 工作线程句柄,-Job@workRequests
		/// <summary>
		/// Manual reset. The first thread resets it under the queue lock once it finds the queue
		/// empty, and PostDataRequest sets it again.
		/// </summary>
		private EventWaitHandle workEvent;             // 工作触发(读取文件用)
		private EventWaitHandle work2Event;            // 工作触发(读取文件用)

		/// <summary>
		/// Accessed without a lock, unlike the two queues. DoUpdateMain removes data requests from
		/// it, and ResetResource clears it.
		/// </summary>
		public Dictionary<AssetBundleManager.Xpq3AssetInfo, Request> activeRequests;
		public List<BundleRequest> bundleRequests;
		/// <summary>
		/// Both queues are locked on themselves wherever they are touched.
		/// </summary>
		public Queue<DataRequest> workRequests;         // 工作队列--线程工作
		public Queue<DataRequest> mainRequests;         // 完成队列--线程工作完成

		public static AssetBundleWorker mInstance { get; private set; }
		
		// Xpq3--不是unity的单件模式
		public AssetBundleWorker()
		{
			// 50 is only the starting capacity; each collection grows as needed.
			activeRequests = new Dictionary<AssetBundleManager.Xpq3AssetInfo, Request>(50);
			bundleRequests = new List<BundleRequest>(50);
			workRequests = new Queue<DataRequest>(50);
			mainRequests = new Queue<DataRequest>(50);
		}
		
        // ---外部调用
		public static void Init()
		{
			// Repeated calls do nothing, so only the first call creates the GameObject, the
			// threads and the coroutine.
			if (AssetBundleWorker.mInstance != null)
				return;
			var go = new GameObject("AssetBundleWorker");
			AssetBundleWorker.mInstance = go.AddComponent<AssetBundleWorker>();
			AssetBundleWorker.mInstance.DoInit();
		}
		
		// 释放资源
		// - 包括 request, asset, bundle
		// - 包括停止线程;
		public static void Reset()
		{
			if (AssetBundleWorker.mInstance == null)
				return;
            AssetBundleWorker.mInstance.ResetResource();
		}
		
        // - 初始化:开工作线程
		private void DoInit()
		{
			this.StartThread();
			this.StartCoroutine(this.WorkUpdateProc());
		}
		
        // - 停止:关工作线程
		private void OnDestroy()
		{
			// Destroy的时候应该就是游戏quit停止的时候
			this.StopThread();
		}
		
		// 开启一个后台线程
		// - 依赖
		//   - activeRequests
		//   - bundleRequests
		//   - workRequests
		//   - mainRequests
		private void StartThread()
		{
			// isStop must be cleared before the threads start. Otherwise, after ResetResource, the
			// new loops would exit at once.
			this.isStop = false;
			// Starts unsignalled, so the first thread sleeps until the first PostDataRequest.
			this.workEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
			this.thread = new Thread(new ThreadStart(this.ThreadWorkProc));
			this.thread.Name = "Waste Asset Async Load";
			this.thread.Start();
			this.work2enabled = false;
			this.work2Event = new EventWaitHandle(false, EventResetMode.ManualReset);
			this.thread2 = new Thread(new ThreadStart(this.ThreadWork2Proc));
			this.thread2.Name = "Waste Asset Async Load2";
			this.thread2.Start();
		}
		
		// 线程专用，用来同步从文件映射读取包
		private void ThreadWorkProc()
		{
			this.workEvent.WaitOne();   // 等待开始
			while(!this.isStop)
			{
				DataRequest req = null;
				// The queue is reset inside the same lock that PostDataRequest uses to enqueue and
				// set the event, so a post cannot be lost. Either this check sees the item, or the
				// later Set wakes the wait.
				lock(this.workRequests)
				{
					if (this.workRequests.Count == 0)
						this.workEvent.Reset();   // stop
					else
						req = this.workRequests.Dequeue();
				}
				if (req == null)
				{
					this.workEvent.WaitOne();  // being
					continue;
				}
				this.WorkProcessRequest(req);
			}
		}
		
		// 触发线程开始工作
		// - 依赖线程睡眠等待(WaitOne)
		public static void EnableWork2(bool enabled)
		{
            // Disabling only resets the event. The second thread blocks the next time it checks
            // the flag, so an item it has already taken still finishes.
            var evt = AssetBundleWorker.mInstance.work2Event;
			AssetBundleWorker.mInstance.work2enabled = enabled;
			if (enabled)
				evt.Set();
			else
				evt.Reset();
		}

		/// <summary>
		/// When there is no item it waits on workEvent, which belongs to the first thread. That
		/// event stays set while the queue has items.
		/// </summary>
		private void ThreadWork2Proc()
		{
			while(!this.isStop)
			{
				if (!this.work2enabled)
					this.work2Event.WaitOne();   // wait
				DataRequest req = null;
				lock(this.workRequests)
				{
					if (this.workRequests.Count > 0)
						req = this.workRequests.Dequeue();
				}
				if (req == null)
				{
					this.workEvent.WaitOne();  // being
					continue;
				}
				this.WorkProcessRequest(req);
			}
		}
		
		// 停止工作线程
		private void StopThread()
		{
			if (this.isStop)
				return;
			// isStop is set before the events, so a thread woken by Set exits at its next loop
			// check instead of waiting again.
			this.isStop = true;
			this.workEvent.Set();
			this.work2Event.Set();
			// -@:等待线程 处理完(没有死循环)
			this.thread.Join();
			this.thread = null;
			this.thread2.Join();
			this.thread2 = null;
			// The events are closed only after both joins, because a thread could still be waiting
			// on them until then.
			this.workEvent.Close();
			this.workEvent = null;
			this.work2Event.Close();
			this.work2Event = null;
			this.work2enabled = false;
		}

		// 释放所有资源
		// 停止线程
		private void ResetResource()
		{
			// The threads stop first so no worker touches the queues while they are cleared.
			// StartThread at the end brings up fresh threads and events.
			this.StopThread();
			// 释放AssetBundle
			this.workRequests.Clear();
			
			while (this.mainRequests.Count > 0) {
				var req = this.mainRequests.Dequeue();
				req.Free();
			}
			var bundles = this.bundleRequests;
			var count = bundles.Count;
			if (count > 0)
			{
				for (int i = 0; i < count; i++)
				{
					var req = bundles[i];
					var state = req.state;
					// Only bundles in these two states are unloaded. Passing true also unloads the
					// objects already loaded from them.
					if (state == BundleRequest.State.BundleCreate || state == BundleRequest.State.BundleLoad)
					{
						var ab = req.bundleReq.assetBundle;
						if (ab)
							ab.Unload(true);
					}
				}
				bundles.Clear();
			}

            activeRequests.Clear();
			this.StartThread();
		}

		// 主线程触发组件加载几个资源
		public static void PostBundleRequest(BundleRequest req)
		{
            // Any earlier entry for the same asset info is overwritten in activeRequests.
            var worker = AssetBundleWorker.mInstance;
            worker.activeRequests[req.assetInfo] = req;
			var bundles = worker.bundleRequests;
			bundles.Add(req);
		}

		public static Request FindRequest(AssetBundleManager.Xpq3AssetInfo assetInfo)
		{
			Request req = null;
            AssetBundleWorker.mInstance.activeRequests.TryGetValue(assetInfo, out req);
			return req;
		}

		/// <summary>
		/// Completion and data come only from assetIsDone and assetObj. state records how far the
		/// Unity bundle and asset loads have progressed.
		/// </summary>
		public class BundleRequest : Request
		{
			public enum State : byte
			{
				None = 0,
				ResourcesWait = 1,
				ResourcesLoad = 2,
				BundleWait = 3,
				BundleCreate = 4,
				BundleLoad = 5,
				AssetFileWait = 6,
				AssetFileLoad = 7,
			}

			public State state;
			public AssetBundleCreateRequest bundleReq;
			public AsyncOperation assetReq;
			public object assetObj;
			public bool assetIsDone;

			public override bool isDone
			{
				get { return this.assetIsDone; }
			}
			public override object data
			{
				get { return this.assetObj; }
			}

			public override UnityEngine.Object asset
			{
				get { return this.assetObj as UnityEngine.Object; }
			}

			public BundleRequest()
			{
			}

			/// <summary>
			/// A TextAsset is wrapped in RawAsset_Text, so data returns the wrapper rather than the
			/// TextAsset itself.
			/// </summary>
			public void LoadAsset(UnityEngine.Object obj)
			{
				var asTxt = obj as TextAsset;
				// 废材定制
				if (asTxt)
					assetObj = new AssetBundleManager.RawAsset_Text{asset = asTxt};
				else
					assetObj = obj;
			}
			
			public void Clear()
			{
				base.Clear();
				bundleReq = null;
				assetReq = null;
				assetObj = null;
				assetIsDone = false;
			}
			
			/// <summary>
			/// Fields are reset before the object goes to PutRequest, so a reused instance starts
			/// empty.
			/// </summary>
			protected override void OnDispose()
			{
				this.Clear();
				AssetBundleManager.PutRequest(this);
			}
		}

        public static void PostDataRequest(DataRequest req)
        {
            var worker = AssetBundleWorker.mInstance;
            worker.activeRequests[req.assetInfo] = req;
            var q = worker.workRequests;
			lock(q)
			{
				// The event is set only when the queue goes from empty to non-empty, since it
				// stays set until the first thread finds the queue empty.
				if (q.Count == 0)
					worker.workEvent.Set();
				q.Enqueue(req);
			}
        }
		
		// 主线程立即处理完
		// - 包括：取出一个包，完成包的load接口（原worker线程）
		// - 包括：flush主线程队列
		public static void Flush(int c)
		{
			// Runs up to c queued requests right here on the calling thread. It then does one
			// DoUpdateMain pass, which handles at most 2 or 100 finished items.
			var queue = mInstance.workRequests;
			for (int i = 0; i < c; i++)
			{
				DataRequest req = null;
				lock(queue)
				{
					if (queue.Count == 0)
						break;
					req = queue.Dequeue();
				}
				mInstance.WorkProcessRequest(req);
			}
			mInstance.DoUpdateMain();
		}
		
		// 力求高效
		private IEnumerator WorkUpdateProc()
		{
			// The yield comes first, so each pass runs once per frame. The loop never ends on its
			// own and stops only when the component is gone.
			while (true)
			{
                yield return null;
                DoUpdateMain();
                AssetBundleManager.DoUpdateRequests();
            }
		}

		// 主线程更新完成的工作
        private void DoUpdateMain()
        {
            // Handles up to 100 finished requests per frame while AssetBundleManager.anyLoading is
            // true, otherwise 2, which spreads OnMain work over frames.
            int c = AssetBundleManager.anyLoading ? 100 : 2;
            for (int i = 0; i < c; i++)
            {
                DataRequest req = null;
                lock (mainRequests)
                {
                    if (mainRequests.Count == 0)
                        break;
                    req = mainRequests.Dequeue();
                }
				// If OnMain throws, the request has already left activeRequests and stays not
				// done. The error is logged and Free still runs.
				try
				{
                    var assetInfo = req.assetInfo;
                    activeRequests.Remove(assetInfo);
                    var assetName = assetInfo.name;
                    using(new Xpq3ReqTimer(assetName, "OnMain"))
                    {
                        req.OnMain();  // 立即处理消息的回调，产生结果
                        req.reqIsDone = true;
                        // reqIsDone is set before Commit, and Commit's return value replaces the
                        // raw result.
                        req.result = assetInfo.Commit(req.result);
                    }
				} catch (Exception e) {
					FWDebugUtil.LogError(e.ToString());
				}
                // Free releases the raw buffer, so OnMain is the last point where rawPtr is valid.
                req.Free();
            }
		}
		
		// 工作线程收到工作请求时调用
		private void WorkProcessRequest(DataRequest req)
		{
			try
            {
                // Records which thread ran OnWork: one of the two workers, or the main thread when
                // Flush runs it.
                req.threadId = Thread.CurrentThread.ManagedThreadId;
                req.OnWork();  // 立即读取并解析包数据
            }
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
			}
			// The request is queued even when OnWork threw, so the main thread sees and frees
			// every request taken off the work queue.
			lock (mainRequests)
			{
				mainRequests.Enqueue(req);
			}
		}

        // 包加载请求
        // rawPtr / size : 加载的包原始数据[成功]
        // rawPtr / size : 零[不存在或出错]
		public class DataRequest : Request
		{
            /// <summary>
            /// Subclasses override OnWork for work off the main thread and OnMain for building the
            /// result on the main thread. OnMain runs only from DoUpdateMain.
            /// </summary>
            public IntPtr rawPtr = IntPtr.Zero;		// 原始数据[C#失控]
            public int size;                       // 原始数据长度

            // property
            public bool reqIsDone;
            public object result;
			public int threadId;
			
			public override bool isDone
			{
				get { return this.reqIsDone; }
			}
			
			public override object data
			{
				get { return this.result; }
			}

			public override UnityEngine.Object asset
			{
				get { return this.result as UnityEngine.Object; }
			}
			
            // - enter main thread
            public virtual void OnMain()
			{
			}
			
            // - enter request worker function
            public virtual void OnWork()
			{
                // Reads the package into a buffer that Free later releases. The returned length is
                // stored in size.
                this.size = AssetBundleManager.LoadPackageRawAsync(assetInfo, out this.rawPtr);
			}

            // 释放原始数据
            // - 方式与AssetBundleManager.LoadPackage一致
            internal virtual void Free()
            {
                // The zero check makes a second Free do nothing.
                if (this.rawPtr != IntPtr.Zero)
                {
                    PkgFunctions.destroyBuffer(rawPtr);
                    this.rawPtr = IntPtr.Zero;
                    this.size = 0;
                }
            }
			
			public void Clear()
			{
				base.Clear();
				// Clear zeroes rawPtr without releasing it, so Free must run first if a buffer is
				// held.
				this.rawPtr = IntPtr.Zero;
                this.size = 0;
				this.reqIsDone = false;
				this.result = null;
				this.threadId = 0;
			}
		}

		/// <summary>
		/// Times a using block when m_abnote_enable is on. For example, ticks of 1000 at
		/// construction and 1250 at Dispose log 250ms.
		/// </summary>
		public struct Xpq3ReqTimer : IDisposable
        {
            private string kind;
            private string reqName;
            private int tick;
            public Xpq3ReqTimer(string name_, string kind_)
            {
                if (!AssetBundleUri.m_abnote_enable)
                {
                    this.kind = null;
                    this.reqName = null;
                    this.tick = 0;
                    return;
                }
                this.kind = kind_;
                this.reqName = name_;
                this.tick = Environment.TickCount;
            }
            public void Dispose()
            {
                if (!AssetBundleUri.m_abnote_enable)
                    return;
                var elapsed = Environment.TickCount - this.tick;
                FWDebugUtil.LogNote("Big Package Request : {0}ms, {1}, {2}", elapsed, this.kind, this.reqName);
            }
        }
    }
}
