// Stand-in for the Java interop base of Xamarin.Android (Mono.Android: Java.Lang.Object,
// Android.Runtime.JniHandleOwnership, Java.Util.Locale): the peer objects here are plain .NET
// objects, so the handle passed by the OS is kept and nothing else.
using System;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2
	}

	/// <summary>Names the app's Resource class (Resources/Resource.designer.cs).</summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
		public string FullName { get; }
		public bool IsApplication { get; set; }
	}

	public interface IJavaObject
	{
		IntPtr Handle { get; }
	}
}

namespace Java.Lang
{
	using global::Android.Runtime;

	public class Object : IJavaObject, IDisposable
	{
		public Object() { }

		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; }

		public void Dispose() { }
	}
}

namespace Java.Util
{
	/// <summary>The phone's locale, printed as Java does ("it_IT").</summary>
	public sealed class Locale : Java.Lang.Object
	{
		readonly string language, country;

		public Locale(string language, string country)
		{
			this.language = language ?? "";
			this.country = country ?? "";
		}

		public string Language => language;
		public string Country => country;

		public override string ToString() => country.Length == 0 ? language : language + "_" + country;
	}
}
