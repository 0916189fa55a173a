/*
 * Sends an HTTP POST to a device and blocks the caller until the asynchronous request finishes, is
 * canceled, times out or fails. Each call gets its own helper instance that holds the request
 * state. SendHttpPost fills that state, starts the request-stream or response callback, and waits
 * on the finished event that the callbacks set. A periodic timer compares the last activity tick
 * with the current idle limit and aborts a stalled request. A 401 reply prompts for credentials
 * through a dialog, caches the password by hardware address and retries the whole request. The two
 * multipart wrappers build the body framing around the caller's stream and report success only for
 * 200 OK.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.IO;
using Lormerio.Platforms;
using Lormerio.Common;

namespace XNetLib
{
    class HttpHelper
    {
        /// <summary>
        /// Passwords shared by all calls, keyed by the device's hardware address; written after
        /// each credential prompt and read whenever a device has no password.
        /// </summary>
        private static Dictionary<string, string> ms_pwCache = new Dictionary<string, string>();
        #region Fields

        private HttpWebRequest httpRequest;
        private Device device;

        private byte[] requestPrefix;
        private Stream requestStream;
        /// <summary>
        /// Byte count the request stream is taken to supply; it picks the large-upload settings and
        /// feeds both ContentLength and the progress total.
        /// </summary>
        private int streamSize;
        private byte[] requestSuffix;

        private ProgressEventHandler uploadProgress;
        private bool waitResponse;

        private string responseText;
        private HttpStatusCode statusCode;
        private Exception caughtException;
        /// <summary>
        /// Set only after SendPost has closed the upload stream; decides whether a timeout without
        /// waitResponse still counts as success.
        /// </summary>
        private bool requestSent;
        /// <summary>
        /// Set by Abort; callbacks then drop their exceptions, since those come from the abort
        /// itself.
        /// </summary>
        private bool aborted;
        private bool canceled;
        private bool timeout;
        /// <summary>
        /// Idle limit the timer checks: 10 s by default, 120 s for uploads above 10000 bytes, and 1
        /// s once a non-waiting upload has been sent.
        /// </summary>
        private int currentTimeoutMS;
        /// <summary>
        /// Environment.TickCount at the latest progress; each write, read and callback step
        /// refreshes it to hold off the timer.
        /// </summary>
        private int lastActivityTicks;
        /// <summary>
        /// Signaled by a callback when the attempt ends, releasing the wait in SendHttpPost; reset
        /// at the start of each retry.
        /// </summary>
        private ManualResetEvent finished = new ManualResetEvent(false);
        private Timer timer;

        /// <summary>
        /// Static and shared by all helpers; ShowPasswordDialog sets it when the user chooses
        /// Ignore and clears it on OK.
        /// </summary>
        public static bool skipped = false;

        private const int defaultTimeoutMS = 10000;

        #endregion

        #region Public Methods

        /// <summary>
        /// Performs the POST and returns its status, retrying after each 401 prompt until the
        /// request completes, the user skips or an exception is thrown. With waitResponse false, a
        /// WebException yields Accepted with a null response text, and a timeout after the body was
        /// fully sent yields OK.
        /// </summary>
        public static HttpStatusCode SendHttpPost(
            Device device,
            string requestUrl,
            string contentType,
            byte[] requestPrefix,
            Stream requestStream,
            int streamSize,
            byte[] requestSuffix,
            ProgressEventHandler uploadProgress,
            System.Action<CancelEventHandler> attachOnCancel,
            bool waitResponse,
            out string responseText)
        {
            HttpHelper helper = new HttpHelper();

            helper.device = device;
            helper.requestPrefix = requestPrefix;
            helper.requestStream = requestStream;
            helper.streamSize = streamSize;
            helper.requestSuffix = requestSuffix;
            helper.uploadProgress = uploadProgress;
            helper.waitResponse = waitResponse;
            helper.currentTimeoutMS = defaultTimeoutMS;

            // Hands OnCancel to the caller's cancel source so a cancel can abort the running
            // request.
            if (attachOnCancel != null)
            {
                attachOnCancel(helper.OnCancel);
            }

            while (true)
            {
                // Each pass is a fresh attempt, so the wait handle and every result flag go back
                // to their initial values.
                helper.finished.Reset();

                helper.responseText = null;
                helper.caughtException = null;
                helper.aborted = false;
                helper.canceled = false;
                helper.timeout = false;
                helper.requestSent = false;

                // A missing password is taken from the cache first; the user is prompted only when
                // none is cached for this hardware address.
                if (device.Password == null)
                {
                    string pw;
                    ms_pwCache.TryGetValue(device.HardwareAddress, out pw);
                    device.Password = pw;
                    if (device.Password == null)
                    {
                        ShowPasswordDialog(device, "Enter Gateway Credentials");
                        // Ignore in the dialog ends the call without sending anything, returning
                        // Unauthorized with a fixed text instead of throwing.
                        if (skipped)
                        {
                            responseText = "User Skipped device";
                            return HttpStatusCode.Unauthorized;
                        }
                        ms_pwCache[device.HardwareAddress] = device.Password;
                    }

                }
                try
                {
                    // Uploads over 10000 bytes first make a synchronous GET to the device root
                    // with the same credentials and PreAuthenticate, closing its response at once.
                    // A 401 from this GET reaches the WebException handler below and triggers a
                    // prompt.
                    if (streamSize > 10000)
                    {
                        helper.lastActivityTicks = Environment.TickCount;
                        string url = string.Format(@"http://{0}/", device.Address.ToString());
                        helper.httpRequest = (HttpWebRequest)WebRequest.Create(url);
                        helper.httpRequest.Credentials = new NetworkCredential(device.UserName, device.Password);
                        helper.httpRequest.UserAgent = "Test";
                        helper.httpRequest.Method = "GET";
                        helper.httpRequest.Timeout = defaultTimeoutMS;
                        helper.httpRequest.Headers["Accept-Encoding"] = "gzip";
                        helper.httpRequest.PreAuthenticate = true;
                        ((HttpWebResponse)helper.httpRequest.GetResponse()).Close();
                        helper.httpRequest = null;
                    }
                    helper.httpRequest = (HttpWebRequest)WebRequest.Create(requestUrl);

                    // When no reply is wanted, the connect and read/write timeouts are both capped
                    // at 10 s; the size check below can lift the connect timeout again.
                    if (!waitResponse)
                    {
                        helper.httpRequest.ReadWriteTimeout = defaultTimeoutMS;
                        helper.httpRequest.Timeout = defaultTimeoutMS;
                    }

                    // Bodies over 1000 bytes get an infinite request Timeout (-1).
                    if (streamSize > 1000)
                    {
                        helper.httpRequest.Timeout = -1;
                    }

                    helper.httpRequest.Method = "POST";

                    //This is per RFC 2616 Section 14.1
                    helper.httpRequest.Accept = "*/*\r\n";

                    helper.httpRequest.Credentials = new NetworkCredential(device.UserName, device.Password);

                    if (contentType != null)
                    {
                        helper.httpRequest.ContentType = contentType;
                    }

                    helper.lastActivityTicks = Environment.TickCount;

                    // The timer starts before the request is issued, so a connection that never
                    // completes is also caught.
                    helper.StartTimer();

                    // A body is sent whenever a prefix or a stream exists; otherwise the request
                    // goes straight to reading the response.
                    if (requestPrefix != null || requestStream != null)
                    {
                        if (streamSize > 10000)
                        {
                            // Large uploads are written unbuffered and may stay idle for up to 120
                            // s before the timer aborts them.
                            helper.httpRequest.AllowWriteStreamBuffering = false;

                            helper.currentTimeoutMS = 120 * 1000;

                            helper.httpRequest.PreAuthenticate = true;
                        }

                        // The length covers all three parts, with streamSize taken as the exact
                        // stream length; a 120-byte prefix, a 50000-byte stream and a 30-byte
                        // suffix give 50150.
                        helper.httpRequest.ContentLength = (requestPrefix != null ? requestPrefix.Length : 0) + streamSize + (requestSuffix != null ? requestSuffix.Length : 0);

                        helper.lastActivityTicks = Environment.TickCount;

                        helper.httpRequest.BeginGetRequestStream(helper.GetRequestStreamCallback, helper.httpRequest);
                    }
                    else
                    {
                        helper.lastActivityTicks = Environment.TickCount;

                        helper.httpRequest.BeginGetResponse(helper.GetResponseCallback, helper.httpRequest);
                    }

                    // Blocks until a callback signals finished; a cancel or timeout gets here
                    // through Abort, which makes the pending callback fail and signal.
                    helper.finished.WaitOne();

                    if (helper.canceled)
                    {
                        throw new Exception("SendHttpPost: Canceled by user");
                    }

                    // A timeout is a failure if a reply was expected or the body never fully went
                    // out; otherwise the upload counts as delivered and is reported as OK.
                    if (helper.timeout)
                    {
                        if ((helper.waitResponse || !helper.requestSent))
                        {
                            throw new Exception("SendHttpPost: Timeout");
                        }
                        else
                        {
                            helper.caughtException = null;
                            helper.statusCode = HttpStatusCode.OK;
                        }
                    }

                    // Errors recorded by the callbacks are checked here. A 401 reply prompts for
                    // new credentials and restarts the loop; anything else is rethrown with the
                    // original as the inner exception.
                    if (helper.caughtException != null)
                    {
                        if (helper.caughtException is WebException && ((WebException)helper.caughtException).Response is HttpWebResponse && ((HttpWebResponse)((WebException)helper.caughtException).Response).StatusCode == HttpStatusCode.Unauthorized)
                        {
                            ((WebException)helper.caughtException).Response.Close();
                            ShowPasswordDialog(device, "Enter Gateway Credentials");
                            if (skipped)
                            {
                                responseText = "User Skipped device";
                                return HttpStatusCode.Unauthorized;
                            }
                            ms_pwCache[device.HardwareAddress] = device.Password;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Exception in SendHttpPost: " + helper.caughtException.Message, helper.caughtException);
                        }
                    }

                    responseText = helper.responseText;

                    return helper.statusCode;
                }
                catch (WebException we)
                {
                    if (we.Response is HttpWebResponse && ((HttpWebResponse)we.Response).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        we.Response.Close();
                        ShowPasswordDialog(device, "Enter Gateway Credentials");
                        if (skipped)
                        {
                            responseText = "User Skipped device";
                            return HttpStatusCode.Unauthorized;
                        }
                        ms_pwCache[device.HardwareAddress] = device.Password;
                        continue;
                    }

                    if (!waitResponse)
                    {
                        responseText = null;

                        return HttpStatusCode.Accepted;
                    }

                    throw we;
                }
                finally
                {
                    // Runs on every exit, including the continue for a retry, so each attempt ends
                    // with its timer disposed and no request left for Abort to act on.
                    helper.httpRequest = null;

                    helper.KillTimer();
                }
            }
        }

        #endregion

        #region Callbacks
        /// <summary>
        /// Runs once the upload stream is available: writes the body, then requests the response on
        /// the same request, chaining to GetResponseCallback. Any failure, including a user cancel
        /// raised in SendPost, ends the wait with the exception recorded.
        /// </summary>
        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                lastActivityTicks = Environment.TickCount;

                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;

                Stream postStream = request.EndGetRequestStream(asynchronousResult);

                SendPost(postStream);

                lastActivityTicks = Environment.TickCount;

                // When no reply is wanted, the idle limit drops to 1 s, so the next 5 s timer tick
                // aborts the wait for a response. That timeout then counts as success because
                // requestSent is already true.
                if (!waitResponse)
                {
                    currentTimeoutMS = 1000;
                }

                request.BeginGetResponse(GetResponseCallback, request);
            }
            catch (Exception ex)
            {
                // Exceptions after an abort are not recorded, because the cancel or timeout flag
                // already explains the outcome.
                if (!aborted)
                {
                    Lormerio.Windows.Forms.XToolResource.WriteToLogFile(string.Format("Error: exception in GetRequestStreamCallback: {0}", ex), false);
                    caughtException = ex;
                }
                finished.Set();
            }
        }

        /// <summary>
        /// Final step of each attempt that gets a reply: records the status and body, then releases
        /// SendHttpPost.
        /// </summary>
        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                lastActivityTicks = Environment.TickCount;
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

                ReadResponse(response);

                response.Close();

                finished.Set();
            }
            catch (Exception ex)
            {
                if (!aborted)
                {
                    Lormerio.Windows.Forms.XToolResource.WriteToLogFile(string.Format("Error: exception in GetResponseCallback: {0}", ex), false);
                    caughtException = ex;
                }
                finished.Set();
            }
        }

        /// <summary>
        /// The status code is stored before the body is read, so it is kept even if reading the
        /// body throws.
        /// </summary>
        private void ReadResponse(HttpWebResponse response)
        {
            statusCode = response.StatusCode;

            using (StreamReader streamRead = new StreamReader(response.GetResponseStream()))
            {
                lastActivityTicks = Environment.TickCount;
                System.Threading.Thread.Sleep(1000);
                responseText = streamRead.ReadToEnd();
            }
        }

        #endregion Callbacks

        #region Private Methods

        /// <summary>
        /// Writes prefix, stream and suffix in that order to match the ContentLength set earlier,
        /// then closes the request stream and marks the request as sent.
        /// </summary>
        private void SendPost(Stream postStream)
        {
            if (requestPrefix != null)
            {
                lastActivityTicks = Environment.TickCount;
                postStream.Write(requestPrefix, 0, requestPrefix.Length);
            }

            if (requestStream != null)
            {
                // Upload request body
                const int bufferSize = 65536;

                // Copies in 64 KiB chunks with a 100 ms pause after each; a 200000-byte stream
                // goes out as 65536, 65536, 65536 and 3392 bytes.
                byte[] buffer = new byte[bufferSize];
                int sentLength = 0;

                while (true)
                {
                    int bytesRead = requestStream.Read(buffer, 0, buffer.Length);

                    // Only a read of 0 bytes ends the loop; the loop does not stop at streamSize.
                    if (bytesRead < 1)
                    {
                        break;
                    }

                    lastActivityTicks = Environment.TickCount;
                    postStream.Write(buffer, 0, bytesRead);

                    sentLength += bytesRead;

                    System.Threading.Thread.Sleep(100);

                    if (uploadProgress != null)
                    {
                        // Reports the bytes sent so far against streamSize, with the device as
                        // sender.
                        ProgressEventArgs progressArgs = new ProgressEventArgs(sentLength, streamSize);
                        uploadProgress(device, progressArgs);

                        // If the user hit the cancel button, stop the upload
                        if (progressArgs.m_userCancelled)
                        {
                            // Raised inside GetRequestStreamCallback, which records it, so
                            // SendHttpPost rethrows it wrapped.
                            throw new Exception("Canceled by user");
                        }
                    }
                }
            }

            if (requestSuffix != null)
            {
                lastActivityTicks = Environment.TickCount;
                postStream.Write(requestSuffix, 0, requestSuffix.Length);
            }
            postStream.Close();

            requestSent = true;
        }

        #endregion Private Methods

        /// <summary>
        /// Uploads the stream as one multipart/form-data file part and returns true only on 200 OK;
        /// a skip, an Accepted result or any other status gives false.
        /// </summary>
        public static bool SendContentViaHTTP(
            Device device,
            string requestUrlPath,
            Stream ms,
            int streamSize,
            ProgressEventHandler uploadProgress,
            System.Action<CancelEventHandler> attachOnCancel,
            bool waitResponse,
                        string contentType,
                        string contentName,
                        string fileName,
            out string responseText)
        {
            // The boundary is 24 '=' characters followed by the current tick count in hex, so it
            // changes between calls.
            string boundaryString = "========================" + DateTime.Now.Ticks.ToString("x");

            // The part headers name the form field, file name and content type, and their closing
            // blank line comes just before the file bytes; the suffix closes the part and the
            // whole body.
            string beforeString = string.Format("\r\nContent-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n", contentName, fileName, contentType);

            byte[] before = System.Text.Encoding.GetEncoding("us-ascii").GetBytes("--" + boundaryString + beforeString);

            byte[] after = System.Text.Encoding.GetEncoding("us-ascii").GetBytes("\r\n--" + boundaryString + "--\r\n");


            if (SendHttpPost(device
                    , string.Format(@"http://{0}{1}", device.Address.ToString(), requestUrlPath)
                    , "multipart/form-data; boundary=" + boundaryString
                    , before
                    , ms
                    , streamSize
                    , after
                    , uploadProgress
                    , attachOnCancel
                    , waitResponse
                                        , out responseText) != HttpStatusCode.OK)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works like SendContentViaHTTP, but the caller supplies the text before the stream as
        /// parts, and the stream follows the last entry of partHeader directly.
        /// </summary>
        public static bool SendContentViaHTTP2(
            Device device,
            string requestUrlPath,
            Stream ms,
            int streamSize,
            ProgressEventHandler uploadProgress,
            System.Action<CancelEventHandler> attachOnCancel,
            bool waitResponse,
                        string[] partHeader,
            out string responseText)
        {
            string boundaryString = "------------------------" + DateTime.Now.Ticks.ToString("x");

            // Entries are joined by boundary lines: entries A and B with boundary b give --b,
            // CRLF, A, CRLF, --b, CRLF, B. So every entry but the last holds a whole part, and the
            // last supplies the stream's headers. An empty array leaves only --b and CRLF.
            string beforeString = string.Join(string.Format("\r\n--{0}\r\n",boundaryString),partHeader);

            byte[] before = System.Text.Encoding.GetEncoding("us-ascii").GetBytes("--" + boundaryString + "\r\n" + beforeString);

            byte[] after = System.Text.Encoding.GetEncoding("us-ascii").GetBytes("\r\n--" + boundaryString + "--\r\n");

            if (SendHttpPost(device
                    , string.Format(@"http://{0}{1}", device.Address.ToString(), requestUrlPath)
                    , "multipart/form-data; boundary=" + boundaryString
                    , before
                    , ms
                    , streamSize
                    , after
                    , uploadProgress
                    , attachOnCancel
                    , waitResponse
                                        , out responseText) != HttpStatusCode.OK)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets canceled before aborting, so SendHttpPost reports the end of the wait as a user
        /// cancel.
        /// </summary>
        public void OnCancel(object sender, CancelEventArgs e)
        {
            canceled = true;
            Abort();
        }

        /// <summary>
        /// Acts at most once per attempt and only while a request exists. Zeroing the timeouts and
        /// calling Abort makes any pending asynchronous call fail, so its callback signals
        /// finished. Each step swallows its own exception so the later steps still run.
        /// </summary>
        private void Abort()
        {
            if (httpRequest != null && !aborted)
            {
                aborted = true;

                try
                {
                    httpRequest.ReadWriteTimeout = 0;
                }
                catch
                {
                }
                try
                {
                    httpRequest.Timeout = 0;
                }
                catch
                {
                }
                try
                {
                    httpRequest.Abort();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs on each timer tick. The int tick subtraction stays correct across TickCount
        /// wraparound in the default unchecked context. With the 10 s limit, an idle request is
        /// aborted 10 to 15 s after its last activity.
        /// </summary>
        private void TimerProc(object state)
        {
            if (Environment.TickCount - lastActivityTicks > currentTimeoutMS)
            {
                if (!aborted)
                {
                    timeout = true;
                    Abort();
                }
            }
        }

        private void KillTimer()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Replaces any earlier timer with one that first fires after 5 s and then every 5 s.
        /// </summary>
        private void StartTimer()
        {
            KillTimer();

            int ms = 5000;

            timer = new Timer(TimerProc, null, ms, ms);
        }

        /// <summary>
        /// Shows the credential dialog modally over the main form, with the device's user name
        /// filled in. OK clears skipped, Ignore logs and sets it, and Cancel throws to stop the
        /// whole operation. Any other result leaves skipped unchanged.
        /// </summary>
        public static void ShowPasswordDialog(Device device, string title)
        {
            Lormerio.Windows.Forms.InstallPasswordDialogBox dlg = new Lormerio.Windows.Forms.InstallPasswordDialogBox(true, title, device);

            System.Windows.Forms.Form parent = Lormerio.Windows.Forms.Mediator.GetForm("FormMain");

            dlg.textBoxUsername.Text = device.UserName;
            System.Windows.Forms.DialogResult res = dlg.ShowDialog(parent);

            if (res == System.Windows.Forms.DialogResult.OK)
            {   //we presumably have a new username and password and need to retry to update
                skipped = false;
            }
            if (res == System.Windows.Forms.DialogResult.Cancel)
            {
                throw new Exception(EvletixResource.GetString("Exception", "UserCancelledUpgrade"));
            }
            if (res == System.Windows.Forms.DialogResult.Ignore)
            {
                Lormerio.Windows.Forms.XToolResource.WriteToLogFile("User skipped authentication", false);
                skipped = true;
            }
        }
    }
}
