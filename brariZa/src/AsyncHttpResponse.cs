/*
 * Sends HTTP GET or POST requests either blocking, through GetResponse, or in the background,
 * through the CallAsyncronous overloads, which all lead into the five-argument version. The
 * background path runs CallAsyncronous, then AsyncRequest when a body must be uploaded, then
 * AsyncResponse. On success and on failure it hands the single shared result object o to Response
 * handlers. The body reaches AsyncRequest through the postdata field, and Processing reports the
 * resource_busy flag that each step sets. GetResponse instead returns a fresh result object and
 * raises no event.
 */
namespace brariZa 
{
	using System;
	using System.IO;
	using System.Net;
	using System.Text;
	using System.Threading;

	public class AsyncHttpResponse 
	{
		public enum Method 
		{
			Get,
			Post
		}
		/// <summary>
		/// Every CallAsyncronous run overwrites fields of this one instance, and the same instance
		/// is passed to every Response handler.
		/// </summary>
		private AsyncHttpResponseObject o = new AsyncHttpResponseObject();
		private string postdata;
		private bool resource_busy = false;
		private AsyncResponseEventHandler EventAsyncResponse;

		public AsyncHttpResponse() {}

		public AsyncHttpResponseObject AsyncHttpResponseDataObject 
		{
			get { return o; }
			set { o = value; }
		}

		public bool Processing 
		{
			get { return resource_busy; }
		}

		public event AsyncResponseEventHandler Response 
		{
			add { EventAsyncResponse += value; }
			remove { EventAsyncResponse -= value; }
		}

		public void CallAsyncronous(string url, Method method)
		{
			// A one-element array holding an empty string adds no header, because empty entries
			// are skipped when headers are copied.
			this.CallAsyncronous(url, new string[]{""}, null, method, 0);
		}
		public void CallAsyncronous(string url, Method method, int delay)
		{
			this.CallAsyncronous(url, new string[]{""}, null, method, delay);
		}

		public void CallAsyncronous(string url, string header, Method method)
		{
			this.CallAsyncronous(url, new string[]{header}, null, method, 0);
		}

		public void CallAsyncronous(string url, string[] headers, string postdata, Method method)
		{
			this.CallAsyncronous(url, headers, postdata, method, 0);
		}


		public AsyncHttpResponseObject GetResponse(string url, string[] headers, Method method)
		{
			return this.GetResponse(url, headers, "", method);
		}

		public AsyncHttpResponseObject GetResponse(string url, string header, Method method)
		{
			return this.GetResponse(url, new string[]{header}, "", method);
		}

		public AsyncHttpResponseObject GetResponse(string url, string header, string postdata, Method method)
		{
			return this.GetResponse(url, new string[]{header}, postdata, method);
		}

		/// <summary>
		/// Blocking request in which the caller waits for the whole body. Exceptions from Create,
		/// the upload or GetResponse are not caught here and reach the caller.
		/// </summary>
		public AsyncHttpResponseObject GetResponse(string url, string[] headers, string postdata, Method method)
		{
			resource_busy = true;

			// ServicePointManager settings are static, so this certificate policy and the disabled
			// 100-Continue handshake apply to every later request in the process. A POST therefore
			// sends its body without first waiting for a 100 reply.
			ServicePointManager.CertificatePolicy = new AsyncHttpResponseObject.TrustAllCertificatePolicy();
            ServicePointManager.Expect100Continue = false;

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = method.ToString().ToUpper();
			request.ContentType = "application/x-www-form-urlencoded";
			request.ProtocolVersion = HttpVersion.Version10;
			request.Timeout = 125000;
			request.ReadWriteTimeout = 115000;
			request.AllowWriteStreamBuffering = true;

			if (headers != null) 
			{
				// Each entry goes to Headers.Add(string), which expects a "Name: value" line.
				foreach (string h in headers)
					if (!String.IsNullOrEmpty(h))
						request.Headers.Add(h);
			}

			AsyncHttpResponseObject result = new AsyncHttpResponseObject();
			HttpWebResponse webResponse = null;

			// A Post with null or empty postdata sends no body and takes the same path as a Get.
			// ContentLength is the UTF-8 byte count, so it matches the bytes written below.
			if (method == Method.Post && !String.IsNullOrEmpty(postdata)) 
			{
				request.ContentLength = Encoding.UTF8.GetByteCount(postdata);
				this.postdata = postdata;

				Stream uploadStream = request.GetRequestStream();
				Byte[] data = System.Text.Encoding.UTF8.GetBytes(this.postdata);
				uploadStream.Write(data, 0, data.Length);
				uploadStream.Close();

				webResponse = (HttpWebResponse)request.GetResponse();
			}
			else
			{
				webResponse = (HttpWebResponse)request.GetResponse();
			}

			if (webResponse != null) 
			{
				Byte[] buffer = new Byte[5000];
				Byte[] bytes;

				using (MemoryStream memoryStream = new MemoryStream())
				{
					int bytesRead = 0;
					// Copies the body in chunks of up to 5000 bytes until Read returns 0. A
					// 12,000-byte body read in full chunks takes reads of 5000, 5000, 2000 and a
					// final 0.
					do 
					{
						bytesRead = webResponse.GetResponseStream().Read(buffer, 0, buffer.Length);
						memoryStream.Write(buffer, 0, bytesRead);
					} while (bytesRead != 0);
					
					bytes = memoryStream.ToArray();
				}
				// The response and its stream give their connection back.
				webResponse.Close();
				
				result.Bytes = bytes;
				result.Url = url;
			}

			resource_busy = false;
			return result;
		}
	
		/// <summary>
		/// Errors raised before the request is handed off, including a URL that is not absolute,
		/// are caught here. They are reported through Response on the calling thread with Error -1
		/// and the exception message.
		/// </summary>
		public void CallAsyncronous(string url, string[] headers, string postdata, Method method, int delay)
		{
			resource_busy = true;
			HttpWebRequest request = null;
			try
			{
				ServicePointManager.CertificatePolicy = new AsyncHttpResponseObject.TrustAllCertificatePolicy();
				ServicePointManager.Expect100Continue = false;

				Uri uri;
				// A URL that is not absolute fails like any other request: Response is raised with
				// the error.
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
					throw new UriFormatException(url);
				request = (HttpWebRequest)WebRequest.Create(uri);
				
				// Ticks are 100 ns, so dividing by 10000 gives milliseconds. With delay 500 the
				// loop runs about 50 times, and with delay 0 it does not run at all.
				long tick = DateTime.Now.Ticks / 10000;
				while( ((DateTime.Now.Ticks / 10000)) < (tick + (long)delay)) 
				{
					// handle other task while our task is being suspended!, must call.
					System.Windows.Forms.Application.DoEvents();
					Thread.Sleep(10);
				}

				request.Method = method.ToString().ToUpper();
				request.ContentType = "application/x-www-form-urlencoded";
				request.ProtocolVersion = HttpVersion.Version10;
				request.Timeout = 125000;
				request.ReadWriteTimeout = 115000;
				request.AllowWriteStreamBuffering = true;

				o.Url = url;

				if (headers != null) 
				{
					foreach (string h in headers)
						if (!String.IsNullOrEmpty(h))
							request.Headers.Add(h);
				}
 
				if (method == Method.Post && !String.IsNullOrEmpty(postdata)) 
				{
					request.ContentLength = Encoding.UTF8.GetByteCount(postdata);
					// Stored because AsyncRequest reads the body from this field; a new call
					// before the upload starts replaces it.
					this.postdata = postdata;
					request.BeginGetRequestStream(new AsyncCallback(AsyncRequest), request);
				} 
				else 
				{
					request.BeginGetResponse(new AsyncCallback(AsyncResponse), request);
				}
				
				o.Url = url;
			}
			catch (Exception e) 
			{
				o.Error = -1;
				o.ErrorString = e.Message;
				resource_busy = false;

				if (request != null) request.Abort();

				if (EventAsyncResponse != null)
					EventAsyncResponse(this, o);
			}
		}

		/// <summary>
		/// Writes postdata as UTF-8 into the request stream, closes it, then chains to
		/// AsyncResponse. Only a WebException is caught and reported.
		/// </summary>
		private void AsyncRequest(IAsyncResult ar) 
		{
			resource_busy = true;
			HttpWebRequest request = (HttpWebRequest)ar.AsyncState;
			try 
			{
				Stream stream = request.EndGetRequestStream(ar);
				Byte[] data = System.Text.Encoding.UTF8.GetBytes(this.postdata);
				stream.Write(data, 0, data.Length);
				stream.Close();
			
				request.BeginGetResponse(new AsyncCallback(AsyncResponse), request);
			}
			catch (WebException ex) 
			{
				o.Error = -1;
				o.ErrorString = ex.Message;
				resource_busy = false;

				if (request != null) request.Abort();
				if (EventAsyncResponse != null)
					EventAsyncResponse(this, o);
			}
		}

		/// <summary>
		/// This runs on a thread-pool callback thread, so Response is raised off the UI thread.
		/// Error is 0 on success and -1 on failure.
		/// </summary>
		private void AsyncResponse(IAsyncResult a) 
		{
			resource_busy = true;
			HttpWebRequest request = null;
			HttpWebResponse response = null;
			try 
			{
				request = (HttpWebRequest)a.AsyncState;
				response = (HttpWebResponse)request.EndGetResponse(a);

				Byte[] buffer = new Byte[5000];
				Byte[] bytes;
			      
				using (MemoryStream memoryStream = new MemoryStream())
				{
					int bytesRead = 0;
					do 
					{
						bytesRead = response.GetResponseStream().Read(buffer, 0, buffer.Length);
						memoryStream.Write(buffer, 0, bytesRead);
					} while (bytesRead != 0);
					
					bytes = memoryStream.ToArray();
				}
				
				// Replaces any body from an earlier call and sets Error back to 0 after a previous
				// failure.
				o.Bytes = bytes;
				o.Error = 0;
				// Both are released before handlers run, so handlers read only the copied bytes in
				// o.
				request.Abort();
				response.Close();
			
				if (EventAsyncResponse != null)
					EventAsyncResponse(this, o);
			} 
			catch (WebException e) 
			{
				o.Error = -1;
				o.ErrorString = e.Message;

				if (request != null) request.Abort();
				if (response != null) response.Close();
				if (EventAsyncResponse != null)
					EventAsyncResponse(this, o);
			}
			finally
			{
				resource_busy = false;
			}
		}

	}
}
