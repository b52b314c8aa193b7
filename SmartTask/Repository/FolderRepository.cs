/*
 * Fetches a folder list from a remote web-service method, sending each member's user id and a
 * numeric type flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Common.Core;
using Common.Core.Interfaces;
using Common.Core.Helpers;
using SmartTask.Model;
using PCLStorage;

namespace SmartTask.Repository
{
	public class FolderRepository
	{
		
		public static Task<List<Folder>> GetFolders(List<Member> members, bool isMyFilter = true)
		{
			var listMembers = new List<Dictionary<string, object>>();

			foreach (var m in members)
			{
				listMembers.Add(new Dictionary<string, object>() { {"USERID", m.UserId} } );
			}

			// TYPE is 0 when isMyFilter is true (the default) and 1 otherwise.
			return WebServiceHelper.Execute<List<Folder>>("SMARTTASKS.GETFOLDERS", new { MEMBERS = listMembers, TYPE = (isMyFilter ? 0 : 1) });
		}

	}
}
