global using CaptureCommon;
global using PelvaBex;
global using MineMex;
global using Utils = DirectShowLib.Utils;
