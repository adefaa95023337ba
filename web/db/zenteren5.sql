-- The site's database (SQLite; the pages reach it as Jet SQL through stubs/OleDb).
-- Made with: sqlite3 web/db/zenteren5.mdb < web/db/zenteren5.sql
-- Dates are TEXT, so they read back as the code wrote them; names compare without case, as in Jet.

CREATE TABLE UT (
  UID INTEGER PRIMARY KEY AUTOINCREMENT,
  UserName TEXT COLLATE NOCASE,
  PassWord TEXT,
  GID INT DEFAULT 0,
  DID INT DEFAULT 0,
  Status INT DEFAULT 1,
  RegDate TEXT,
  ExpireDate TEXT,
  LastLoginDate TEXT,
  LoginNum INT DEFAULT 0,
  Name TEXT,
  Email TEXT
);

CREATE TABLE UserGroup (
  GID INTEGER PRIMARY KEY AUTOINCREMENT,
  GroupName TEXT COLLATE NOCASE,
  LimitContent TEXT,
  IsDefault INT DEFAULT 0,
  Status INT DEFAULT 1,
  UserNum INT DEFAULT 0
);

CREATE TABLE Dep (
  DID INTEGER PRIMARY KEY AUTOINCREMENT,
  DepName TEXT COLLATE NOCASE,
  ParentID INT DEFAULT 0,
  OrderID INT DEFAULT 0
);

CREATE TABLE Form (
  FID INTEGER PRIMARY KEY AUTOINCREMENT,
  UID INT,
  FormName TEXT COLLATE NOCASE DEFAULT '',
  FormXML TEXT,
  FormMemo TEXT,
  EditStatus INT DEFAULT 0,
  ActiveStatus INT DEFAULT 0,
  LogicDel INT DEFAULT 0,
  IsShare INT DEFAULT 0,
  DataNum INT DEFAULT 0,
  DataVersion INT DEFAULT 0,
  Point INT DEFAULT 0,
  FormClass INT DEFAULT 0,
  SwitchStatus TEXT,
  CreateDate TEXT,
  LastUpdateDate TEXT,
  StartDate TEXT,
  EndDate TEXT
);

-- members who answer surveys (Z{FID}.GUID = MID)
CREATE TABLE GUTable (
  MID INTEGER PRIMARY KEY AUTOINCREMENT,
  GUUserName TEXT COLLATE NOCASE,
  Name TEXT,
  Dep INT DEFAULT 0,
  Point INT DEFAULT 0,
  Status INT DEFAULT 1,
  RegDate TEXT
);

-- resource library: ResType 0 item, 1 survey, 2 item style, 3 survey style; shared rows have Share=1
CREATE TABLE Lib (
  LID INTEGER PRIMARY KEY AUTOINCREMENT,
  UID INT DEFAULT 0,
  ID TEXT COLLATE NOCASE,
  ResType INT DEFAULT 0,
  ResTitle TEXT COLLATE NOCASE,
  ResData TEXT,
  Share INT DEFAULT 0
);

-- one-time passwords: UseStatus 0 unused, 1 used
CREATE TABLE OncePSW (
  PSW TEXT COLLATE NOCASE,
  UID INT,
  FID INT,
  UseStatus INT DEFAULT 0
);

-- random samples of answers: IDValue is the list of Z{FID}.ID picked
CREATE TABLE RanData (
  ID INTEGER PRIMARY KEY AUTOINCREMENT,
  UID INT,
  FID INT,
  RanName TEXT,
  Num INT DEFAULT 0,
  CreateDate TEXT,
  IDValue TEXT
);

-- system messages: RunContent is "subject|body"
CREATE TABLE RunData (
  RID INTEGER PRIMARY KEY AUTOINCREMENT,
  RunType INT,
  RunName TEXT COLLATE NOCASE,
  RunContent TEXT
);

INSERT INTO UserGroup (GID, GroupName, LimitContent, IsDefault, Status, UserNum) VALUES (1, 'Administrators',
  '<CreateForm Num=''20''/><DataList Premit=''1'' Num=''10000'' Del=''1'' ExportNum=''10000''/><RandomData Premit=''1'' Num=''10''/><Intersect Premit=''1''/><CardView Premit=''1''/><Report Premit=''1''/><SingleItemAna Premit=''1''/><AssignAnswer Premit=''1''/><OncePSW Num=''1000''/><ItemLib AddLib=''1'' Num=''100''/><StyleLib ItemStyleToLib=''1'' ItemNum=''100'' FormStyleToLib=''1'' FormNum=''100''/>',
  0, 1, 0);
INSERT INTO UserGroup (GID, GroupName, LimitContent, IsDefault, Status, UserNum) VALUES (2, 'Users',
  '<CreateForm Num=''20''/><DataList Premit=''1'' Num=''10000'' Del=''1'' ExportNum=''10000''/><RandomData Premit=''1'' Num=''10''/><Intersect Premit=''1''/><CardView Premit=''1''/><Report Premit=''1''/><SingleItemAna Premit=''1''/><AssignAnswer Premit=''1''/><OncePSW Num=''1000''/><ItemLib AddLib=''1'' Num=''100''/><StyleLib ItemStyleToLib=''1'' ItemNum=''100'' FormStyleToLib=''1'' FormNum=''100''/>',
  1, 1, 0);

-- administrator: admin / admin (PassWord is the upper-case hex MD5 of the UTF-8 password)
INSERT INTO UT (UID, UserName, PassWord, GID, DID, Status, RegDate) VALUES (1, 'admin', '21232F297A57A5A743894A0E4A801FC3', 1, 0, 1, datetime('now', 'localtime'));

INSERT INTO RunData (RID, RunType, RunName, RunContent) VALUES (1, 2, 'NewAnswerNotice',
  'New answer|Hello [$Email$], your survey [$FormName$] has a new answer and now holds [$AnswerNum$] answers. [$Date$] [$Time$]');
