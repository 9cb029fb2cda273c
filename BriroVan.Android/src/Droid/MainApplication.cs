/*
 * Application class that starts Shiny with BriroVanShinyStartup. The runtime needs the handle
 * constructor to create it.
 */
using BriroVan.Droid;
using Android.App;
using Android.Runtime;
using Shiny;
using System;

namespace BriroVan.Droid
{
	[Application(Debuggable = false, UsesCleartextTraffic = false)]
	public class MainApplication : ShinyAndroidApplication<BriroVanShinyStartup>
	{
		public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
		{
		}
	}
}
