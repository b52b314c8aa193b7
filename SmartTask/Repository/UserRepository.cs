using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Helpers;
using SmartTask.Model;

namespace SmartTask.Repository
{
	public class UserRepository
	{		
		/// <summary>
		/// Gets the list of users using supplied filter.
		/// </summary>
		/// <returns>The users.</returns>
		public static Task<List<User>> GetUsers(string likeStr = "")
		{
			// The default empty likeStr is still sent to the service as LIKESTR.
			return WebServiceHelper.Execute<List<User>>("GETUSERS", new { LIKESTR = likeStr });
		}
	}
}
