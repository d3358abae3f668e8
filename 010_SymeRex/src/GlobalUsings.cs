global using CaptureCommon;
global using static CaptureCommon.PropertyFrame;
global using PelvaBex;
global using SymeRex;
global using static SymeRex.Plugin;
