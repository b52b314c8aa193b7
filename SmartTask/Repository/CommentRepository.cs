/*
 * Posts a comment's text for the task with the given id through WebServiceHelper.Execute and
 * returns its string result.
 */
using System.Threading.Tasks;
using Common.Core;
using Common.Core.WebService;

namespace SmartTask.Repository
{
	public class CommentRepository
	{
		public static Task<string> AddComment(int id, string text)
		{
			return WebServiceHelper.Execute("DESKTOP.TASK.ADDCOMMENT", new { id = id, text = text });
		}
	}
}
