// Stand-in for Xamarin.Essentials' DeviceInfo and DevicePlatform: written from the app's caller
// (App.xaml.cs compares DeviceInfo.Platform with DevicePlatform.iOS and DevicePlatform.Android).
// This phone is an Android device.
namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform
        {
            // Always Android in this stub, whatever machine runs it, unlike Xamarin.Essentials,
            // which reports the platform the app is actually running on.
            get { return DevicePlatform.Android; }
        }
    }

    public readonly struct DevicePlatform : System.IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other)
        {
            return string.Equals(name, other.name, System.StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is DevicePlatform other && Equals(other);
        }

        public override int GetHashCode()
        {
            return name == null ? 0 : name.GetHashCode();
        }

        public override string ToString()
        {
            return name ?? string.Empty;
        }

        public static bool operator ==(DevicePlatform left, DevicePlatform right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DevicePlatform left, DevicePlatform right)
        {
            return !left.Equals(right);
        }
    }
}
