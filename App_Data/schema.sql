CREATE TABLE Account (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    email text, password text, firstname text, lastname text, phone text,
    provider bit NOT NULL DEFAULT 0,
    activated bit NOT NULL DEFAULT 0
);
CREATE TABLE FacebookUser (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    uid text, email text, firstname text, lastname text, token text,
    occurred datetime NOT NULL,
    accountid int NOT NULL REFERENCES Account (id)
);
-- Mono's SqliteMembershipProvider
CREATE TABLE Users (
    pId char(36) PRIMARY KEY,
    Username text NOT NULL, Password text NOT NULL, Email text, PasswordQuestion text, PasswordAnswer text, Comment text,
    IsApproved bit, IsLockedOut bit,
    CreationDate datetime, LastLoginDate datetime, LastActivityDate datetime, LastPasswordChangedDate datetime, LastLockedOutDate datetime,
    FailedPasswordAttemptCount int, FailedPasswordAttemptWindowStart datetime,
    FailedPasswordAnswerAttemptCount int, FailedPasswordAnswerAttemptWindowStart datetime,
    ApplicationName text NOT NULL
);
