global using CaptureCommon;
global using static CaptureCommon.PropertyFrame;
global using PelvaBex;
global using MineMex;
global using Utils = DirectShowLib.Utils;
