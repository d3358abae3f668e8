global using CaptureCommon;
global using PelvaBex;
global using Saraff.Twain.DS.Dat;
