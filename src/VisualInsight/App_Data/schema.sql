CREATE TABLE users (
	userid BIGINT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	email VARCHAR(255), password VARCHAR(255), firstname VARCHAR(100), lastname VARCHAR(100), orgname VARCHAR(255),
	phone VARCHAR(50), image VARCHAR(255), refcode VARCHAR(64),
	isowner BOOL NOT NULL DEFAULT 0, usertype INT NOT NULL DEFAULT 0, verified BOOL NOT NULL DEFAULT 0
);
CREATE TABLE projects (
	projectid BIGINT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	projectname VARCHAR(255), ownerid BIGINT UNSIGNED, foldername VARCHAR(255), stage INT NOT NULL DEFAULT 0, estimateddate DATE
);
CREATE TABLE questions (id BIGINT UNSIGNED AUTO_INCREMENT PRIMARY KEY, question VARCHAR(255));
CREATE TABLE projectdetails (
	projectid BIGINT UNSIGNED, questionid BIGINT UNSIGNED, answer TEXT, PRIMARY KEY (projectid, questionid)
);
CREATE TABLE notifications (
	id BIGINT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	projectid BIGINT UNSIGNED, userid BIGINT UNSIGNED, message VARCHAR(255), timestamp DATETIME DEFAULT CURRENT_TIMESTAMP
);
CREATE TABLE versions (
	versionid BIGINT UNSIGNED AUTO_INCREMENT PRIMARY KEY,
	projectid BIGINT UNSIGNED, userid BIGINT UNSIGNED, stage INT, releasenote TEXT, releasedate DATETIME, deliverydate DATETIME,
	image VARCHAR(255), comments TEXT, approvedby BIGINT UNSIGNED
);
INSERT INTO questions (question) VALUES ('What is the project about?'), ('Who will use it?'), ('When is it needed?');

DELIMITER //
CREATE PROCEDURE AuthenticateUser(email VARCHAR(255), password VARCHAR(255))
	SELECT u.userid, u.email, u.firstname, u.lastname, u.orgname, u.isowner, u.usertype FROM users u WHERE u.email = email AND u.password = password//
CREATE PROCEDURE CreateProfile(userid BIGINT UNSIGNED, email VARCHAR(255), password VARCHAR(255), firstname VARCHAR(100), lastname VARCHAR(100),
	organization VARCHAR(255), phone VARCHAR(50), image VARCHAR(255), refcode VARCHAR(64))
BEGIN
	IF userid > 0 THEN
		UPDATE users u SET u.email = email, u.password = password, u.firstname = firstname, u.lastname = lastname, u.orgname = organization,
			u.phone = phone, u.image = image, u.refcode = refcode WHERE u.userid = userid;
	ELSE
		INSERT INTO users (email, password, firstname, lastname, orgname, phone, image, refcode, isowner)
			SELECT email, password, firstname, lastname, organization, phone, image, refcode, COUNT(*) = 0 FROM users u WHERE u.orgname = organization;
		SET userid = LAST_INSERT_ID();
	END IF;
	SELECT userid;
END//
CREATE PROCEDURE SetUserVerified(userid BIGINT UNSIGNED) UPDATE users u SET u.verified = 1 WHERE u.userid = userid//
CREATE PROCEDURE DeleteUser(userid BIGINT UNSIGNED) DELETE FROM users WHERE users.userid = userid//
CREATE PROCEDURE GetUserDetailsEmail(email VARCHAR(255)) SELECT u.firstname, u.lastname FROM users u WHERE u.email = email//
CREATE PROCEDURE AddRefCode(email VARCHAR(255), refcode VARCHAR(64)) UPDATE users u SET u.refcode = refcode WHERE u.email = email//
CREATE PROCEDURE SetUserPassword(userid BIGINT UNSIGNED, password VARCHAR(255)) UPDATE users u SET u.password = password WHERE u.userid = userid//
CREATE PROCEDURE IsEmailExists(email VARCHAR(255), OUT status BIGINT UNSIGNED) SET status = EXISTS (SELECT 1 FROM users u WHERE u.email = email)//
CREATE PROCEDURE IsOrgExists(orgname VARCHAR(255), OUT status BIGINT UNSIGNED) SET status = EXISTS (SELECT 1 FROM users u WHERE u.orgname = orgname)//

CREATE PROCEDURE CreateProject(projectname VARCHAR(255), ownerid BIGINT UNSIGNED, foldername VARCHAR(255), projectid BIGINT UNSIGNED)
BEGIN
	IF projectid > 0 THEN
		UPDATE projects p SET p.projectname = projectname, p.ownerid = ownerid, p.foldername = foldername WHERE p.projectid = projectid;
	ELSE
		INSERT INTO projects (projectname, ownerid, foldername) VALUES (projectname, ownerid, foldername);
		SET projectid = LAST_INSERT_ID();
	END IF;
	SELECT projectid;
END//
CREATE PROCEDURE AddProjectDetails(questionid BIGINT UNSIGNED, projectid BIGINT UNSIGNED, answer TEXT)
	REPLACE INTO projectdetails (questionid, projectid, answer) VALUES (questionid, projectid, answer)//
CREATE PROCEDURE AddNewProjectMessage(projectid BIGINT UNSIGNED)
	INSERT INTO notifications (projectid, userid, message)
		SELECT p.projectid, p.ownerid, CONCAT('created the project ', p.projectname) FROM projects p WHERE p.projectid = projectid//
CREATE PROCEDURE GetProjectList(orgname VARCHAR(255))
	SELECT p.* FROM projects p JOIN users u ON u.userid = p.ownerid WHERE u.orgname = orgname//
CREATE PROCEDURE GetProjectDetails(projectId BIGINT UNSIGNED)
	SELECT q.id, q.question, d.answer FROM projectdetails d JOIN questions q ON q.id = d.questionid WHERE d.projectid = projectId//
CREATE PROCEDURE GetProjectTemplates() SELECT id, question FROM questions//
CREATE PROCEDURE GetNotification(userid BIGINT UNSIGNED)
	SELECT a.firstname, a.lastname, n.message AS Message, n.timestamp AS TimeStamp FROM users me
		JOIN users o ON o.orgname = me.orgname JOIN projects p ON p.ownerid = o.userid
		JOIN notifications n ON n.projectid = p.projectid JOIN users a ON a.userid = n.userid
		WHERE me.userid = userid ORDER BY n.id DESC//
CREATE PROCEDURE GetNotificationCount(userid BIGINT UNSIGNED)
	SELECT COUNT(*) FROM users me JOIN users o ON o.orgname = me.orgname JOIN projects p ON p.ownerid = o.userid
		JOIN notifications n ON n.projectid = p.projectid JOIN users a ON a.userid = n.userid WHERE me.userid = userid//
CREATE PROCEDURE SetEstimatedDelivery(projectid BIGINT UNSIGNED, estimateddate DATE)
	UPDATE projects p SET p.estimateddate = estimateddate WHERE p.projectid = projectid//

CREATE PROCEDURE CreateNewVersion(versionid BIGINT UNSIGNED, projectid BIGINT UNSIGNED, userid BIGINT UNSIGNED, stage INT, releasenote TEXT,
	releasedate DATETIME, deliverydate DATETIME, image VARCHAR(255), comments TEXT)
	INSERT INTO versions (projectid, userid, stage, releasenote, releasedate, deliverydate, image, comments)
		VALUES (projectid, userid, stage, releasenote, releasedate, deliverydate, image, comments)//
CREATE PROCEDURE CreateProjectStage(versionid BIGINT UNSIGNED, projectid BIGINT UNSIGNED, userid BIGINT UNSIGNED, stage INT, releasenote TEXT,
	releasedate DATETIME, deliverydate DATETIME, image VARCHAR(255), comments TEXT)
BEGIN
	UPDATE projects p SET p.stage = stage WHERE p.projectid = projectid;
	CALL CreateNewVersion(versionid, projectid, userid, stage, releasenote, releasedate, deliverydate, image, comments);
END//
CREATE PROCEDURE GetLatestVersion(projectid BIGINT UNSIGNED, stage INT)
	CALL GetPreviousVersion(projectid, stage, 18446744073709551615)//
CREATE PROCEDURE GetPreviousVersion(projectid BIGINT UNSIGNED, stage INT, versionid BIGINT UNSIGNED)
BEGIN
	SELECT v.versionid FROM versions v WHERE v.projectid = projectid AND v.stage = stage AND v.versionid < versionid;
	SELECT v.* FROM versions v WHERE v.projectid = projectid AND v.stage = stage AND v.versionid < versionid ORDER BY v.versionid DESC LIMIT 1;
END//
CREATE PROCEDURE UpdateComment(versionid BIGINT UNSIGNED, userid BIGINT UNSIGNED, comments TEXT)
	UPDATE versions v SET v.comments = comments WHERE v.versionid = versionid//
CREATE PROCEDURE ChangeProjectStage(projectid BIGINT UNSIGNED, userid BIGINT UNSIGNED, newstage INT)
	UPDATE projects p SET p.stage = newstage WHERE p.projectid = projectid//
CREATE PROCEDURE ApproveProject(versionid BIGINT UNSIGNED, projectid BIGINT UNSIGNED, userid BIGINT UNSIGNED)
	UPDATE versions v SET v.approvedby = userid WHERE v.versionid = versionid AND v.projectid = projectid//
DELIMITER ;
