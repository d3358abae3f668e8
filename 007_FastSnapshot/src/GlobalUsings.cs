global using CaptureCommon;
