global using CaptureCommon;
global using PelvaBex;
global using SymeRex;
global using static SymeRex.Plugin;
