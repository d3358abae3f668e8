global using CaptureCommon;
global using static CaptureCommon.PropertyFrame;
