/*
 * Drives the page that shows a single attachment. A caller supplies the task id and the
 * AttachmentViewModel, then calls OpenAttachment, which sets Uri to a local PDF path for the
 * viewer. The first open asks AttachmentRepository for file metadata and downloads the file, plus
 * its PDF copy if one exists, into the temp folder. It writes the results back onto the shared
 * AttachmentViewModel, so later opens of the same object reuse the cached PDF path without going
 * to the network.
 */
using Common.Core.Helpers;
using Common.Core.ViewModel;
using SmartTask.Model;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using SmartTask.Properties;
using SmartTask.Repository;

namespace SmartTask.ViewModel
{
	public class AttachmentPageViewModel : BaseViewModel
	{
		AttachmentViewModel _attachment;
		string _name;
		string _uri;
		int _taskId;
		string _localFilePath;
		bool _hasPdf;
		string _localPdfFilePath;

		public AttachmentPageViewModel()
		{
		}

		/// <summary>
		/// This constructor leaves TaskId at 0. Call FillAttachment before OpenAttachment if the
		/// repository needs the real task.
		/// </summary>
		public AttachmentPageViewModel(AttachmentViewModel attachment)
			: this()
		{
			Attachment = attachment;
			Name = attachment.FileName;
		}

		public AttachmentViewModel Attachment
		{
			get { return _attachment; }
			set { SetPropertyChanged(ref _attachment, value); }
		}

		public string Name
		{
			get { return _name; }
			set { SetPropertyChanged(ref _name, value); }
		}

		public string Uri
		{
			get { return _uri; }
			set { SetPropertyChanged(ref _uri, value); }
		}

		public int TaskId
		{
			get { return _taskId; }
			set { SetPropertyChanged(ref _taskId, value); }
		}

		public string LocalFilePath
		{
			get { return _localFilePath; }
			set { SetPropertyChanged(ref _localFilePath, value); }
		}

		public bool HasPdf
		{
			get { return _hasPdf; }
			set { SetPropertyChanged(ref _hasPdf, value); }
		}

		public string LocalPdfFilePath
		{
			get { return _localPdfFilePath; }
			set { SetPropertyChanged(ref _localPdfFilePath, value); }
		}

		public void FillAttachment(int taskId, AttachmentViewModel attachment)
		{
			TaskId = taskId;
			Attachment = attachment;
			Name = attachment.FileName;
		}

		public async Task OpenAttachment()
		{
			// A PDF path cached by an earlier open is reused as it is, with no new metadata
			// request or download.
			if (!string.IsNullOrEmpty(Attachment.LocalPdfFilePath))
			{
				Uri = Attachment.LocalPdfFilePath;
				return;
			}
			var attachmentObj = await AttachmentRepository.GetAttachmentFile(TaskId, Attachment.Ndor);
			// On null or empty metadata the method returns quietly, and Uri keeps its previous
			// value.
			if (attachmentObj == null || attachmentObj.Count == 0)
			{
				return;
			}
			Attachment.Id = (long)attachmentObj["ID"];
			// The PDF key is optional. When it is missing, HasPdf is false and only the original
			// file is downloaded.
			Attachment.HasPdf = attachmentObj.ContainsKey("PDF") && (bool)attachmentObj["PDF"];
			Attachment.TempName = (string)attachmentObj["FILENAME"];
			Uri = await loadAttachment(Attachment);
		}

		async Task<string> loadAttachment(AttachmentViewModel attachmentModel)
		{
			// Gets the platform's temp folder through DependencyService, so a platform
			// implementation of IFileSystemHelper must be registered.
			var tempFolder = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
			var localFilePath = await FileDownloader.DownloadFile(tempFolder, attachmentModel.TempName, attachmentModel.TempName.GetFileUrl(), false);
			attachmentModel.LocalFilePath = localFilePath;

			if (attachmentModel.HasPdf)
			{
				// The PDF copy is looked up under the same temp name with its extension swapped.
				// For example, "a1.docx" becomes "a1.pdf".
				var pdfFileName = Path.ChangeExtension(attachmentModel.TempName, "pdf");
				var pdfFilePath = await FileDownloader.DownloadFile(tempFolder, pdfFileName, pdfFileName.GetFileUrl(), false);
				attachmentModel.LocalPdfFilePath = pdfFilePath;
			}

			// An original that is itself a PDF becomes the PDF path. This runs after the copy
			// download, so it takes precedence over a downloaded copy.
			if (attachmentModel.FileExt.Equals("pdf", StringComparison.OrdinalIgnoreCase))
			{
				attachmentModel.LocalPdfFilePath = localFilePath;
			}
			// For a non-PDF file with no PDF copy, nothing set the PDF path, so the returned value
			// is still the null or empty one that failed the check in OpenAttachment.
			return attachmentModel.LocalPdfFilePath;
		}
	}
}
