/*
 * Turns an Image into one whose Resource string, when changed, replaces Source with an embedded
 * resource image.
 */
namespace Xamarin.Forms;

public class ResourceImage : Image
{
    public static readonly BindableProperty ResourceProperty = BindableProperty.Create(
        propertyName: "Resource",
        returnType: typeof(string),
        declaringType: typeof(string),
        defaultValue: null,
        propertyChanged: ResourceChanged);

    private static void ResourceChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        var control = (Image)bindable;
        var value = (string)newvalue;
        // The name is looked up in the assembly defining ResourceImage, so resources elsewhere are
        // not found by this control.
        control.Source = ImageSource.FromResource(value, System.Reflection.Assembly.GetAssembly(type: typeof(ResourceImage)));
    }

    public string Resource
    {
        get => (string)GetValue(ResourceProperty);
        set => SetValue(ResourceProperty, value);
    }
}
