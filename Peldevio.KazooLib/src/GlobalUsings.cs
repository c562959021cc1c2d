// CyreTro.Runner.Framework has a Helper of its own; in this library Helper is Lib.Helper.
global using Helper = Peldevio.KazooLib.Lib.Helper;
