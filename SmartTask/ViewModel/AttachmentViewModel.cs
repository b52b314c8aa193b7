/*
 * Holds one task attachment for display: its identity (Id, Ndor), file names, author, date, flags,
 * and the local paths filled in once it has been downloaded. The Attachment constructor copies the
 * record's fields. DateAdd also derives a display string. DocImageName and AdditionalImageName are
 * computed on every read from FileExt and from the IsSign and IsRelated flags, and choose the
 * icons for the list.
 */
using Common.Core.Helpers;
using Common.Core.ViewModel;
using SmartTask.Model;
using System;
using Xamarin.Forms;
using System.Windows.Input;

namespace SmartTask.ViewModel
{
	public class AttachmentViewModel : DetailViewModel
	{
		long _id;
		int _ndor;
		string _fileName;
		string _tempName;
		string _user;
		DateTime _dateAdd;
		string _dateAddString;
		bool _isMy;
		string _fileExt;
		string _comm;
		bool _isSign;
		bool _isRelated;
		string _localFilePath;
		bool _hasPdf;
		string _localPdfFilePath;

		public AttachmentViewModel()
		{
		}

		/// <summary>
		/// Comm, IsRelated, LocalFilePath, HasPdf and LocalPdfFilePath are not copied from the
		/// record and stay at their defaults until set.
		/// </summary>
		public AttachmentViewModel(Attachment attachment)
			: this()
		{
			Id = attachment.Id;
			Ndor = attachment.Ndor;

			FileName = attachment.FileName;
			TempName = attachment.TempName;
			User = attachment.User;
			DateAdd = attachment.DateAdd;
			IsMy = attachment.IsMy;
			FileExt = attachment.FileExt;
			IsSign = attachment.IsSign;
		}

		public long Id
		{
			get { return _id; }
			set { SetPropertyChanged(ref _id, value); }
		}

		public int Ndor
		{
			get { return _ndor; }
			set { SetPropertyChanged(ref _ndor, value); }
		}

		public string FileName
		{
			get { return _fileName; }
			set { SetPropertyChanged(ref _fileName, value); }
		}

		public string TempName
		{
			get { return _tempName; }
			set { SetPropertyChanged(ref _tempName, value); }
		}

		public string User
		{
			get { return _user; }
			set { SetPropertyChanged(ref _user, value); }
		}

		public DateTime DateAdd
		{
			get { return _dateAdd; }
			set
			{
				SetPropertyChanged(ref _dateAdd, value);
				// Keeps DateAddString in step with DateAdd using the pattern "dd.MM.yyyy HH:mm".
				// DateTime.MinValue is treated as no date and gives an empty string.
				DateAddString = DateAdd != DateTime.MinValue ? DateAdd.ToString("dd.MM.yyyy HH:mm") :  string.Empty;
			}
		}

		public string DateAddString
		{
			get { return _dateAddString; }
			set { SetPropertyChanged(ref _dateAddString, value); }
		}

		public bool IsMy
		{
			get { return _isMy; }
			set { SetPropertyChanged(ref _isMy, value); }
		}

		public string FileExt
		{
			get { return _fileExt; }
			set { SetPropertyChanged(ref _fileExt, value); }
		}

		public string Comm
		{
			get { return _comm; }
			set { SetPropertyChanged(ref _comm, value); }
		}

		public bool IsSign
		{
			get { return _isSign; }
			set { SetPropertyChanged(ref _isSign, value); }
		}

		public bool IsRelated
		{
			get { return _isRelated; }
			set { SetPropertyChanged(ref _isRelated, value); }
		}

		/// <summary>
		/// LocalFilePath, HasPdf and LocalPdfFilePath are set by AttachmentPageViewModel when the
		/// file is opened. A non-empty LocalPdfFilePath makes later opens skip the download.
		/// </summary>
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

		public string DocImageName
		{
			get
			{
				// Upper-casing makes the match case-insensitive, so "Docx" and "docx" both give
				// st_doc.png. Any unlisted extension also falls back to st_doc.png.
				switch (FileExt.ToUpper())
				{
					case "DOC":
					case "DOCX":
						return "st_doc.png";
					case "JPG":
					case "JPEG":
						return "st_jpeg.png";
					case "PNG":
						return "st_png.png";
					case "PDF":
						return "st_pdf.png";
					case "PPT":
					case "PPTX":
						return "st_ppt.png";
					case "RAR":
						return "st_rar.png";
					case "XLS":
					case "XLSX":
						return "st_xls.png";
					case "ZIP":
						return "st_zip.png";
					default:
						return "st_doc.png";
				}
			}
		}

		public string AdditionalImageName
		{
			get
			{
				var imageName = "";
				// A signed attachment shows the award icon even when it is also related. With
				// neither flag set, the result is empty.
				if (IsSign)
				{
					imageName = "award.png";
				}
				else if (IsRelated)
				{
					imageName = "related.png";
				}
				return imageName;
			}
		}

		/// <summary>
		/// Settable from outside. Nothing in this class assigns or runs it.
		/// </summary>
		public ICommand RemoveAttachmentCommand { get; set; }    
	}
}
