/*
 * Carries out account, project, notification and version actions for a web page. Most methods
 * build a DataCommand named after the action, add its parameters and run it. They then either
 * return the raw execution result or map the returned tables into objects or row lists through
 * PDF.DataTableToJSON. AuthenticateUser stores the signed-in User in page.Session. Methods that
 * read it, such as createProject, CreateProfile, ChangePassword, UpdateComment and DeleteFile,
 * need that sign-in first. The invitation, verification and password-reset paths fill an HTML
 * template from the site's template folder, send it with EmailService, and then update the
 * database.
 */
using Elsabex;
using Elsabex.DataAccessControl;
using Elsabex.MailService;
using Elsabex.PDF;
using Elsabex.Utility;
using Elsabex.WebService;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using System.Web.UI;

namespace VisualInsight
{
	internal class UserService : Elsabex.WebService.Service
	{
		#region Project
		/// <summary>
		/// Shared serializer that UpdateComment uses to read and rewrite the JSON comment list.
		/// </summary>
		private JavaScriptSerializer _json = new JavaScriptSerializer();
		public bool createProject(StartProject sp, System.Web.UI.Page page)
		{


			// The session user must be set; if it is missing, the call fails at user.userid.
			User user = page.Session["user"] as User;
			string foldername = string.Empty;
			// Folder names are built as "U" + userid + "/PRO" + (foldercount + 1), so user 7 with
			// 2 folders gets "U7/PRO3". DeleteFile uses the same scheme to locate files.
			if (sp.isfileuploaded)
				foldername = "U" + user.userid + "/PRO" + (sp.foldercount + 1);


			// Add new project
			Elsabex.DataAccessControl.DataCommand cmd = new DataCommand("CreateProject");
			cmd.Add("projectname", sp.projectname, ParameterDirection.Input);
			cmd.Add("ownerid", user.userid, ParameterDirection.Input);
			cmd.Add("foldername", foldername, ParameterDirection.Input);
			cmd.Add("projectid", sp.projectid, ParameterDirection.Input);
			// An empty first table means no project row came back, and the method returns false
			// without adding details.
			DataSet ds = cmd.Execute(true) as DataSet;
			if (ds.Tables[0].Rows.Count > 0)
			{
				DataRow row = ds.Tables[0].Rows[0];
				// The id returned by the command, not sp.projectid, keys the question answers and
				// the message added next.
				ulong projectid = Convert.ToUInt64(row["projectid"].ToString());

				foreach (ProjectQuestions pq in sp.questions)
				{
					// Add project details
					Elsabex.DataAccessControl.DataCommand cmd1 = new DataCommand("AddProjectDetails");
					cmd1.Add("questionid", pq.id, ParameterDirection.Input);
					cmd1.Add("projectid", projectid, ParameterDirection.Input);
					cmd1.Add("answer", pq.answer, ParameterDirection.Input);
					cmd1.Execute(false);

				}

				// Add project message
				Elsabex.DataAccessControl.DataCommand cmd2 = new DataCommand("AddNewProjectMessage");
				cmd2.Add("projectid", projectid, ParameterDirection.Input);
				cmd2.Execute(false);

				// The result depends only on the project row; the results of the details and
				// message commands are not read.
				return true;
			}
			return false;
		}
		#endregion

		#region User
		public object AuthenticateUser(User user, System.Web.UI.Page page)
		{
			Elsabex.DataAccessControl.DataCommand cmd = new DataCommand("AuthenticateUser");
			cmd.Add("email", user.email, ParameterDirection.Input);
			cmd.Add("password", user.password, ParameterDirection.Input);
			DataSet ds = cmd.Execute(true) as DataSet;
			// Cleared first so that a failed attempt also signs out any earlier user; the method
			// returns the stored User or null.
			page.Session["user"] = null;
			if (ds != null && ds.Tables[0].Rows.Count > 0)
			{
				DataRow result = ds.Tables[0].Rows[0];
				User newuser = new User();
				// Values pass through strings. isowner must read "True" or "False" for
				// Convert.ToBoolean, and the numeric columns must parse as unsigned integers.
				newuser.userid = Convert.ToUInt64(result["userid"].ToString());
				newuser.email = result["email"].ToString();
				newuser.lastname = result["lastname"].ToString();
				newuser.firstname = result["firstname"].ToString();
				newuser.organization = result["orgname"].ToString();
				newuser.isowner = Convert.ToBoolean(result["isowner"].ToString());
				newuser.usertype = Convert.ToUInt64(result["usertype"].ToString());
				page.Session["user"] = newuser;
			}
			return page.Session["user"];
		}

		public object CreateProfile(User user, System.Web.UI.Page page)
		{
			Elsabex.DataAccessControl.DataCommand cmd = new DataCommand("CreateProfile");
			// A nonzero userid in the request is replaced by the signed-in user's id, so an update
			// applies to the session user; zero is sent for a new profile.
			cmd.Add("userid", user.userid > 0 ? (page.Session["user"] as User).userid : 0, ParameterDirection.Input);
			cmd.Add("email", user.email, ParameterDirection.Input);
			cmd.Add("password", user.password, ParameterDirection.Input);
			cmd.Add("firstname", user.firstname, ParameterDirection.Input);
			cmd.Add("lastname", user.lastname, ParameterDirection.Input);
			cmd.Add("organization", user.organization, ParameterDirection.Input);
			cmd.Add("phone", user.phone, ParameterDirection.Input);
			cmd.Add("image", user.image, ParameterDirection.Input);
			cmd.Add("refcode", user.refcode, ParameterDirection.Input);
			return cmd.Execute(false);
		}

		public object InviteCollabrator(User user, System.Web.UI.Page page)
		{

			// The GUID goes into both the login link and the stored profile, which ties the
			// invited person to that link.
			String refcode = System.Guid.NewGuid().ToString();
			// The inviter must be signed in, because their name fills #INVUSER#.
			User admin = page.Session["User"] as User;
			Elsabex.DataAccessControl.DataCommand cmd;


			string sHtmlTemplate = File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/template/invite.html"));
			sHtmlTemplate = sHtmlTemplate.Replace("#USERNAME#", user.firstname + " " + user.lastname);
			sHtmlTemplate = sHtmlTemplate.Replace("#LINK#", WebConfigurationManager.AppSettings["MainURL"] + "/login.aspx?ref=" + refcode);
			sHtmlTemplate = sHtmlTemplate.Replace("#INVUSER#", admin.firstname + " " + admin.lastname);

			// The profile is created only after the mail is sent. If sending fails, nothing is
			// stored and false is returned; the create result itself is not read.
			if (EmailService.SendMail(user.email, "Invitation to collaborate on VisualInsights", sHtmlTemplate))
			{
				cmd = new DataCommand("CreateProfile");
				cmd.Add("userid", user.userid, ParameterDirection.Input);
				cmd.Add("email", user.email, ParameterDirection.Input);
				cmd.Add("password", user.password, ParameterDirection.Input);
				cmd.Add("firstname", user.firstname, ParameterDirection.Input);
				cmd.Add("lastname", user.lastname, ParameterDirection.Input);
				cmd.Add("organization", user.organization, ParameterDirection.Input);
				cmd.Add("phone", user.phone, ParameterDirection.Input);
				cmd.Add("image", user.image, ParameterDirection.Input);
				cmd.Add("refcode", refcode, ParameterDirection.Input);
				cmd.Execute(false);

				return true;
			}
			return false;
		}

		// Verify User
		public object ApproveUser(User user, System.Web.UI.Page page)
		{

			// The verification mail goes first, and SetUserVerified runs only when it was sent.
			// The result is false if either step fails.
			Elsabex.DataAccessControl.DataCommand cmd;
			string sHtmlTemplate = File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/template/verified.html"));
			sHtmlTemplate = sHtmlTemplate.Replace("#USERNAME#", user.firstname + " " + user.lastname);
			sHtmlTemplate = sHtmlTemplate.Replace("#LINK#", "<a href=" + WebConfigurationManager.AppSettings["MainURL"] + ">Click here</a>");
			if (EmailService.SendMail(user.email, "VisualInsights account verified", sHtmlTemplate))
			{
				cmd = new DataCommand("SetUserVerified");
				cmd.Add("userid", user.userid, ParameterDirection.Input);
				if (cmd.ExecuteNonQuery())
					return true;
				else
					return false;
			}
			else
				return false;
		}

		public object DeleteUser(User user, System.Web.UI.Page page)
		{
			Elsabex.DataAccessControl.DataCommand cmd = new DataCommand("DeleteUser");
			cmd.Add("userid", user.userid, ParameterDirection.Input);
			// Returns the boxed bool from ExecuteNonQuery.
			return cmd.ExecuteNonQuery();
		}

		public bool ForgotPassword(User user, System.Web.UI.Page page)
		{

			Elsabex.DataAccessControl.DataCommand cmd;
			cmd = new DataCommand("GetUserDetailsEmail");
			cmd.Add("email", user.email, ParameterDirection.Input);
			// An email with no matching row returns false and sends nothing.
			DataSet ds = cmd.Execute(true) as DataSet;
			if (ds.Tables[0].Rows.Count > 0)
			{
				string refcode = System.Guid.NewGuid().ToString();
				string sHtmlTemplate = File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/template/forgetpassword.html"));
				// The greeting uses the names from the first matching row.
				sHtmlTemplate = sHtmlTemplate.Replace("#USERNAME#", ds.Tables[0].Rows[0]["firstname"].ToString() + " " + ds.Tables[0].Rows[0]["lastname"].ToString());
				sHtmlTemplate = sHtmlTemplate.Replace("#LINK#", WebConfigurationManager.AppSettings["MainURL"] + "/forgotpassword.aspx?ref=" + refcode);
				// The send result is not checked; storing the reference code decides the return
				// value.
				EmailService.SendMail(user.email, "Reset Password for VisualInsights", sHtmlTemplate);

				cmd = new DataCommand("AddRefCode");
				cmd.Add("email", user.email, ParameterDirection.Input);
				cmd.Add("refcode", refcode, ParameterDirection.Input);
				return cmd.ExecuteNonQuery();
			}
			else
				return false;
		}

		public bool ChangePassword(User user, System.Web.UI.Page page)
		{
			Elsabex.DataAccessControl.DataCommand cmd;
			cmd = new DataCommand("SetUserPassword");
			// The id comes from the session, not from the request, so only the signed-in user's
			// password changes.
			cmd.Add("userid", (page.Session["user"] as User).userid, ParameterDirection.Input);
			cmd.Add("password", user.password, ParameterDirection.Input);
			return cmd.ExecuteNonQuery();
		}
		#endregion

		#region Project
		public object GetProjectList(string orgname, System.Web.UI.Page page)
		{

			DataCommand cmd = new DataCommand("GetProjectList");
			cmd.Add("orgname", orgname, ParameterDirection.Input);
			var ds = (DataSet)cmd.Execute(true);
			// Rows of the first table become a list of column-to-value dictionaries.
			return PDF.DataTableToJSON(ds.Tables[0]);

		}
		public object GetProjectDetails(long projectId, System.Web.UI.Page page)
		{

			DataCommand cmd = new DataCommand("GetProjectDetails");
			cmd.Add("projectId", projectId, ParameterDirection.Input);
			var ds = (DataSet)cmd.Execute(true);
			return PDF.DataTableToJSON(ds.Tables[0]);

		}
		public object GetProjectTemplates(ProjectDetail project, System.Web.UI.Page page)
		{


			DataCommand cmd = new DataCommand("GetProjectTemplates");
			var ds = (DataSet)cmd.Execute(true);
			// The command runs with no parameters.
			return PDF.DataTableToJSON(ds.Tables[0]);
		}

		public object GetNotification(ulong userid, System.Web.UI.Page page)
		{

			DataCommand cmd = new DataCommand("GetNotification");
			cmd.Add("userid", userid, ParameterDirection.Input);
			var ds = (DataSet)cmd.Execute(true);
			NotificationOutput output = new NotificationOutput();
			// With no rows, output is returned with notification left unset.
			if (ds.Tables[0].Rows.Count > 0)
			{
				List<Notification> lst = new List<Notification>();
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					Notification notify = new Notification();
					notify.firstname = row["firstname"].ToString();
					notify.lastname = row["lastname"].ToString();
					notify.message = row["Message"].ToString();
					// TimeStamp is parsed from its string form under the current culture, then
					// shown as a relative phrase by Time.GetTimeAgo.
					notify.timestamp = Time.GetTimeAgo(Convert.ToDateTime(row["TimeStamp"].ToString()));
					lst.Add(notify);
				}
				output.notification = lst;
			}
			return output;


		}

		public object GetNotificationCount(ulong userid, System.Web.UI.Page page)
		{

			DataCommand cmd = new DataCommand("GetNotificationCount");
			cmd.Add("userid", userid, ParameterDirection.Input);
			// The raw execution result is returned unchanged.
			return cmd.Execute(false);
		}

		public object SetProjectDate(ProjectDetail pd, System.Web.UI.Page page)
		{


			DataCommand cmd = new DataCommand("SetEstimatedDelivery");
			cmd.Add("projectid", pd.projectid, ParameterDirection.Input);
			// The request's deliverydate feeds the estimateddate parameter.
			cmd.Add("estimateddate", pd.deliverydate, ParameterDirection.Input);
			return cmd.ExecuteNonQuery();
		}

		public object IsEmailExists(User user, System.Web.UI.Page page)
		{

			DataCommand cmd = new DataCommand("IsEmailExists");
			cmd.Add("email", user.email, ParameterDirection.Input);
			// The output parameter is seeded with 0, and only a returned 1 gives true.
			cmd.Add("status", 0, ParameterDirection.Output);
			return cmd.ExecuteWithResult("status") == 1;

		}

		public object IsOrgExists(User user, System.Web.UI.Page page)
		{

			DataCommand cmd = new DataCommand("IsOrgExists");
			cmd.Add("orgname", user.organization, ParameterDirection.Input);
			cmd.Add("status", 0, ParameterDirection.Output);
			// Same check as IsEmailExists, keyed on the organization name.
			return cmd.ExecuteWithResult("status") == 1;

		}

		public object DeleteFile(FileDetail fd, System.Web.UI.Page page)
		{


			// Get User
			User user = page.Session["User"] as User;

			string folder = "U" + user.userid;
			// FilePath is joined without adding a separator, so the setting must end with one.
			string baseLocation = ConfigurationManager.AppSettings["FilePath"];
			// With userid 7 and pCount 2, the path becomes FilePath + "U7\PRO3\" + FolderName +
			// "\" + FileName, normalized by GetFullPath.
			string localUpload = Path.GetFullPath(baseLocation + folder + "\\PRO" + (fd.pCount + 1) + "\\" + fd.FolderName + "\\" + fd.FileName);
			// GetFullPath resolves ".." segments before the prefix check. A folder or file name
			// that leads outside the user's folder, or a missing file, therefore gives false.
			if (localUpload.StartsWith(Path.GetFullPath(baseLocation + folder) + Path.DirectorySeparatorChar) && File.Exists(localUpload))
			{
				File.Delete(localUpload);
				return true;
			}
			else
				return false;
		}

		#endregion

		#region Version Life Cycle


		public object GetLatestVersion(ProjectDetail project, System.Web.UI.Page page)
		{

			DataCommand cmd = new DataCommand("GetLatestVersion");
			cmd.Add("projectid", project.projectid, ParameterDirection.Input);
			cmd.Add("stage", project.projectstage, ParameterDirection.Input);
			ProjectVersion pv = new ProjectVersion();
			DataSet ds = cmd.Execute(true) as DataSet;
			// Table 0 holds one row per version, so its row count becomes the version number: 3
			// rows give version 3 with haspreviousversion true. Table 1 holds that version's data.
			DataTable dt = ds.Tables[0];
			if (dt.Rows.Count > 0)
			{
				if (dt.Rows.Count > 1)
					pv.haspreviousversion = true;
				pv.version = Convert.ToUInt64(dt.Rows.Count);
				pv.islatestversion = true;
				pv.versiondata = PDF.DataTableToJSON(ds.Tables[1]);
				return pv;


			}
			// If no version rows exist for the project and stage, the method returns null.
			return null;

		}



		public object GetPreviousVersion(ProjectDetail project, System.Web.UI.Page page)
		{

			DataCommand cmd = new DataCommand("GetPreviousVersion");
			cmd.Add("projectid", project.projectid, ParameterDirection.Input);
			cmd.Add("stage", project.projectstage, ParameterDirection.Input);
			cmd.Add("versionid", project.versionid, ParameterDirection.Input);
			ProjectVersion pv = new ProjectVersion();
			DataSet ds = cmd.Execute(true) as DataSet;
			DataTable dt = ds.Tables[0];
			if (dt.Rows.Count > 0)
			{
				if (dt.Rows.Count > 1)
					pv.haspreviousversion = true;
				// Same mapping as GetLatestVersion, applied to the version chosen by versionid and
				// marked as not latest.
				pv.version = Convert.ToUInt64(dt.Rows.Count);
				pv.islatestversion = false;
				pv.versiondata = PDF.DataTableToJSON(ds.Tables[1]);
				return pv;
			}
			return null;
		}

		public object UpdateComment(ProjectDetail project, System.Web.UI.Page page)
		{

			User user = page.Session["user"] as User;
			List<comment> comments = _json.Deserialize<List<comment>>(project.comments);
			foreach (comment c in comments)
			{
				// Entries with userid 0 count as new and are stamped with the session user's id
				// and full name; other entries keep their author.
				if (c.userid == 0)
				{
					c.userid = user.userid;
					c.username = user.firstname + " " + user.lastname;
				}
			}
			// The whole list, old and new entries together, is reserialized and stored for the
			// version.
			project.comments = _json.Serialize(comments);

			DataCommand cmd = new DataCommand("UpdateComment");
			cmd.Add("versionid", project.versionid, ParameterDirection.Input);
			cmd.Add("userid", user.userid, ParameterDirection.Input);
			cmd.Add("comments", project.comments, ParameterDirection.Input);
			return cmd.ExecuteNonQuery();
		}

		public object ChangeProjectStage(ProjectDetail project, System.Web.UI.Page page)
		{
			DataCommand cmd = new DataCommand("ChangeProjectStage");
			cmd.Add("projectid", project.projectid, ParameterDirection.Input);
			// The stage change is recorded against the userid sent in the request.
			cmd.Add("userid", project.userid, ParameterDirection.Input);
			cmd.Add("newstage", project.stage, ParameterDirection.Input);
			return cmd.ExecuteNonQuery();
		}

		public object CreateProjectStage(ProjectDetail project, System.Web.UI.Page page)
		{

			DataCommand cmd = new DataCommand("CreateProjectStage");
			cmd.Add("versionid", project.versionid, ParameterDirection.Input);
			cmd.Add("projectid", project.projectid, ParameterDirection.Input);
			cmd.Add("userid", project.userid, ParameterDirection.Input);
			cmd.Add("stage", project.stage, ParameterDirection.Input);
			cmd.Add("releasenote", project.releasenote, ParameterDirection.Input);
			// Release and delivery dates both take the server's current time, and comments start
			// empty. CreateNewVersion sends the same parameters under another command.
			cmd.Add("releasedate", DateTime.Now, ParameterDirection.Input);
			cmd.Add("deliverydate", DateTime.Now, ParameterDirection.Input);
			cmd.Add("image", project.image, ParameterDirection.Input);
			cmd.Add("comments", "", ParameterDirection.Input);
			return cmd.ExecuteNonQuery();
		}

		public object CreateNewVersion(ProjectDetail project, System.Web.UI.Page page)
		{

			DataCommand cmd = new DataCommand("CreateNewVersion");
			cmd.Add("versionid", project.versionid, ParameterDirection.Input);
			cmd.Add("projectid", project.projectid, ParameterDirection.Input);
			cmd.Add("userid", project.userid, ParameterDirection.Input);
			cmd.Add("stage", project.stage, ParameterDirection.Input);
			cmd.Add("releasenote", project.releasenote, ParameterDirection.Input);
			cmd.Add("releasedate", DateTime.Now, ParameterDirection.Input);
			cmd.Add("deliverydate", DateTime.Now, ParameterDirection.Input);
			cmd.Add("image", project.image, ParameterDirection.Input);
			cmd.Add("comments", "", ParameterDirection.Input);
			return cmd.ExecuteNonQuery();
		}

		public object ApproveProject(ProjectDetail project, System.Web.UI.Page page)
		{
			// Approval is keyed by version, project and the userid in the request.
			DataCommand cmd = new DataCommand("ApproveProject");
			cmd.Add("versionid", project.versionid, ParameterDirection.Input);
			cmd.Add("projectid", project.projectid, ParameterDirection.Input);
			cmd.Add("userid", project.userid, ParameterDirection.Input);
			return cmd.ExecuteNonQuery();
		}



		#endregion

	}

}
