// The phone stand-in's start (no Android device here): it does only the host's part, as Android
// does when the app's icon is tapped: creates MainApplication and runs its OnCreate, creates
// MainActivity and runs its OnCreate(null), then hands the console to the phone
// (Android.Device.Phone), which prints the screen and reads commands from stdin.
//
//   dotnet run --project stubs/Device [-- --data DIR] [--locale it_IT]
//
// --data DIR: the phone's data folder (the app's files and Properties, the Firebase token, the
// granted permissions); default ~/.onebooking-phone. A new folder is a freshly installed app.
using System;
using Android.App;
using Android.Device;
using Android.Runtime;
using BriroVan.Droid;

string data = null, locale = null;
for (int i = 0; i < args.Length; i++)
{
	if (args[i] == "--data" && i + 1 < args.Length)
		data = args[++i];
	else if (args[i] == "--locale" && i + 1 < args.Length)
		locale = args[++i];
	else if (args[i] == "--help" || args[i] == "-h")
	{
		Console.WriteLine("dotnet run --project stubs/Device [-- --data DIR] [--locale it_IT]");
		Console.Write(Phone.Help);
		return;
	}
}

Phone.Boot(data, locale);
Phone.ConsoleOut.WriteLine("phone: data folder " + Phone.DataFolder + "  ('help' lists the commands)");

var instrumentation = new Instrumentation();
var application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
instrumentation.CallApplicationOnCreate(application);
instrumentation.CallActivityOnCreate(new MainActivity(), null);

Phone.Run(Console.In, Phone.ConsoleOut);
