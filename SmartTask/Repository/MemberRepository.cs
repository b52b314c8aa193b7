/*
 * Wraps three remote web-service calls that return team members or participants; two send no
 * parameters, while the counts call sends member user ids plus a folder id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Helpers;
using SmartTask.Model;
using PCLStorage;

namespace SmartTask.Repository
{
	public class MemberRepository
	{
		public static Task<List<TeamMember>> LoadTeamMembers()
		{
			return WebServiceHelper.Execute<List<TeamMember>>("SMARTTASKS.GETTEAMMEMBERS", new { });
		}

		public static Task<List<Member>> LoadTaskParticipants()
		{
			return WebServiceHelper.Execute<List<Member>>("SMARTTASKS.GETTASKPARTICIPANTS", new { });
		}

        public static Task<List<TeamMember>> LoadTasksCount(List<Member> members, string folderId)
        {
            var listMembers = new List<Dictionary<string, object>>();

            foreach (var m in members)
            {
                // Each member becomes its own one-entry dictionary keyed USERID, so two members
                // yield a list of two entries.
                listMembers.Add(new Dictionary<string, object>() { { "USERID", m.UserId } });
            }

            return WebServiceHelper.Execute<List<TeamMember>>("SMARTTASKS.GETTASKSCOUNT", new { MEMBERS = listMembers, FOLDERID = folderId });
        }
	}
}
