/*
 * Wraps the task-attachment web service operations as static calls. Each call passes its arguments
 * as named parameters to WebServiceHelper.Execute and returns that task unchanged. Fetching a file
 * yields a dictionary; adding and removing yield a string.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using Common.Core;
using Common.Core.WebService;

namespace SmartTask.Repository
{
	public class AttachmentRepository
	{
		public static Task<Dictionary<string, object>> GetAttachmentFile(int id, int ndor)
		{
			return
				WebServiceHelper
                .Execute<Dictionary<string, object>>("DESKTOP.TASK.GETATTACHMENT", new { id = id, ndor = ndor });
		}

		public static Task<string> AddAttachment(int id, string fileName, string tempName)
		{
            return WebServiceHelper.Execute("DESKTOP.TASK.ADDATTACHMENT", new { id = id, fileName = fileName, tempName = tempName });
		}

		public static Task<string> RemoveAttachment(int id, int ndor)
		{
			return WebServiceHelper.Execute("DESKTOP.TASK.DELETEATTACH", new { id = id, ndor = ndor });
		}

		/// <summary>
		/// This overload deletes by a single long id through a different operation name and takes
		/// no ndor argument.
		/// </summary>
		public static Task<string> RemoveAttachment(long id)
		{
			return WebServiceHelper.Execute("DELETEATTACHMENTBYID", new { id = id });
		}
	}
}
