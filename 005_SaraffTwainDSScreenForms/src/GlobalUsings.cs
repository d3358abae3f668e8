global using CaptureCommon;
global using static CaptureCommon.PropertyFrame;
global using PelvaBex;
global using Saraff.Twain.DS.Dat;
