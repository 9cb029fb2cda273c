// Part of the phone stand-in (no Android here): the main (UI) thread. A single thread runs the
// posted work in order, as Android's main Looper does; it is the SynchronizationContext of the
// app's UI code, so await continuations, BeginInvokeOnMainThread and timers come back to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.Device
{
	sealed class MainLooper : SynchronizationContext
	{
		readonly object gate = new object();
		readonly Queue<(SendOrPostCallback Callback, object State)> queue = new Queue<(SendOrPostCallback, object)>();
		readonly Action<Exception> crash;
		readonly Action afterWork;
		readonly Thread thread;
		bool busy;
		long lastActivity = Stopwatch.GetTimestamp();

		public MainLooper(Action<Exception> crash, Action afterWork)
		{
			this.crash = crash;
			this.afterWork = afterWork;
			thread = new Thread(Loop) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		public bool OnThread => Thread.CurrentThread == thread;

		int pending;

		public override SynchronizationContext CreateCopy() => this;

		/// <summary>Async void methods started on the main thread (event handlers, OnAppearing…) that
		/// have not finished yet: they may still be awaiting a delay or a reply.</summary>
		public int PendingOperations => Volatile.Read(ref pending);

		public override void OperationStarted() => Interlocked.Increment(ref pending);

		/// <summary>A new start of the app: what the previous one left waiting is not its work.</summary>
		public void ForgetPending() => Volatile.Write(ref pending, 0);

		public override void OperationCompleted()
		{
			Interlocked.Decrement(ref pending);
			Touch();
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			lock (gate)
			{
				queue.Enqueue((d, state));
				lastActivity = Stopwatch.GetTimestamp();
				Monitor.Pulse(gate);
			}
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			if (OnThread)
			{
				d(state);
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(_ =>
				{
					try { d(state); }
					catch (Exception e) { error = e; }
					finally { done.Set(); }
				}, null);
				done.Wait();
			}
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>Marks activity outside the loop (a network reply, a timer) as recent.</summary>
		public void Touch()
		{
			lock (gate)
				lastActivity = Stopwatch.GetTimestamp();
		}

		/// <summary>How long the main thread has had nothing to do (zero while it works or has work queued).</summary>
		public TimeSpan IdleFor
		{
			get
			{
				lock (gate)
				{
					if (busy || queue.Count > 0)
						return TimeSpan.Zero;
					return TimeSpan.FromSeconds((Stopwatch.GetTimestamp() - lastActivity) / (double)Stopwatch.Frequency);
				}
			}
		}

		void Loop()
		{
			SetSynchronizationContext(this);
			while (true)
			{
				(SendOrPostCallback Callback, object State) item;
				lock (gate)
				{
					while (queue.Count == 0)
						Monitor.Wait(gate);
					item = queue.Dequeue();
					busy = true;
				}
				try
				{
					item.Callback(item.State);
				}
				catch (Exception e)
				{
					crash(e);
				}
				try
				{
					afterWork();
				}
				catch (Exception e)
				{
					crash(e);
				}
				lock (gate)
				{
					busy = false;
					lastActivity = Stopwatch.GetTimestamp();
				}
			}
		}
	}

	/// <summary>Counts the HTTP requests in flight (HttpClient's diagnostic events).</summary>
	sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
	{
		int inFlight;
		readonly Action touch;

		public HttpWatch(Action touch)
		{
			this.touch = touch;
			DiagnosticListener.AllListeners.Subscribe(this);
		}

		public int InFlight => Volatile.Read(ref inFlight);

		void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
		{
			if (listener.Name == "HttpHandlerDiagnosticListener")
				listener.Subscribe(this, (Predicate<string>)(_ => true));
		}

		void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
		{
			if (e.Key == "System.Net.Http.HttpRequestOut.Start")
				Interlocked.Increment(ref inFlight);
			else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
			{
				Interlocked.Decrement(ref inFlight);
				touch();
			}
		}

		void IObserver<DiagnosticListener>.OnCompleted() { }
		void IObserver<DiagnosticListener>.OnError(Exception error) { }
		void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
		void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }
	}
}
