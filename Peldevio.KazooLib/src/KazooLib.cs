using CyreTro.Os.App;
using Peldevio.KazooLib.Views.ContentView;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views;
using Peldevio;
using RestSharp;

namespace Peldevio.KazooLib
{
}
