using System;
using System.Net;
using System.IO;
using System.IO.IsolatedStorage;

namespace traffic4all.DebugCode
{
    /// <summary>
    /// Uploads one isolated-storage file per call to the server by HTTP POST. It also holds static
    /// isolated-storage file helpers.
    /// </summary>
    public class DummyWebSender 
    {
        // The URL of the web webCounterService
        public static readonly string URL = "http://203.0.113.10:8080/";
        
        // The Handler name on the server that accepts file uploads
        public static readonly string ACTION = "FileReceiver/ReceiverServlet?filename=";
        /// <summary>
        /// Static, so all instances share it and only one upload runs at a time app-wide. It is
        /// cleared on open failure, on write failure, or when the write stream closes.
        /// </summary>
        public static bool SendInProgress = false;

        private WebClient client;
        System.Net.OpenWriteCompletedEventHandler writeCompleted;
        System.Net.WriteStreamClosedEventHandler writeStreamClosed;

        string fileToSend;


        public DummyWebSender()
        {
            // Kept in fields so each send can attach these handlers and later detach them.
            writeCompleted = new System.Net.OpenWriteCompletedEventHandler(this.client_OpenWriteCompleted);
            writeStreamClosed = new System.Net.WriteStreamClosedEventHandler(this.client_WriteStreamClosed);
            client = new WebClient();
        }

        /// <summary>
        /// Returns false if a send is already running or starting it threw. True only means the
        /// request was started, not that the upload succeeded.
        /// </summary>
        public Boolean SendLogs(String file)
        {
            if (SendInProgress == true)
                return false;

            fileToSend = file;
            try
            {
                // Open a write stream to the server. When the write stream is opened, we will know it succeeded and can write the chunk to the stream
                // and close it
                client.OpenWriteCompleted += writeCompleted;
                
                // Format "s" gives the sortable local time yyyy-MM-ddTHH:mm:ss, with no time-zone
                // offset.
                String phoneTime = DateTime.Now.ToString ("s");
                String appVer = "0.1";
                
                // The name sent to the server is the time, the version and the file name, joined
                // by underscores.
                String toSend = phoneTime+"_"+ appVer + "_"+ fileToSend;
                // Connect to the server
                client.OpenWriteAsync(new Uri(URL + ACTION + toSend), "POST");
                SendInProgress = true;
            }
            catch (Exception e)
            {
                MnLogger.Instance.Log("ERROR: DummyWebSender: SendLogs exception" 
                    , MnLogger.Level.LEVEL_ALL);

                return false;
            }
            return true;
        }

        // If the open write was not successful, stop, otherwise when the write stream has been acquired...
        //  1.    Read the file bytes and write to the server’s input stream
        //  2.    Close the stream
        void client_OpenWriteCompleted(object sender, OpenWriteCompletedEventArgs e)
        {
            // Detach and clear the flag so a later SendLogs call can start a new upload.
            if (e.Error!=null)
            {
                client.OpenWriteCompleted -= writeCompleted;
                SendInProgress = false;
                return;
            }
            try
            {
                Stream writeStream = e.Result;
                // If the file does not exist, nothing is written and the POST body is empty.
                WriteFileToStream(writeStream);

                // Closing the stream sends the file and waits for the reply; then the sending ends
                writeStream.Close();
                writeStreamClosed(client, null);
            }
            catch (Exception)
            {
                MnLogger.Instance.Log("ERROR: DummyWebSender: client_OpenWriteCompleted: exception"
                    , MnLogger.Level.LEVEL_ALL);
                client.OpenWriteCompleted -= writeCompleted;
                SendInProgress = false;

            }
        }
        // When the write stream is closed, the sending ends
        void client_WriteStreamClosed(object sender, WriteStreamClosedEventArgs e)
        {
            // Ends the send and detaches the open handler, leaving the client ready for another
            // upload.
            SendInProgress = false;
            client.OpenWriteCompleted -= writeCompleted;

        }
        // This code reads all the data from the file you wrote to and write it to the stream, which will be read at server
        private void WriteFileToStream(Stream postStream)
        {
            using (var input =  OpenRead(fileToSend))
            {
                if (input == null)
                    return;
                
                // Copies in 2048-byte chunks. For example, a 5000-byte file is written as 2048 +
                // 2048 + 904 bytes.
                var bytes = new byte[2048];
                while (true)
                {
                    int read = input.Read(bytes, 0, bytes.Length);
                    if (read == 0)
                        break;

                    postStream.Write(bytes, 0, read);
                }
            }
        }

        /// <summary>
        /// Returns 0 both for a missing file and for an empty one.
        /// </summary>
        public static long GetFileSize(String isolatedStorageFile)
        {
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            if (!storage.FileExists(isolatedStorageFile))
                return 0;

            using (var stream = storage.OpenFile(isolatedStorageFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (stream != null)
                    return stream.Length;
            }
            return 0;
        }

        // path used for application settings and driving sessions files
        public static string ApplicationSettingsPath { get { return "__ApplicationSettings"; } }

        public static Stream OpenRead(string isolatedStorageFile)
        {
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            if (storage.FileExists(isolatedStorageFile))
            {
                // FileShare.ReadWrite lets a file that is still open for writing elsewhere be
                // read.
                return storage.OpenFile(isolatedStorageFile,
                                        FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// append=false creates the file or truncates it. append=true adds to the end and creates
        /// the file if it is absent.
        /// </summary>
        public static Stream OpenWrite(string isolatedStorageFile, Boolean append = false)
        {
            var storage = IsolatedStorageFile.GetUserStoreForApplication();

            return storage.OpenFile(isolatedStorageFile,
                                    append ? FileMode.Append : FileMode.Create,
                                    FileAccess.Write, FileShare.Read);
        }

        /// <summary>
        /// Returns null for a missing file, which is distinct from "" for an empty file.
        /// </summary>
        public static String ReadAll(String isolatedStorageFile)
        {
            using (var stream = DummyWebSender.OpenRead(isolatedStorageFile))
            {
                if (stream == null)
                    return null;

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

    public static void WriteAll(String isolatedStorageFile, String data)
        {
            // null removes the file, so ReadAll then answers null; a missing file is left alone.
            if (data == null)
            {
                var storage = IsolatedStorageFile.GetUserStoreForApplication();
                if (storage.FileExists(isolatedStorageFile))
                    storage.DeleteFile(isolatedStorageFile);
                return;
            }

            // FileMode.Create overwrites any existing content.
            using (var stream = DummyWebSender.OpenWrite(isolatedStorageFile, false))
            {
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(data);
                }
            }
        }

    }

}
