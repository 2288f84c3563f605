-- The usage database ToolsTracker writes to (ToolsTracker.cs).
CREATE DATABASE IF NOT EXISTS MELMEDEXToolsMonitor;
USE MELMEDEXToolsMonitor;
CREATE TABLE IF NOT EXISTS ToolsTracker (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  toolName VARCHAR(255),
  version VARCHAR(255),
  username VARCHAR(255),
  operationDescription TEXT,
  date DATETIME(3)
);
