using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Threading;

using Microsoft.CSharp;

using Draverix.SystemFrameworks.Threading;
using Xunit;

namespace Draverix.Tests.SystemFrameworks
{
	/// <summary>
	/// J35: the thread pool on its completion port and the named events and semaphores (kernel32,
	/// stubs/kernel32 under Mono), the generic queue, the per-thread context storage and the single
	/// application instance.
	/// </summary>
	public class ThreadingTests
	{
		/// <summary>
		/// A queue as its callers write one: it keeps what it processed, and on which thread.
		/// </summary>
		private sealed class CoadaNume : GenericQueue
		{
			public ArrayList Procesate = ArrayList.Synchronized(new ArrayList());
			public ManualResetEvent Gata = new ManualResetEvent(false);

			public CoadaNume()
				: base("CoadaNume", true)
			{
			}

			protected override void ProcessQueueItem(object item)
			{
				Procesate.Add(item + " " + Thread.CurrentThread.Name);
				if ((string) item == "ultimul")
				{
					Gata.Set();
				}
			}
		}

		[Fact]
		public void WorkRunsOnThePoolAndTheQueueAndTheKernelObjectsBlockAndRelease()
		{
			string name = Guid.NewGuid().ToString();
			Draverix.SystemFrameworks.Threading.Semaphore semaphore = new Draverix.SystemFrameworks.Threading.Semaphore(0, 10, "semafor " + name);
			NamedManualResetEvent gata = new NamedManualResetEvent(false, "gata " + name);
			NamedManualResetEvent acelasi = new NamedManualResetEvent(false, "gata " + name);
			SimpleThreadPool pool = new SimpleThreadPool("J35", true, 2, 1, 0);
			ArrayList threads = ArrayList.Synchronized(new ArrayList());
			for (int i = 0; i < 3; i++)
			{
				pool.Enqueue(delegate(object state)
				{
					threads.Add(Thread.CurrentThread.Name);
					semaphore.Unlock();
				}, i);
			}
			Assert.True(semaphore.Lock(5000) && semaphore.Lock(5000) && semaphore.Lock(5000));
			Assert.False(semaphore.Lock(100));
			Assert.Contains("Q(1,2) - J35", (string) threads[2]);

			pool.Enqueue(delegate(object state)
			{
				Thread.Sleep(100);
				acelasi.Set();
			});
			Assert.False(gata.WaitOne(0));
			Assert.True(gata.WaitOne(5000));
			gata.Reset();
			Assert.False(acelasi.WaitOne(50));
			pool.Dispose();
			Assert.Throws<ObjectDisposedException>(delegate { pool.Enqueue(delegate(object state) { }); });
			gata.Close();
			acelasi.Close();
			semaphore.Dispose();

			CoadaNume coada = new CoadaNume();
			coada.Enqueue("primul");
			coada.Enqueue("al doilea");
			coada.Enqueue("ultimul");
			Assert.True(coada.Gata.WaitOne(5000));
			coada.Kill();
			Assert.Equal(new object[] { "primul CoadaNume - 0", "al doilea CoadaNume - 0", "ultimul CoadaNume - 0" }, coada.Procesate.ToArray());

			ContextStorageFactory.GetContext(ContextStorageFactory.ContextType.Thread).Set("Tranzactie", 7);
			object onOtherThread = "nimic";
			Thread other = new Thread(delegate() { onOtherThread = ContextStorageFactory.GetContext(ContextStorageFactory.ContextType.Thread).Get("Tranzactie"); });
			other.Start();
			other.Join();
			Assert.Null(onOtherThread);
			Assert.Equal(7, ContextStorageFactory.GetContext(ContextStorageFactory.ContextType.Thread).Get("Tranzactie"));
			IMethodCallMessage call = new MethodCall(new Header[] {
				new Header("__TypeName", typeof(ThreadingTests).AssemblyQualifiedName),
				new Header("__MethodName", "WorkRunsOnThePoolAndTheQueueAndTheKernelObjectsBlockAndRelease"),
				new Header("__MethodSignature", Type.EmptyTypes),
				new Header("__Args", new object[0]) });
			ThreadLocalContextStorage.CheckThreadContext(call, null);
			Assert.False(ContextStorageFactory.GetContext(ContextStorageFactory.ContextType.Thread).ContainsKey("Tranzactie"));
		}

		/// <summary>
		/// A pool whose threads above the minimum retire after 300 ms idle.
		/// </summary>
		private sealed class PoolScurt : SimpleThreadPool
		{
			public PoolScurt()
				: base("J35 scurt", true, 2, 1, 0)
			{
				millisecondsKeepAlive = 300;
			}
		}

		/// <summary>
		/// Fault: a timed-out wait was taken for Dispose, so both threads left uncounted and later work
		/// never ran.
		/// </summary>
		[Fact]
		public void APoolThatGrewStillRunsWorkAfterItsKeepAlive()
		{
			SimpleThreadPool pool = new PoolScurt();
			ManualResetEvent inceput = new ManualResetEvent(false);
			ManualResetEvent liber = new ManualResetEvent(false);
			ManualResetEvent gata = new ManualResetEvent(false);
			pool.Enqueue(delegate(object state) { inceput.Set(); liber.WaitOne(); });
			Assert.True(inceput.WaitOne(5000));
			// the first thread is busy, so this one runs on a second thread
			pool.Enqueue(delegate(object state) { liber.Set(); });
			Thread.Sleep(1500);
			pool.Enqueue(delegate(object state) { gata.Set(); });
			Assert.True(gata.WaitOne(5000));
			pool.Dispose();
		}

		/// <summary>
		/// Fault: Kill dropped the items still waiting. The lock holds the queue thread in its first
		/// item until Kill has run.
		/// </summary>
		[Fact]
		public void KillProcessesTheItemsAlreadyEnqueued()
		{
			CoadaNume coada = new CoadaNume();
			lock (coada.Procesate.SyncRoot)
			{
				coada.Enqueue("primul");
				coada.Enqueue("al doilea");
				coada.Enqueue("ultimul");
				coada.Kill();
			}
			Assert.True(coada.Gata.WaitOne(5000));
			Assert.Equal(new object[] { "primul CoadaNume - 0", "al doilea CoadaNume - 0", "ultimul CoadaNume - 0" }, coada.Procesate.ToArray());
		}

		/// <summary>
		/// Two processes of a program that calls Setup: the second ends at once while the first runs,
		/// and a later one runs once the first has ended.
		/// </summary>
		[Fact]
		public void ASecondInstanceIsRefused()
		{
			string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(directory);
			string library = typeof(SingleApplicationInstance).Assembly.Location;
			File.Copy(library, Path.Combine(directory, Path.GetFileName(library)));
			CompilerParameters parameters = new CompilerParameters(new string[] { library });
			parameters.GenerateExecutable = true;
			parameters.OutputAssembly = Path.Combine(directory, "Instanta.exe");
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
				"class Instanta { static void Main(string[] args) { Draverix.SystemFrameworks.Threading.SingleApplicationInstance.Setup(args[0]);"
				+ " System.Console.WriteLine(\"pornit\"); System.Console.ReadLine(); } }");
			Assert.Empty(results.Errors);

			string name = "Draverix " + Guid.NewGuid().ToString();
			Process first = Start(parameters.OutputAssembly, name);
			Assert.Equal("pornit", first.StandardOutput.ReadLine());
			Process second = Start(parameters.OutputAssembly, name);
			Assert.True(second.WaitForExit(30000));
			Assert.Equal("", second.StandardOutput.ReadToEnd());
			first.StandardInput.Close();
			Assert.True(first.WaitForExit(30000));
			Process third = Start(parameters.OutputAssembly, name);
			Assert.Equal("pornit", third.StandardOutput.ReadLine());
			third.StandardInput.Close();
			Assert.True(third.WaitForExit(30000));
			Directory.Delete(directory, true);
			File.Delete(Path.Combine(Path.GetTempPath(), name + ".lock"));
		}

		private static Process Start(string program, string name)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + program + "\" \"" + name + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			return Process.Start(start);
		}
	}
}
