/*
 * Wraps one attachment for a list, built either from a stored Attachment record or from a FileData
 * file picked on the device. Records keep their Id and Ndor. Picked files get -1 for both and keep
 * the FileData itself. Name follows File, so replacing or clearing the file updates the shown
 * name.
 */
using Common.Core.Helpers;
using Common.Core.ViewModel;
using Plugin.FilePicker.Abstractions;
using SmartTask.Model;
using SmartTask.Repository;
using Xamarin.Forms;
using SmartTask.Properties;

namespace SmartTask.ViewModel
{
	public class AttachmentFileViewModel : BaseViewModel
	{
		long _id;
		int _ndor;
		string _name;
		FileData _file;

		/// <summary>
		/// Private, so callers must supply either a record or a picked file.
		/// </summary>
		private AttachmentFileViewModel()
			: base()
		{
		}

		public AttachmentFileViewModel(Attachment attachment)
			: this()
		{
			Id = attachment.Id;
			Name = attachment.FileName;
			Ndor = attachment.Ndor;
		}

		public AttachmentFileViewModel(FileData attachmentFile)
			: this()
		{
			Id = -1;
			Name = attachmentFile.FileName;
			Ndor = -1;
			File = attachmentFile;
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

		public string Name
		{
			get { return _name; }
			set { SetPropertyChanged(ref _name, value); }
		}

		public FileData File
		{
			get { return _file; }
			set
			{
				SetPropertyChanged(ref _file, value);
				// A null file sets Name to empty. In the FileData constructor this sets Name a
				// second time, to the same FileName.
				Name = File != null ? File.FileName : string.Empty;
			}
		}
	}
}
