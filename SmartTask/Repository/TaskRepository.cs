/*
 * Issues task reads and writes as named remote web-service calls, each returning the pending task
 * so callers await the result. The list and details calls deserialize into model types, while
 * complete, add, edit and delete return the raw string response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Common.Core;
using Common.Core.Interfaces;
using Common.Core.Helpers;
using SmartTask.Model;
using PCLStorage;

namespace SmartTask.Repository
{
	public class TaskRepository
	{
		
		public static Task<List<TaskItem>> GetTasks(List<Member> members, string folderCode, bool isMy = true)
		{
			var listMembers = new List<Dictionary<string, object>>();

			foreach (var m in members)
			{
				listMembers.Add(new Dictionary<string, object>() { {"USERID", m.UserId} } );
			}

			// TYPE is 0 when isMy is true (the default) and 1 otherwise; members are sent as one
			// USERID dictionary each.
			return WebServiceHelper.Execute<List<TaskItem>>("SMARTTASKS.GETTASKS", new { MEMBERS = listMembers, FOLDERID = folderCode, TYPE = (isMy ? 0 : 1) });
		}

		public static Task<TaskDetails> GetTaskDetails(int id)
		{
			return WebServiceHelper.Execute<TaskDetails>("DESKTOP.TASK.GETINFO", new { ID = id});
		}

        /// <summary>
        /// An omitted comment is sent as an empty Text value rather than being left out.
        /// </summary>
        public static Task<string> CompleteTask(int id, string status, string comment = "")
        {
            return WebServiceHelper.Execute("DESKTOP.TASK.COMPLETE", new
            {
                ID = id,
                Status = status,
                Text = comment
            });
        }

		public static Task<string> AddTask(string userId, string name, DateTime dateDone, string text, int priority, DateTime dateRemind, List<Participant> participants, string initiatorId)
		{
			// NEEDAPPROV and NEEDCOMM are always sent as false here; EditTask sends neither key.
			var parameters = new Dictionary<string,object>()
			{
				{ "USERID", userId },
				{ "NAME", name },
				{ "DATE", dateDone },
				{ "TEXT", text },
				{ "NEEDAPPROV", false },
				{ "NEEDCOMM", false },
				{ "PRIORITY", priority },
				{ "DATEREMIND", dateRemind },
				{ "INITIATOR", initiatorId }
			};

			// PARTICIPANTS is added only when the list is non-empty, so an empty list omits the
			// key; participants must not be null, since Count is read.
			if (participants.Count > 0) 
			{ 
				parameters.Add ("PARTICIPANTS", participants); 
			}
			return WebServiceHelper.Execute("DESKTOP.TASK.ADD", parameters);
		}

		public static Task<string> EditTask(int id, string performerId, string name, DateTime dateDone, string text, int priority, DateTime dateRemind, List<Participant> participants, string initiatorId)
        {
			var parameters = new Dictionary<string, object>() 
			{
                { "ID", id },
                { "USERID", performerId },
				{ "NAME", name },
				{ "DATE", dateDone },
				{ "TEXT", text },
				{ "PRIORITY", priority },
				{ "DATEREMIND", dateRemind },
				{ "INITIATOR", initiatorId }
			};

			// Same rule as AddTask: an empty participant list leaves PARTICIPANTS out.
			if (participants.Count > 0) 
			{
				parameters.Add ("PARTICIPANTS", participants);
			}

			return WebServiceHelper.Execute("DESKTOP.UPDATETASK", parameters);
        }

		public static Task<string> DeleteTask(int id)
        {
			return WebServiceHelper.Execute("DESKTOP.DELETETASK", new { ID = id });
        }
	}
}
