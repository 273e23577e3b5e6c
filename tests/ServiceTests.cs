/*
 * Runs against a service already listening on the local port, posting each call as a form with the
 * method name and its JSON data, as Service.Process reads them. Answers come back as dictionaries
 * and object arrays indexed by field name or position. Besides answers, the tests check files the
 * service touches: uploads under FilePath and the mail log of the SMTP server. Most tests sign up
 * a user with a fresh email and organization, so lists such as projects and notifications hold
 * only what that test made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Script.Serialization;
using Xunit;

namespace Tests
{
	// Calls the service that start.sh started, as its clients do.
	public class ServiceTests
	{
		const string Url = "http://127.0.0.1:8080/service.aspx";
		const string FilePath = "/tmp/visualinsight/files/"; // FilePath of web.config
		const string MailLog = "/tmp/visualinsight/mail.log"; // what the SMTP stand-in prints
		static readonly JavaScriptSerializer json = new JavaScriptSerializer();
		/// <summary>
		/// The cookie container keeps the session from AuthenticateUser for later calls; xUnit
		/// builds a new instance for each test, so every test starts signed out.
		/// </summary>
		readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

		/// <summary>
		/// Blocks on each request with Result; a server error page that is not JSON makes
		/// DeserializeObject throw, which the refused-update check relies on.
		/// </summary>
		dynamic Call(string method, object data)
		{
			var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "method", method }, { "data", json.Serialize(data) } });
			string answer = client.PostAsync(Url, form).Result.Content.ReadAsStringAsync().Result;
			return answer == "null" ? null : json.DeserializeObject(answer); // Mono's JavaScriptSerializer reads no bare null
		}

		// Makes a profile, in a new organization unless one is given, and signs it in.
		dynamic SignUp(string organization = null)
		{
			// Without an organization each user gets a new one of its own, so it becomes that
			// organization's first user and, by the owner test, its owner.
			var profile = new { email = Guid.NewGuid() + "@example.com", password = "secret", firstname = "Ann", lastname = "Lee", organization = organization ?? Guid.NewGuid().ToString() };
			Call("CreateProfile", profile);
			// The whole profile is posted to sign in; the answer is the user record whose userid,
			// email and organization the tests reuse.
			return Call("AuthenticateUser", profile);
		}

		dynamic CreateProject(dynamic user)
		{
			// No user id is sent: the owner comes from the session, as the ownerid check shows, so
			// SignUp must run first in the same instance.
			Assert.True(Call("createProject", new { projectname = "Site", questions = new[] { new { id = 1, answer = "A shop" }, new { id = 2, answer = "Buyers" } } }));
			// Taking element 0 relies on the user's fresh organization holding just this project.
			return Call("GetProjectList", user["organization"])[0];
		}

		dynamic LatestVersion(dynamic project, int stage)
		{
			// Answers null for a stage with no version yet.
			return Call("GetLatestVersion", new { projectid = project["projectid"], projectstage = stage });
		}

		static string Mail(string text)
		{
			// The log is split at each "MESSAGE FOLLOWS" marker and the last message containing
			// the text is taken, so the newest matching mail is checked.
			return File.ReadAllText(MailLog).Split(new[] { "MESSAGE FOLLOWS" }, StringSplitOptions.None).Last(m => m.Contains(text));
		}

		[Fact]
		public void SignInAnswersTheUserAndNullForAWrongPassword()
		{
			var profile = new { email = Guid.NewGuid() + "@example.com", password = "secret", firstname = "Ann", lastname = "Lee", organization = "Acme" };
			dynamic id = Call("CreateProfile", profile);
			dynamic user = Call("AuthenticateUser", new { profile.email, profile.password });
			// CreateProfile answers the new user's id, which sign-in must return as userid.
			Assert.Equal(id, user["userid"]);
			Assert.Equal("Ann", user["firstname"]);
			Assert.Null(Call("AuthenticateUser", new { profile.email, password = "wrong" }));
			Assert.ThrowsAny<ArgumentException>(() => Call("CreateProfile", new { userid = id, profile.email, password = "wrong" })); // refused while no one is signed in
			// Repeating the wrong-password sign-in shows the refused CreateProfile did not set
			// that password.
			Assert.Null(Call("AuthenticateUser", new { profile.email, password = "wrong" }));
		}

		[Fact]
		public void SignUpMakesTheFirstUserOfAnOrganizationItsOwner()
		{
			dynamic owner = SignUp();
			// Joining an organization that already has a user makes the newcomer a plain member.
			dynamic member = SignUp(owner["organization"]);
			Assert.True(owner["isowner"]);
			Assert.False(member["isowner"]);
		}

		[Fact]
		public void IsEmailExistsAndIsOrgExistsTellKnownFromUnknown()
		{
			dynamic user = SignUp();
			// Only the email field matters here; unknown addresses answer false.
			Assert.True(Call("IsEmailExists", new { email = user["email"] }));
			Assert.False(Call("IsEmailExists", new { email = "nobody@example.com" }));
			Assert.True(Call("IsOrgExists", new { organization = user["organization"] }));
			Assert.False(Call("IsOrgExists", new { organization = "Nobody" }));
		}

		[Fact]
		public void ChangePasswordLetsTheUserSignInWithTheNewOne()
		{
			dynamic other = SignUp();
			dynamic user = SignUp();
			Assert.True(Call("ChangePassword", new { userid = user["userid"], password = "changed" }));
			// The session belongs to user, who signed up last; the answer for another user's id
			// goes unchecked, but the next line expects that password to stay unchanged.
			Call("ChangePassword", new { userid = other["userid"], password = "changed" });
			Assert.Null(Call("AuthenticateUser", new { email = other["email"], password = "changed" }));
			Assert.Equal(user["userid"], Call("AuthenticateUser", new { email = user["email"], password = "changed" })["userid"]);
		}

		[Fact]
		public void DeleteUserRemovesTheUser()
		{
			dynamic user = SignUp();
			Assert.True(Call("DeleteUser", new { userid = user["userid"] }));
			// After deletion the email is no longer known.
			Assert.False(Call("IsEmailExists", new { email = user["email"] }));
		}

		[Fact]
		public void CreateProjectKeepsItsAnswersAndNotifiesTheOrganization()
		{
			dynamic user = SignUp();
			dynamic project = CreateProject(user);
			Assert.Equal(user["userid"], project["ownerid"]);
			dynamic details = Call("GetProjectDetails", project["projectid"]);
			// The answers are sorted first, so their order in the reply does not matter.
			Assert.Equal(new[] { "A shop", "Buyers" }, new[] { details[0]["answer"], details[1]["answer"] }.OrderBy(a => a));
			// The reply is a NotificationOutput; index 0 is the creation notice, the only one in a
			// fresh organization, which the count of 1 below also expects.
			dynamic notification = Call("GetNotification", user["userid"])["notification"][0];
			Assert.Equal("created the project Site", notification["message"]);
			Assert.Equal("Lee", notification["lastname"]);
			// The timestamp is relative wording, so a notice made moments ago ends in "second ago"
			// or "seconds ago".
			Assert.Matches("seconds? ago$", notification["timestamp"]);
			Assert.Equal(1, Call("GetNotificationCount", user["userid"]));
		}

		[Fact]
		public void GetProjectTemplatesAnswersTheTemplateQuestions()
		{
			dynamic templates = Call("GetProjectTemplates", new { });
			// Exactly three template questions are expected, the first asking what the project is
			// about.
			Assert.Equal(3, templates.Length);
			Assert.Equal("What is the project about?", templates[0]["question"]);
		}

		[Fact]
		public void SetProjectDateSetsTheEstimatedDelivery()
		{
			dynamic user = SignUp();
			dynamic project = CreateProject(user);
			Assert.True(Call("SetProjectDate", new { projectid = project["projectid"], deliverydate = "2027-01-31" }));
			// JavaScriptSerializer reads dates as UTC, so ToLocalTime brings the value back to the
			// local midnight the date string named.
			Assert.Equal(new DateTime(2027, 1, 31), Call("GetProjectList", user["organization"])[0]["estimateddate"].ToLocalTime());
		}

		[Fact]
		public void DeleteFileDeletesAnUploadedFileOnce()
		{
			dynamic user = SignUp();
			// The test expects pCount 0 to resolve to folder PRO1 inside the signed-in user's U
			// folder under FilePath.
			string file = FilePath + "U" + user["userid"] + "/PRO1/docs/plan.txt";
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, "plan");
			var upload = new { pCount = 0, FolderName = "docs", FileName = "plan.txt" };
			Assert.True(Call("DeleteFile", upload));
			Assert.False(File.Exists(file));
			// A second delete of the same file answers false because it is gone.
			Assert.False(Call("DeleteFile", upload));
			File.WriteAllText(FilePath + "kept.txt", "kept");
			// A FolderName climbing out with ".." must be refused and the file outside the user's
			// folder left in place.
			Assert.False(Call("DeleteFile", new { pCount = 0, FolderName = "..\\..", FileName = "kept.txt" }));
			Assert.True(File.Exists(FilePath + "kept.txt"));
		}

		[Fact]
		public void VersionsOfAStageAreNumberedFromTheFirst()
		{
			dynamic user = SignUp();
			dynamic project = CreateProject(user);
			// CreateProjectStage makes version 1 of stage 1 and CreateNewVersion adds version 2 to
			// the same stage; the project's own stage stays 1.
			Assert.True(Call("CreateProjectStage", new { projectid = project["projectid"], userid = user["userid"], stage = 1, releasenote = "first" }));
			Assert.True(Call("CreateNewVersion", new { projectid = project["projectid"], userid = user["userid"], stage = 1, releasenote = "second" }));
			Assert.Equal(1, Call("GetProjectList", user["organization"])[0]["stage"]);
			dynamic latest = LatestVersion(project, 1);
			Assert.Equal(2, latest["version"]);
			Assert.True(latest["haspreviousversion"]);
			Assert.Equal("second", latest["versiondata"][0]["releasenote"]);
			// Stepping back from version 2's versionid reaches version 1, which is no longer the
			// latest and carries the first release note.
			dynamic previous = Call("GetPreviousVersion", new { projectid = project["projectid"], projectstage = 1, versionid = latest["versiondata"][0]["versionid"] });
			Assert.Equal(1, previous["version"]);
			Assert.False(previous["islatestversion"]);
			Assert.Equal("first", previous["versiondata"][0]["releasenote"]);
			// Stage 2 never got a version, so no latest version exists.
			Assert.Null(LatestVersion(project, 2));
		}

		[Fact]
		public void UpdateCommentNamesTheSignedInUserOnNewComments()
		{
			dynamic user = SignUp();
			dynamic project = CreateProject(user);
			Call("CreateProjectStage", new { projectid = project["projectid"], userid = user["userid"], stage = 1 });
			// The comment list goes as a JSON string with userid 0; the service is expected to
			// fill in the signed-in user's id and full name.
			var comments = json.Serialize(new[] { new { userid = 0, text = "Looks good" } });
			Assert.True(Call("UpdateComment", new { versionid = LatestVersion(project, 1)["versiondata"][0]["versionid"], comments }));
			dynamic comment = json.DeserializeObject(LatestVersion(project, 1)["versiondata"][0]["comments"])[0];
			Assert.Equal(user["userid"], comment["userid"]);
			Assert.Equal("Ann Lee", comment["username"]);
			Assert.Equal("Looks good", comment["text"]);
		}

		[Fact]
		public void ChangeProjectStageMovesTheProject()
		{
			dynamic user = SignUp();
			dynamic project = CreateProject(user);
			// A project with no stage yet can be moved straight to stage 3.
			Assert.True(Call("ChangeProjectStage", new { projectid = project["projectid"], userid = user["userid"], stage = 3 }));
			Assert.Equal(3, Call("GetProjectList", user["organization"])[0]["stage"]);
		}

		[Fact]
		public void ApproveProjectMarksTheVersionApproved()
		{
			dynamic user = SignUp();
			dynamic project = CreateProject(user);
			Call("CreateProjectStage", new { projectid = project["projectid"], userid = user["userid"], stage = 1 });
			dynamic versionid = LatestVersion(project, 1)["versiondata"][0]["versionid"];
			Assert.True(Call("ApproveProject", new { versionid, projectid = project["projectid"], userid = user["userid"] }));
			// The approval is recorded on the latest version as approvedby, the approving user's
			// id.
			Assert.Equal(user["userid"], LatestVersion(project, 1)["versiondata"][0]["approvedby"]);
		}

		[Fact]
		public void InviteCollabratorStoresTheInvitedUserAndMailsALink()
		{
			dynamic admin = SignUp();
			// The invited user has no password; the organization is the signed-in admin's.
			var invited = new { email = Guid.NewGuid() + "@example.com", firstname = "Bo", lastname = "Kim", organization = admin["organization"] };
			Assert.True(Call("InviteCollabrator", invited));
			// The invited user's email becomes known right away, before they sign in.
			Assert.True(Call("IsEmailExists", invited));
			string mail = Mail(invited.email);
			Assert.Contains("Bo Kim", mail);
			Assert.Contains("Ann Lee", mail);
			// The mail names both the invited user and the inviter and carries a login link with a
			// ref code.
			Assert.Contains("/login.aspx?ref=", mail);
		}

		[Fact]
		public void ApproveUserMailsTheLinkToTheService()
		{
			dynamic user = SignUp();
			Assert.True(Call("ApproveUser", user));
			// The mail is expected to link to the service's own host and port.
			Assert.Contains("<a href=http://127.0.0.1:8080>", Mail(user["email"]));
		}

		[Fact]
		public void ForgotPasswordMailsAResetLinkToKnownUsersOnly()
		{
			dynamic user = SignUp();
			Assert.True(Call("ForgotPassword", new { email = user["email"] }));
			Assert.Contains("/forgotpassword.aspx?ref=", Mail(user["email"]));
			// An unknown email answers false, as the test expects no mail to be sent for it.
			Assert.False(Call("ForgotPassword", new { email = "nobody@example.com" }));
		}
	}
}
