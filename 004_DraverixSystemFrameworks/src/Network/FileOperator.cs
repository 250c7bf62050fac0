/*
 * Moves a file's bytes across an already connected socket in one direction. ExecuteDownload sends
 * a receive command for the file name and date, then writes everything the peer sends into the
 * stream until the peer closes its side. ExecuteUpload reads the stream in chunks with
 * asynchronous reads, and each chunk is sent from the read callback. A ManualResetEvent makes the
 * upload loop wait for one chunk before asking for the next. Both methods close the socket once
 * the transfer ends.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace Draverix.SystemFrameworks.Network
{
    public class FileOperator
    {
        private FileStream stream;
        private Socket socket;
        private static int SIZE_BUFFER = 1024;
        private string fileName;
        private DateTime date;
        // ManualResetEvent instances signal completion.
        private ManualResetEvent allDone = new ManualResetEvent(false);

        internal FileOperator(FileStream stream, Socket socket, string fileName, DateTime date)
        {
            this.stream = stream;
            this.socket = socket;
            this.fileName = fileName;
            this.date = date;
        }

        internal string ExecuteDownload()
        {
            byte[] buffer = new byte[SIZE_BUFFER]; 
            byte[] cmdByteArray;
            int sendBytes, readBytes;

            try
            {
                Trace.WriteLine("Socket connected to {0}", socket.RemoteEndPoint.ToString()); 
                cmdByteArray = Util.CreateReceiveFileCommmand(fileName, date);
                sendBytes = socket.Send(cmdByteArray);

                readBytes = 0;

                // Receive returns 0 only once the peer has shut down sending, which ends the file.
                // A 2500-byte reply may arrive as 1024, 1024 and 452 bytes, though any read may
                // return fewer.
                while ((readBytes = socket.Receive(buffer, 0, SIZE_BUFFER, SocketFlags.None)) != 0)
                {
                    stream.Write(buffer, 0, readBytes);
                }

                socket.Shutdown(SocketShutdown.Both);
                socket.Close();

                Trace.WriteLine("File received ");
            }
            catch (ArgumentNullException ae)
            {
                Trace.WriteLine("ArgumentNullException : {0}", ae.ToString());
                throw ;
            }
            catch (SocketException se)
            {
                Trace.WriteLine("SocketException : {0}", se.ToString());
                throw;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Unexpected exception : {0}", e.ToString());
                throw;
            }

            byte[] err = Encoding.ASCII.GetBytes(Constants.FILE_NOT_FOUND_ERROR);

            if (stream.Length == err.Length)
            {
                return null;
            }
            else

                return null;
        }
            
        internal string ExecuteUpload()
        {
            ReadFileStateObject readFileSO;
            Stream streamFN = stream;

            try
            {
                readFileSO = new ReadFileStateObject();
                readFileSO.fileLength = stream.Length;
                readFileSO.fileStream =  stream;
                readFileSO.bytesReaded = 0;
                readFileSO.clientSocket = socket;

                do
                {
                    // The event is reset before each read so that WaitOne blocks until the
                    // callback for this particular read has sent its chunk.
                    allDone.Reset();
                    stream.BeginRead(readFileSO.buffer, 0, ReadFileStateObject.BufferSize, new AsyncCallback(ReadFileCallback), readFileSO);
                    allDone.WaitOne();
                    // An error caught in the callback is rethrown here, on the uploading thread,
                    // which ends the loop.
                    if (readFileSO.error != null)
                        throw readFileSO.error;
                } while (readFileSO.bytesReaded != 0);

                Console.WriteLine("File sent !");
                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
            }
            finally
            {
                // The stream is disposed on success and on failure alike.
                if (streamFN != null) streamFN.Dispose();
            }

            return null;
        }

        private void ReadFileCallback(IAsyncResult ar)
        {
            ReadFileStateObject readFileSO = (ReadFileStateObject)ar.AsyncState;
            Stream fs = readFileSO.fileStream;

            try
            {
                readFileSO.bytesReaded = fs.EndRead(ar);

                if (readFileSO.bytesReaded != 0)
                {
                    readFileSO.clientSocket.Send(readFileSO.buffer, (int)readFileSO.bytesReaded, SocketFlags.None);
                }
            }
            catch (Exception e)
            {
                // e.g. the client left: the uploading thread raises it
                readFileSO.error = e;
            }

            // This runs after the catch, so the waiting thread is released even when the read or
            // the send failed.
            allDone.Set();
        }
    }
}
