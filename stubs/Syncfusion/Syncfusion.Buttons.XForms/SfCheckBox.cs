// Stand-in for Syncfusion's SfCheckBox (Syncfusion.Buttons.XForms, namespace Syncfusion.XForms.Buttons):
// written from the app's callers (BookingStepTwo.xaml, Filter.xaml, TreeView.cs, UniPage.cs,
// BookingStepOne.Layout.cs, PopupLayout.Layout.cs/.ModesAndNodeTemplate.cs). All its behaviour is ToggleButton's: the inner
// Xamarin.Forms CheckBox toggles it and StateChanged is raised.
namespace Syncfusion.XForms.Buttons
{
    public class SfCheckBox : ToggleButton
    {
    }
}
