-- Stand-in schema: the host program's database as far as the parts use it (001 and 009 add and
-- delete plug-in rows in its program table).
CREATE DATABASE IF NOT EXISTS opendental;
CREATE TABLE IF NOT EXISTS opendental.program (
  ProgramNum bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ProgName varchar(100) NOT NULL DEFAULT '',
  ProgDesc varchar(100) NOT NULL DEFAULT '',
  Enabled tinyint NOT NULL DEFAULT 0,
  Path text NOT NULL,
  CommandLine text NOT NULL,
  Note text NOT NULL,
  PluginDllName varchar(255) NOT NULL DEFAULT '',
  ButtonImage text NOT NULL,
  FileTemplate text NOT NULL,
  FilePath varchar(255) NOT NULL DEFAULT ''
);
