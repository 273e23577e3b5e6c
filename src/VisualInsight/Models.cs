/*
 * Field-only types shaped like the JSON the service reads and writes: the tests post and read the
 * same field names, such as pCount, FolderName and FileName for a file, or isowner,
 * haspreviousversion and versiondata. None holds logic; StartProject and NotificationOutput carry
 * nested lists.
 */
using System.Collections.Generic;

namespace VisualInsight
{
	public class User
	{
		public ulong userid, usertype;
		public string email, password, firstname, lastname, organization, phone, image, refcode;
		public bool isowner;
	}

	public class StartProject
	{
		public ulong projectid;
		public string projectname;
		public bool isfileuploaded;
		public int foldercount;
		public List<ProjectQuestions> questions;
	}

	public class ProjectQuestions
	{
		public ulong id;
		public string answer;
	}

	public class ProjectDetail
	{
		public ulong projectid, versionid, userid;
		public int stage, projectstage;
		/// <summary>
		/// The tests send comments as a JSON string of comment objects and parse it again on the
		/// way back, so this is text, not a list.
		/// </summary>
		public string deliverydate, releasenote, image, comments;
	}

	public class ProjectVersion
	{
		public ulong version;
		public bool haspreviousversion, islatestversion;
		/// <summary>
		/// The tests read this as rows of a version, each with versionid, releasenote, comments and
		/// approvedby.
		/// </summary>
		public object versiondata;
	}

	public class FileDetail
	{
		public int pCount;
		public string FolderName, FileName;
	}

	public class comment
	{
		public ulong userid;
		public string username, text;
	}

	public class Notification
	{
		public string firstname, lastname, message, timestamp;
	}

	public class NotificationOutput
	{
		public List<Notification> notification;
	}
}
