using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;

namespace Draverix.SystemFrameworks.Threading
{
	/// <summary>
	/// The named mutex stays open in a static field for the life of the process. A second process
	/// that finds the name already taken exits.
	/// </summary>
	public sealed class SingleApplicationInstance
	{
		private static Mutex mutex;
		/// <summary>
		/// Under Mono a named mutex is seen only inside its process, so a lock on a file named after it
		/// tells the other processes.
		/// </summary>
		private static FileStream lockFile;

        private SingleApplicationInstance()
        {
        }

		public static void Setup(string uniqueName)
		{
            SingleApplicationInstance.Setup(uniqueName, null);
		}

        public static void Setup(string uniqueName, string message)
        {
            try
            {
                bool createdNew;
                // False means another process already created a mutex with
                // this name, and the mutex is not owned, so its existence alone is the signal.
                mutex = new System.Threading.Mutex(false, uniqueName, out createdNew);
                if (createdNew)
                {
                    lockFile = new FileStream(Path.Combine(Path.GetTempPath(), uniqueName + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                    try
                    {
                        lockFile.Lock(0, 1);
                    }
                    catch (IOException)
                    {
                        createdNew = false;
                    }
                }

                if (createdNew == false)
                {
                    Close();
                    if(message != null )
                    {
                        MessageBox.Show(message, "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    // Exit code 0: the second copy quits without an error.
                    Environment.Exit(0);
                }

            }
            catch
            {
                Close();
                throw;
            }
        }

		/// <summary>
		/// Once every process has closed its handle the named mutex is gone, and a new instance can
		/// start.
		/// </summary>
		public static void Close()
		{
			mutex.Close();
			if (lockFile != null)
			{
				lockFile.Close();
				lockFile = null;
			}
		}
	}
}
