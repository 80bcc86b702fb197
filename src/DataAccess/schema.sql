CREATE TABLE MachineAgent(ID INTEGER PRIMARY KEY, CloudAccountId TEXT, Datacenter TEXT);
CREATE TABLE AgentConfiguration(ID INTEGER PRIMARY KEY, AgentID INTEGER);
CREATE TABLE AppUser(Username TEXT PRIMARY KEY, PasswordHash TEXT);
CREATE TABLE BillingEvent(ID INTEGER PRIMARY KEY, AgentID INTEGER, CloudAccountId TEXT, EventTrigger TEXT, BillingDate TEXT);
CREATE TABLE Notification(ID INTEGER PRIMARY KEY, Channel TEXT, Recipients TEXT, ContentType TEXT, Subject TEXT, Body TEXT);
