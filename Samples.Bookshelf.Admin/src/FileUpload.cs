namespace Samples.Bookshelf.Admin
{
	using System;
	using System.IO;
	using System.Net;
	using System.Windows;

	/// <summary>
	/// Performs uploading of the file to server asynchronously.
	/// </summary>
	internal class FileUpload
	{
		/// <summary>
		/// The first response line must equal one of these tokens; the second line holds either the
		/// error message or the stored file name.
		/// </summary>
		private const string FileUploadFailedToken = "FileUploadFailed";
		private const string FileUploadSucceededToken = "FileUploadSucceeded";

		private readonly HttpWebRequest httpWebRequest;
		private readonly FileInfo fileInfo;
		/// <summary>
		/// Each instance can upload only once, because the HttpWebRequest cannot be reused.
		/// </summary>
		private bool uploadStarted;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileUpload"/> class.
		/// </summary>
		/// <param name="uploadHandlerUriString">The URI of the server's upload handler which accepts uploading of the files.</param>
		/// <param name="fileInfo">The information of the uploading file.</param>
		public FileUpload(string uploadHandlerUriString, FileInfo fileInfo)
		{
			if (uploadHandlerUriString == null)
			{
				throw new ArgumentNullException("uploadHandlerUriString");
			}

			if (fileInfo == null)
			{
				throw new ArgumentNullException("fileInfo");
			}

			this.httpWebRequest = WebRequest.CreateHttp(uploadHandlerUriString);
			this.httpWebRequest.Method = "POST";
			this.fileInfo = fileInfo;
		}

		/// <summary>
		/// Occurs when the upload has completed or failed.
		/// </summary>
		public event EventHandler<FileUploadEventArgs> UploadCompleted;

		/// <summary>
		/// Starts uploading.
		/// </summary>
		public void BeginUploadFile()
		{
			if (this.uploadStarted)
			{
				throw new InvalidOperationException("The file is already sent for upload.");
			}

			this.uploadStarted = true;
			// The file is opened and written only after the request stream is available.
			this.httpWebRequest.BeginGetRequestStream(this.WriteFile, null);
		}

		/// <summary>
		/// Writes the file into request stream.
		/// </summary>
		/// <param name="asyncResult">The asynchronous result.</param>
		private void WriteFile(IAsyncResult asyncResult)
		{
			var buffer = new byte[4096];

			try
			{
				// Any failure opening or sending the file is reported through UploadCompleted
				// rather than thrown, since this runs on a callback thread.
				using (Stream fileStream = this.fileInfo.OpenRead())
				{
					using (Stream requestStream = this.httpWebRequest.EndGetRequestStream(asyncResult))
					{
						int chunk = fileStream.Read(buffer, 0, 4096);
						while (chunk > 0)
						{
							requestStream.Write(buffer, 0, chunk);
							chunk = fileStream.Read(buffer, 0, 4096);
						}
					}
				}

				// The response is requested only after the request stream is disposed, so the
				// whole body has already been written.
				this.httpWebRequest.BeginGetResponse(this.ReadResponse, null);
			}
			catch (Exception e)
			{
				this.OnUploadCompleted(FileUploadEventArgs.CreateUploadFailed(e));
			}
		}

		/// <summary>
		/// Reads the server's response.
		/// </summary>
		/// <param name="asyncResult">The asynchronous result.</param>
		private void ReadResponse(IAsyncResult asyncResult)
		{
			string fileNameOnServer;

			try
			{
				using (WebResponse webResponse = this.httpWebRequest.EndGetResponse(asyncResult))
				{
					using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
					{
						string serverResponse = streamReader.ReadLine();

						// On a failure token, the second line becomes the message; it is null if
						// the server sent no second line.
						if (serverResponse == FileUploadFailedToken)
						{
							string message = streamReader.ReadLine();

							this.OnUploadCompleted(FileUploadEventArgs.CreateUploadFailed(message));

							return;
						}

						if (serverResponse == FileUploadSucceededToken)
						{
							fileNameOnServer = streamReader.ReadLine();
						}
						else
						{
							this.OnUploadCompleted(FileUploadEventArgs.CreateUploadFailed("Unexpected response from server."));

							return;
						}
					}
				}
			}
			catch (Exception e)
			{
				this.OnUploadCompleted(FileUploadEventArgs.CreateUploadFailed(e));

				return;
			}

			// Success is raised outside the try, so an exception thrown by the raise cannot be
			// reported again as a failure.
			this.OnUploadCompleted(FileUploadEventArgs.CreateUploadSucceded(fileNameOnServer));
		}

		/// <summary>
		/// Called when upload of the file is completed.
		/// </summary>
		/// <param name="e">The <see cref="FileUploadEventArgs"/> instance containing the event data.</param>
		private void OnUploadCompleted(FileUploadEventArgs e)
		{
			// Raised on the UI thread so handlers can update bound controls; exactly one raise
			// happens per upload attempt.
			Deployment.Current.Dispatcher.BeginInvoke(
				() =>
				{
					if (this.UploadCompleted != null)
					{
						this.UploadCompleted(this, e);
					}
				});
		}
	}
}
