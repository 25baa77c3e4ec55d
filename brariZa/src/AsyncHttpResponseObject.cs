namespace brariZa 
{
	using System.Net;
	using System.Text;
	using System.Security.Cryptography.X509Certificates;

	public class AsyncHttpResponseObject 
	{
 		/// <summary>
		/// Accepts only certificates that passed validation
		/// </summary>
        public class TrustAllCertificatePolicy : ICertificatePolicy 
        {
            /// <summary>
            /// problem is the certificate validation error code; zero means validation passed.
            /// </summary>
            public bool CheckValidationResult(ServicePoint sp, X509Certificate cert, WebRequest req, int problem) 
            {
                return problem == 0;
            }
        }

		private string url = string.Empty;
		private byte[] bytes = null;
		/// <summary>
		/// 0 until a request fails, when it is -1; a success sets it back to 0.
		/// </summary>
		private int error = 0;
		private string error_string = string.Empty;
		private object context;
		
		public AsyncHttpResponseObject() {}

		public string Url 
		{
			get { return url; }
			set { url = value; }
		}

		public byte[] Bytes 
		{
			get { return bytes; }
			set { bytes = value; }
		}

		/// <summary>
		/// contains the response decoded as UTF-8 text
		/// </summary>
		public string Response 
		{
			get 
			{
				if (bytes == null)
					return string.Empty;

				return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
			}
			// Setting null throws, because UTF8.GetBytes rejects a null string.
			set
			{
				bytes = Encoding.UTF8.GetBytes(value);
			}
		}

		public int Error 
		{
			get { return error; } 
			set { error = value; }
		}

		public string ErrorString 
		{
			get { return error_string; }
			set { error_string = value; }
		}

		public object Tag 
		{
			get { return context; }
			set { context = value;}
		}
	}
}
